// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    /// <summary>Local position, rotation and scale under a parent; the world pose is derived on demand.</summary>
    public class Transform : Component
    {
        internal Transform parentInternal;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }

        public Vector3 localEulerAngles => localRot.eulerAngles;

        public Vector3 position
        {
            get => parentInternal == null ? localPos : parentInternal.TransformPoint(localPos);
            set => localPos = parentInternal == null ? value : parentInternal.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentInternal == null ? localRot : parentInternal.rotation * localRot;
            set => localRot = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;

        /// <summary>The product of the scales up the chain; skew from rotated parents is ignored.</summary>
        public Vector3 lossyScale => parentInternal == null ? localScl : Vector3.Scale(parentInternal.lossyScale, localScl);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// This is read-only here, whereas Unity's parent property also has a setter that reparents
        /// the transform and keeps its world pose.
        /// </summary>
        public Transform parent => parentInternal;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Transform Find(string n)
        {
            // Only direct children are matched, by their exact name, whereas Unity's Find also
            // accepts a path such as "a/b" and walks down it.
            foreach (var c in children) if (c.name == n) return c;
            return null;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parentInternal)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        /// <summary>
        /// Only the two-argument form exists here, whereas Unity also has SetParent(parent) and
        /// treats it as keeping the world pose.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentInternal) || (p != null && p.IsChildOf(this))) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            parentInternal?.children.Remove(this);
            parentInternal = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if (isActive && !wasActive) Runtime.Activate(gameObject);
            else if (!isActive && wasActive) Runtime.Deactivate(gameObject);
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void SetPositionAndRotation(Vector3 pos, Quaternion rot)
        {
            position = pos;
            rotation = rot;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            var local = localPos + localRot * Vector3.Scale(localScl, p);
            return parentInternal == null ? local : parentInternal.TransformPoint(local);
        }

        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentInternal != null) p = parentInternal.InverseTransformPoint(p);
            var v = Quaternion.Inverse(localRot) * (p - localPos);
            return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) localRot = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
    }
}
