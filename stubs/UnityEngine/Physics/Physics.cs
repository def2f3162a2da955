// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Scene queries over the live colliders, and the per-frame step of the rigidbodies.
    /// Only enabled colliders on active objects are seen. Every object is on layer 0 here, so a
    /// layer mask sees them all when its bit 0 is set, and none otherwise.
    /// </summary>
    public static class Physics
    {
        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();

        internal static void Register(Collider c)
        {
            if (!colliders.Contains(c)) colliders.Add(c);
        }

        internal static void Unregister(Collider c) => colliders.Remove(c);

        // ------------------------------------------------------------ simulation

        /// <summary>Moves every non-kinematic body on an active object by one frame (the Runtime calls it before Update).</summary>
        internal static void Simulate(float dt)
        {
            if (dt <= 0f) return;
            for (int i = 0; i < bodies.Count; i++)
            {
                var rb = bodies[i];
                if (rb.destroyed || rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                rb.Step(dt);
            }
        }

        /// <summary>The colliders whose AABB meets min..max, leaving out those under self.</summary>
        internal static void GatherSolid(Vector3 min, Vector3 max, Transform self, List<Collider> found, List<ColliderShape> shapes)
        {
            found.Clear();
            shapes.Clear();
            for (int i = 0; i < colliders.Count; i++)
            {
                var c = colliders[i];
                if (!c.Refresh()) continue;
                ref readonly var s = ref c.shape;
                if (s.min.x > max.x || s.max.x < min.x || s.min.y > max.y || s.max.y < min.y || s.min.z > max.z || s.max.z < min.z) continue;
                if (c.transform.IsChildOf(self)) continue;
                found.Add(c);
                shapes.Add(s);
            }
        }

        /// <summary>Passes the mask and takes part now; then c.shape is current.</summary>
        static bool Takes(Collider c, int mask) => (mask & 1) != 0 && !(c.owner is null) && c.Refresh();

        // ------------------------------------------------------------ casts

        static readonly List<RaycastHit> found = new List<RaycastHit>();
        static readonly Comparison<RaycastHit> ByDistance = (a, b) => a.distance.CompareTo(b.distance);

        /// <summary>
        /// Fills found with every hit of a sphere of radius r (0: a ray) swept along direction.
        /// Colliders overlapping the start are left out, or reported at distance 0 when startOverlaps.
        /// </summary>
        static void Cast(Vector3 origin, float r, Vector3 direction, float maxDistance, int mask, bool startOverlaps)
        {
            found.Clear();
            float len = direction.magnitude;
            if (!(len > 1e-9f) || !(maxDistance >= 0f) || r < 0f) return;
            Vector3 d = direction / len, inv = PhysicsMath.Inverse(d);
            for (int i = 0; i < colliders.Count; i++)
            {
                var c = colliders[i];
                if (!Takes(c, mask)) continue;
                if (!PhysicsMath.RayAabb(c.shape, r, origin, inv, maxDistance)) continue;
                int kind = PhysicsMath.Cast(c.shape, origin, d, r, maxDistance, out float t, out Vector3 n);
                if (kind == PhysicsMath.Hit) found.Add(new RaycastHit(c, origin + d * t - n * r, n, t));
                else if (kind == PhysicsMath.Inside && startOverlaps) found.Add(new RaycastHit(c, Vector3.zero, -d, 0f));
            }
        }

        static bool Nearest(out RaycastHit hit)
        {
            hit = default;
            if (found.Count == 0) return false;
            hit = found[0];
            for (int i = 1; i < found.Count; i++)
                if (found[i].distance < hit.distance) hit = found[i];
            return true;
        }

        /// <summary>Copies up to results.Length hits, the nearest when there are more.</summary>
        static int CopyOut(RaycastHit[] results)
        {
            if (results == null) return 0;
            if (found.Count > results.Length) found.Sort(ByDistance);
            int n = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, n);
            return n;
        }

        /// <summary>The nearest hit of the ray; colliders containing the origin are not seen.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Cast(origin, 0f, direction, maxDistance, layerMask, false);
            return Nearest(out hitInfo);
        }

        /// <summary>Every collider the ray hits, unsorted; colliders containing the origin are not seen.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Cast(origin, 0f, direction, maxDistance, layerMask, false);
            return found.ToArray();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Cast(origin, 0f, direction, maxDistance, layerMask, false);
            return CopyOut(results);
        }

        /// <summary>The nearest hit of the swept sphere; colliders it overlaps at the start are ignored.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Cast(origin, radius, direction, maxDistance, layerMask, false);
            return Nearest(out hitInfo);
        }

        /// <summary>
        /// Every hit of the swept sphere, unsorted. Colliders overlapping at the start are included
        /// with distance 0, point zero and normal -direction.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Cast(origin, radius, direction, maxDistance, layerMask, true);
            return found.ToArray();
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            Cast(origin, radius, direction, maxDistance, layerMask, true);
            return CopyOut(results);
        }

        // ------------------------------------------------------------ overlaps

        static int Overlap(Vector3 a, Vector3 b, float radius, Collider[] results, int mask)
        {
            if (results == null || !(radius >= 0f)) return 0;
            var e = new Vector3(radius, radius, radius);
            Vector3 min = Vector3.Min(a, b) - e, max = Vector3.Max(a, b) + e;
            int n = 0;
            for (int i = 0; i < colliders.Count && n < results.Length; i++)
            {
                var c = colliders[i];
                if (!Takes(c, mask)) continue;
                ref readonly var s = ref c.shape;
                if (s.min.x > max.x || s.max.x < min.x || s.min.y > max.y || s.max.y < min.y || s.min.z > max.z || s.max.z < min.z) continue;
                if (PhysicsMath.OverlapsCapsule(s, a, b, radius)) results[n++] = c;
            }
            return n;
        }

        /// <summary>Colliders touching or inside the sphere, up to results.Length.</summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Overlap(position, position, radius, results, layerMask);

        /// <summary>Colliders touching or inside the capsule point0-point1, up to results.Length.</summary>
        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Overlap(point0, point1, radius, results, layerMask);
    }
}
