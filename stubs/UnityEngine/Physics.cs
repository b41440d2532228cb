// Stand-in for Unity's physics, written for this project: colliders, rigidbodies (state only)
// and the overlap messages of box colliders; no forces.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }

        public Vector3 size { get; set; }

        public Vector3 extents => size * 0.5f;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    /// <summary>
    /// World box: centre at position + center, size times lossyScale, rotation ignored.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public Bounds bounds => new Bounds(transform.position + center, Vector3.Scale(size, transform.lossyScale));
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    /// <summary>
    /// What one collider's scripts learn about the other.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other;
        }

        public Collider collider { get; }

        public GameObject gameObject => collider.gameObject;
    }

    public static partial class Engine
    {
        private static HashSet<long> mContacts = new HashSet<long>();

        /// <summary>
        /// Enabled box colliders on live objects of different root hierarchies that overlap: on
        /// the first step OnCollisionEnter, then OnCollisionStay, or OnTriggerEnter once when one
        /// is a trigger; to both objects (and their rigidbody's object).
        /// </summary>
        private static void Overlaps()
        {
            var boxes = new List<BoxCollider>();
            foreach (GameObject go in SceneObjects)
            {
                foreach (Component c in go.mComponents)
                {
                    if (c is BoxCollider box && box.enabled && go.IsLive)
                    {
                        boxes.Add(box);
                    }
                }
            }
            var contacts = new HashSet<long>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider a = boxes[i];
                    BoxCollider b = boxes[j];
                    Bounds ab = a.bounds;
                    Bounds bb = b.bounds;
                    Vector3 gap = ab.center - bb.center;
                    Vector3 reach = ab.extents + bb.extents;
                    if (a.transform.root == b.transform.root || Math.Abs(gap.x) >= reach.x || Math.Abs(gap.y) >= reach.y || Math.Abs(gap.z) >= reach.z)
                    {
                        continue;
                    }
                    long key = (long)Math.Min(a.mId, b.mId) << 32 | (uint)Math.Max(a.mId, b.mId);
                    contacts.Add(key);
                    bool stay = mContacts.Contains(key);
                    if (a.isTrigger || b.isTrigger)
                    {
                        if (!stay)
                        {
                            Touch(a, "OnTriggerEnter", b);
                            Touch(b, "OnTriggerEnter", a);
                        }
                    }
                    else
                    {
                        string message = stay ? "OnCollisionStay" : "OnCollisionEnter";
                        Touch(a, message, new Collision(b));
                        Touch(b, message, new Collision(a));
                    }
                }
            }
            mContacts = contacts;
        }

        private static void Touch(Collider self, string message, object argument)
        {
            self.gameObject.SendMessage(message, argument);
            Rigidbody body = self.attachedRigidbody;
            if (null != body && body.gameObject != self.gameObject)
            {
                body.gameObject.SendMessage(message, argument);
            }
        }
    }
}
