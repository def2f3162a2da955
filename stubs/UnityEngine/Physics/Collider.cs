// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Base of the colliders. Its solid in the world follows the transform's position, rotation and
    /// lossyScale; it is cached and rebuilt only when a transform up the chain or a size changes.
    /// </summary>
    public abstract class Collider : Component
    {
        bool m_Enabled = true;
        bool m_IsTrigger;

        // Shape cache: the solid, and the local pose of every transform up to the root when it was built.
        [NonSerialized] internal ColliderShape shape;
        [NonSerialized] bool cacheValid;
        [NonSerialized] Transform[] chain;
        [NonSerialized] Vector3[] chainPos, chainScale;
        [NonSerialized] Quaternion[] chainRot;
        [NonSerialized] int chainLength;

        /// <summary>A disabled collider takes part in nothing.</summary>
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        /// <summary>The world-space AABB of the solid.</summary>
        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                return new Bounds((s.min + s.max) * 0.5f, s.max - s.min);
            }
        }

        /// <summary>The nearest Rigidbody on this object or up its parents.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                if (destroyed) return null;
                for (var t = transform; t != null; t = t.parentInternal)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal override void OnAttached() => Physics.Register(this);
        internal override void OnEngineDestroy() => Physics.Unregister(this);

        /// <summary>The solid from the current transform; each collider type builds its own.</summary>
        internal abstract ColliderShape BuildShape();

        internal void Invalidate() => cacheValid = false;

        /// <summary>Takes part in physics now: enabled, alive and in an active hierarchy.</summary>
        internal bool Live => Refresh();

        /// <summary>The current solid, also for a collider that takes no part now.</summary>
        internal ColliderShape WorldShape() => Refresh() ? shape : BuildShape();

        /// <summary>
        /// False when the collider takes no part now (destroyed, disabled or under an inactive
        /// object); otherwise brings shape up to date. One walk up the chain checks both, comparing
        /// each transform's local pose with the one the shape was built from.
        /// </summary>
        internal bool Refresh()
        {
            if (destroyed || !m_Enabled || owner is null) return false;
            bool moved = !cacheValid;
            int i = 0;
            for (var t = owner.transform; t is not null; t = t.parentInternal, i++)
            {
                if (!t.owner.activeSelf) return false;
                if (moved) continue;
                if (i >= chainLength || !ReferenceEquals(chain[i], t)) { moved = true; continue; }
                Vector3 p = t.localPosition, s = t.localScale, cp = chainPos[i], cs = chainScale[i];
                Quaternion q = t.localRotation, cq = chainRot[i];
                moved = p.x != cp.x || p.y != cp.y || p.z != cp.z || s.x != cs.x || s.y != cs.y || s.z != cs.z
                        || q.x != cq.x || q.y != cq.y || q.z != cq.z || q.w != cq.w;
            }
            if (moved || i != chainLength)
            {
                shape = BuildShape();
                Snapshot();
                cacheValid = true;
            }
            return true;
        }

        void Snapshot()
        {
            int n = 0;
            for (var t = transform; t != null; t = t.parentInternal) n++;
            if (chain == null || chain.Length < n)
            {
                chain = new Transform[n];
                chainPos = new Vector3[n];
                chainScale = new Vector3[n];
                chainRot = new Quaternion[n];
            }
            int i = 0;
            for (var t = transform; t != null; t = t.parentInternal, i++)
            {
                chain[i] = t;
                chainPos[i] = t.localPosition;
                chainRot[i] = t.localRotation;
                chainScale[i] = t.localScale;
            }
            chainLength = n;
        }

        /// <summary>A capsule along local axis dir (0 x, 1 y, 2 z) scaled as Unity does.</summary>
        internal static ColliderShape CapsuleShape(Transform t, Vector3 center, float radius, float height, int dir, Vector3 worldAxis)
        {
            Vector3 s = t.lossyScale;
            float along = Math.Abs(s[dir]);
            float across = Math.Max(Math.Abs(s[(dir + 1) % 3]), Math.Abs(s[(dir + 2) % 3]));
            float r = Math.Abs(radius) * across;
            float half = Math.Max(0f, Math.Abs(height) * along * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            return ColliderShape.Capsule(c - worldAxis * half, c + worldAxis * half, r);
        }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Center;
        Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set { m_Center = value; Invalidate(); } }
        public Vector3 size { get => m_Size; set { m_Size = value; Invalidate(); } }

        internal override ColliderShape BuildShape()
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            var h = new Vector3(Math.Abs(m_Size.x * s.x), Math.Abs(m_Size.y * s.y), Math.Abs(m_Size.z * s.z)) * 0.5f;
            return ColliderShape.Box(t.TransformPoint(m_Center), t.rotation, h);
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;

        public Vector3 center { get => m_Center; set { m_Center = value; Invalidate(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Invalidate(); } }

        internal override ColliderShape BuildShape()
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            float k = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = t.TransformPoint(m_Center);
            return ColliderShape.Capsule(c, c, Math.Abs(m_Radius) * k);
        }
    }

    public class CapsuleCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;

        public Vector3 center { get => m_Center; set { m_Center = value; Invalidate(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Invalidate(); } }
        public float height { get => m_Height; set { m_Height = value; Invalidate(); } }

        /// <summary>The capsule's axis: 0 X, 1 Y, 2 Z.</summary>
        public int direction { get => m_Direction; set { m_Direction = Mathf.Clamp(value, 0, 2); Invalidate(); } }

        internal override ColliderShape BuildShape()
        {
            var t = transform;
            Vector3 axis = m_Direction == 0 ? Vector3.right : m_Direction == 2 ? Vector3.forward : Vector3.up;
            return CapsuleShape(t, m_Center, m_Radius, m_Height, m_Direction, t.rotation * axis);
        }
    }
}
