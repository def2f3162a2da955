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
        bool enabledValue = true;

        // Shape cache: the solid, and the local pose of every transform up to the root when it was built.
        [NonSerialized] internal ColliderShape shape;
        [NonSerialized] bool cacheValid;
        [NonSerialized] Transform[] chain;
        [NonSerialized] Vector3[] chainPos, chainScale;
        [NonSerialized] Quaternion[] chainRot;
        [NonSerialized] int chainLength;

        /// <summary>A disabled collider takes part in nothing.</summary>
        public bool enabled { get => enabledValue; set => enabledValue = value; }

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
        internal Rigidbody attachedRigidbody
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
            if (destroyed || !enabledValue || owner is null) return false;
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

        /// <summary>
        /// A capsule along the local y axis, lying along worldAxis: the height scales with y, the
        /// radius with the larger of x and z.
        /// </summary>
        internal static ColliderShape CapsuleShape(Transform t, Vector3 center, float radius, float height, Vector3 worldAxis)
        {
            Vector3 s = t.lossyScale;
            float r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(0f, Math.Abs(height) * Math.Abs(s.y) * 0.5f - r);
            Vector3 c = t.TransformPoint(center);
            return ColliderShape.Capsule(c - worldAxis * half, c + worldAxis * half, r);
        }
    }

    /// <summary>A unit cube at the transform.</summary>
    internal class BoxCollider : Collider
    {
        internal override ColliderShape BuildShape()
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            var h = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f;
            return ColliderShape.Box(t.position, t.rotation, h);
        }
    }

    /// <summary>A sphere of radius 0.5 at the transform, scaled by its largest axis.</summary>
    internal class SphereCollider : Collider
    {
        internal override ColliderShape BuildShape()
        {
            var t = transform;
            Vector3 s = t.lossyScale;
            float k = Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = t.position;
            return ColliderShape.Capsule(c, c, 0.5f * k);
        }
    }

    /// <summary>A capsule along the transform's up axis.</summary>
    public class CapsuleCollider : Collider
    {
        Vector3 capsuleCenter;
        float capsuleRadius = 0.5f;
        float capsuleHeight = 2f;

        public Vector3 center { get => capsuleCenter; set { capsuleCenter = value; Invalidate(); } }
        public float radius { get => capsuleRadius; set { capsuleRadius = value; Invalidate(); } }
        public float height { get => capsuleHeight; set { capsuleHeight = value; Invalidate(); } }

        internal override ColliderShape BuildShape()
        {
            var t = transform;
            return CapsuleShape(t, capsuleCenter, capsuleRadius, capsuleHeight, t.rotation * Vector3.up);
        }
    }
}
