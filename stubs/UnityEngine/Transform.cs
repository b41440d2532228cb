// Stand-in for Unity's Transform, written for this project: local and world position, rotation
// and scale, parenting that keeps the world pose, Rotate, children and point conversions.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every GameObject has one. The pose is stored local to the parent.
    /// </summary>
    public class Transform : Component
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => null == mParent ? localPosition : mParent.TransformPoint(localPosition);
            set => localPosition = null == mParent ? value : mParent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => null == mParent ? localRotation : mParent.rotation * localRotation;
            set => localRotation = null == mParent ? value : Quaternion.Inverse(mParent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// The scales of the parents multiplied in, rotation ignored.
        /// </summary>
        public Vector3 lossyScale => null == mParent ? localScale : Vector3.Scale(mParent.lossyScale, localScale);

        public Transform parent
        {
            get => mParent;
            set => SetParent(value, true);
        }

        public Transform root => null == mParent ? this : mParent.root;

        /// <summary>
        /// With worldPositionStays the world position, rotation and scale are kept; else the
        /// local ones.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            mParent?.mChildren.Remove(this);
            mParent = p;
            p?.mChildren.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                localScale = null == p ? scale : Divide(scale, p.lossyScale);
            }
            Engine.ActivityChanged(gameObject, wasActive);
        }

        /// <summary>
        /// Turns by Euler angles in local space.
        /// </summary>
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, p);
            return null == mParent ? local : mParent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (null != mParent)
            {
                p = mParent.InverseTransformPoint(p);
            }
            return Divide(Quaternion.Inverse(localRotation) * (p - localPosition), localScale);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(0 == b.x ? 0 : a.x / b.x, 0 == b.y ? 0 : a.y / b.y, 0 == b.z ? 0 : a.z / b.z);
        }
    }
}
