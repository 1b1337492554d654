// Stand-in for the Unity engine's Transform: the parent/child tree and local and world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Transform also offers public rotation, lossyScale, right, up, root, SetParent,
    /// Translate, Rotate and LookAt; none of these is public here.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPosition = Vector3.zero;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;

        // Like Unity's setter, re-parenting keeps the world position, rotation and scale.
        public Transform parent
        {
            get { return mParent; }
            set
            {
                Vector3 pos = position;
                Quaternion rot = WorldRotation;
                Vector3 scale = LossyScale;
                Attach(value);
                position = pos;
                WorldRotation = rot;
                mLocalScale = ReferenceEquals(value, null) ? scale : Divide(scale, value.LossyScale);
                Engine.RefreshTree(gameObject);
            }
        }

        internal void Attach(Transform newParent)
        {
            if (!ReferenceEquals(mParent, null))
            {
                mParent.mChildren.Remove(this);
            }
            mParent = newParent;
            if (!ReferenceEquals(newParent, null))
            {
                newParent.mChildren.Add(this);
            }
        }

        public int childCount
        {
            get { return mChildren.Count; }
        }

        public Transform GetChild(int index)
        {
            return mChildren[index];
        }

        // foreach over a transform visits its children (a copy, so the loop may re-parent or destroy them).
        public IEnumerator GetEnumerator()
        {
            return mChildren.ToArray().GetEnumerator();
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        // Finds a descendant by a path of child names, e.g. "a/b".
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.mChildren)
                {
                    if (child.gameObject.mName == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Vector3 localPosition
        {
            get { return mLocalPosition; }
            set { mLocalPosition = value; }
        }

        public Quaternion localRotation
        {
            get { return mLocalRotation; }
            set { mLocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return mLocalScale; }
            set { mLocalScale = value; }
        }

        public Vector3 position
        {
            get { return ReferenceEquals(mParent, null) ? mLocalPosition : mParent.TransformPoint(mLocalPosition); }
            set { mLocalPosition = ReferenceEquals(mParent, null) ? value : mParent.InverseTransformPoint(value); }
        }

        /// <summary>
        /// Unity exposes world rotation as the public rotation property. Here it is internal, so
        /// outside code reaches world rotation only through eulerAngles.
        /// </summary>
        internal Quaternion WorldRotation
        {
            get { return ReferenceEquals(mParent, null) ? mLocalRotation : mParent.WorldRotation * mLocalRotation; }
            set { mLocalRotation = ReferenceEquals(mParent, null) ? value : Inverse(mParent.WorldRotation) * value; }
        }

        internal Vector3 LossyScale
        {
            get { return ReferenceEquals(mParent, null) ? mLocalScale : Multiply(mParent.LossyScale, mLocalScale); }
        }

        public Vector3 eulerAngles
        {
            get { return ToEuler(WorldRotation); }
            set { WorldRotation = Quaternion.Euler(value); }
        }

        public Vector3 localEulerAngles
        {
            get { return ToEuler(mLocalRotation); }
            set { mLocalRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return WorldRotation * new Vector3(0f, 0f, 1f); }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = mLocalPosition + mLocalRotation * Multiply(mLocalScale, point);
            return ReferenceEquals(mParent, null) ? p : mParent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = ReferenceEquals(mParent, null) ? point : mParent.InverseTransformPoint(point);
            return Divide(Inverse(mLocalRotation) * (p - mLocalPosition), mLocalScale);
        }

        static Vector3 Multiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        // A zero scale divides to zero instead of infinity.
        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
        }

        static Quaternion Inverse(Quaternion q)
        {
            return new Quaternion(-q.x, -q.y, -q.z, q.w);
        }

        // Euler angles in degrees (0..360) in Unity's order: z, then x, then y.
        static Vector3 ToEuler(Quaternion q)
        {
            double sinX = -2.0 * (q.y * q.z - q.w * q.x);
            double x = Math.Asin(Math.Max(-1.0, Math.Min(1.0, sinX)));
            double y = Math.Atan2(2.0 * (q.x * q.z + q.w * q.y), 1.0 - 2.0 * (q.x * q.x + q.y * q.y));
            double z = Math.Atan2(2.0 * (q.x * q.y + q.w * q.z), 1.0 - 2.0 * (q.x * q.x + q.z * q.z));
            return new Vector3(Degrees(x), Degrees(y), Degrees(z));
        }

        static float Degrees(double radians)
        {
            double d = radians * 180.0 / Math.PI;
            return (float)(d < 0.0 ? d + 360.0 : d + 0.0);
        }
    }
}
