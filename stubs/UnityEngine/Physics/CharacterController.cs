// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An upright capsule moved only by Move, which slides it out of the solid colliders it runs into.
    /// It is a Collider too, so queries and bodies see it.
    /// </summary>
    public class CharacterController : Collider
    {
        float capsuleHeight = 2f;
        float capsuleRadius = 0.5f;
        Vector3 capsuleCenter;

        public float height { get => capsuleHeight; set { capsuleHeight = value; Invalidate(); } }
        public float radius { get => capsuleRadius; set { capsuleRadius = value; Invalidate(); } }
        public Vector3 center { get => capsuleCenter; set { capsuleCenter = value; Invalidate(); } }

        /// <summary>Kept for the game to read; contacts here rest exactly on surfaces.</summary>
        public float skinWidth { get; } = 0.08f;

        /// <summary>Steepest walkable slope in degrees: the controller does not slide down gentler ones.</summary>
        public float slopeLimit { get; } = 45f;

        internal override ColliderShape BuildShape()
            => CapsuleShape(transform, capsuleCenter, capsuleRadius, capsuleHeight, Vector3.up);

        // One contact per collider per Move, sent to OnControllerColliderHit when the Move ends.
        struct Contact
        {
            public Collider collider;
            public Vector3 normal;
        }

        static readonly List<Contact> contacts = new List<Contact>();
        static readonly List<Collider> near = new List<Collider>();
        static readonly List<ColliderShape> nearShapes = new List<ColliderShape>();

        /// <summary>
        /// Moves by motion in sub-steps of at most half the radius, pushing out of every solid
        /// collider after each one. Walkable ground pushes straight up, so standing on a slope
        /// does not slide.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live) return default;
            if (float.IsNaN(motion.x) || float.IsNaN(motion.y) || float.IsNaN(motion.z)) return default;

            var t = transform;
            Vector3 start = t.position;
            ColliderShape me = WorldShape();
            float r = Math.Max(me.r, 1e-3f);
            int steps = Math.Min(256, Math.Max(1, (int)Math.Ceiling(motion.magnitude / (0.5f * r))));
            Vector3 step = motion / steps;

            // Everything the move could reach, found once: nothing else moves during it.
            float margin = 2f * r + 0.1f;
            var m = new Vector3(margin, margin, margin);
            Physics.GatherSolid(Vector3.Min(me.min, me.min + motion) - m, Vector3.Max(me.max, me.max + motion) + m,
                                t, near, nearShapes);

            contacts.Clear();
            float walkY = Math.Max(Mathf.Cos(slopeLimit * Mathf.Deg2Rad), 0.5f);
            CollisionFlags flags = default;
            Vector3 offset = Vector3.zero;
            for (int k = 0; k < steps; k++)
            {
                offset += step;
                flags |= Resolve(me, ref offset, step, walkY);
            }
            t.position = start + offset;

            if (contacts.Count > 0)
            {
                // Copied first: a script may call Move again from OnControllerColliderHit.
                var hits = new ControllerColliderHit[contacts.Count];
                for (int i = 0; i < hits.Length; i++) hits[i] = new ControllerColliderHit(contacts[i].normal);
                contacts.Clear();
                foreach (var hit in hits)
                    if (!destroyed) Runtime.SendControllerHit(gameObject, hit);
            }
            return flags;
        }

        /// <summary>
        /// Pushes the capsule (me moved by offset) out of the gathered colliders, a few rounds.
        /// Walkable ground pushes straight up; touches pressed into by step are recorded in contacts.
        /// </summary>
        static CollisionFlags Resolve(in ColliderShape me, ref Vector3 offset, Vector3 step, float walkY)
        {
            CollisionFlags flags = default;
            for (int iter = 0; iter < 4; iter++)
            {
                bool pushed = false;
                for (int i = 0; i < near.Count; i++)
                {
                    var cap = me.Moved(offset);
                    var other = nearShapes[i];
                    if (!Overlap(cap, other, 1e-3f)) continue;
                    if (!PhysicsMath.Penetration(cap, other, 1e-4f, out var n, out float depth, out _)) continue;
                    // A mere touch counts only when the step presses into the surface.
                    if (depth <= 1e-6f && Vector3.Dot(step, n) >= 0f) continue;
                    if (depth > 1e-6f)
                    {
                        offset += n.y >= walkY ? Vector3.up * (depth / n.y) : n * depth;
                        pushed = true;
                    }
                    Touch(near[i], n);
                    if (n.y < -0.7f) flags |= CollisionFlags.Above;   // pushed down: a ceiling
                }
                if (!pushed) break;
            }
            return flags;
        }

        static bool Overlap(in ColliderShape a, in ColliderShape b, float margin)
            => a.min.x <= b.max.x + margin && a.max.x >= b.min.x - margin
            && a.min.y <= b.max.y + margin && a.max.y >= b.min.y - margin
            && a.min.z <= b.max.z + margin && a.max.z >= b.min.z - margin;

        /// <summary>Adds or replaces the contact with col.</summary>
        static void Touch(Collider col, Vector3 normal)
        {
            var entry = new Contact { collider = col, normal = normal };
            for (int i = 0; i < contacts.Count; i++)
                if (ReferenceEquals(contacts[i].collider, col)) { contacts[i] = entry; return; }
            contacts.Add(entry);
        }
    }
}
