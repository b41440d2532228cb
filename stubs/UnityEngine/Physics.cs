// Stand-in for Unity's physics, written for this project: colliders, rigidbodies (state only)
// and the overlap messages of box colliders; no forces.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    /// <summary>
    /// World box: centred on the position, size times lossyScale, rotation ignored.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal Vector3 HalfSize => Vector3.Scale(size, transform.lossyScale) * 0.5f;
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
            gameObject = other.gameObject;
        }

        public GameObject gameObject { get; }
    }

    public static partial class Engine
    {
        private static HashSet<long> mContacts = new HashSet<long>();

        /// <summary>
        /// Enabled box colliders on live objects of different root hierarchies that overlap: on
        /// the first step OnCollisionEnter, then OnCollisionStay, or OnTriggerEnter once when one
        /// is a trigger; to both objects.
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
                    Vector3 gap = a.transform.position - b.transform.position;
                    Vector3 reach = a.HalfSize + b.HalfSize;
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
                            a.gameObject.SendMessage("OnTriggerEnter", b);
                            b.gameObject.SendMessage("OnTriggerEnter", a);
                        }
                    }
                    else
                    {
                        string message = stay ? "OnCollisionStay" : "OnCollisionEnter";
                        a.gameObject.SendMessage(message, new Collision(b));
                        b.gameObject.SendMessage(message, new Collision(a));
                    }
                }
            }
            mContacts = contacts;
        }
    }
}
