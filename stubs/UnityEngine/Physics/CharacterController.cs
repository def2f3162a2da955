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
        float m_Height = 2f;
        float m_Radius = 0.5f;
        Vector3 m_Center;

        public float height { get => m_Height; set { m_Height = value; Invalidate(); } }
        public float radius { get => m_Radius; set { m_Radius = value; Invalidate(); } }
        public Vector3 center { get => m_Center; set { m_Center = value; Invalidate(); } }

        /// <summary>Kept for the game to read; contacts here rest exactly on surfaces.</summary>
        public float skinWidth { get; set; } = 0.08f;

        /// <summary>Steepest walkable slope in degrees: the controller does not slide down gentler ones.</summary>
        public float slopeLimit { get; set; } = 45f;

        /// <summary>Tallest ledge the controller steps onto while walking.</summary>
        public float stepOffset { get; set; } = 0.3f;

        /// <summary>Touched something below during the last Move.</summary>
        public bool isGrounded { get; private set; }

        public CollisionFlags collisionFlags { get; private set; }

        /// <summary>The last Move's displacement over that frame's deltaTime.</summary>
        public Vector3 velocity { get; private set; }

        internal override ColliderShape BuildShape()
            => CapsuleShape(transform, m_Center, m_Radius, m_Height, 1, Vector3.up);

        // One contact per collider per Move, sent to OnControllerColliderHit when the Move ends.
        struct Contact
        {
            public Collider collider;
            public Vector3 point, normal;
            public float moved;
        }

        static readonly List<Contact> contacts = new List<Contact>();
        static readonly List<Contact> stepContacts = new List<Contact>();
        static readonly List<Contact> trialContacts = new List<Contact>();
        static readonly List<Collider> near = new List<Collider>();
        static readonly List<ColliderShape> nearShapes = new List<ColliderShape>();

        /// <summary>
        /// Moves by motion in sub-steps of at most half the radius, pushing out of every solid
        /// collider after each one. Walkable ground pushes straight up, so standing on a slope
        /// does not slide; walking on the ground steps onto ledges up to stepOffset high.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!Live) return CollisionFlags.None;
            if (float.IsNaN(motion.x) || float.IsNaN(motion.y) || float.IsNaN(motion.z)) return CollisionFlags.None;

            var t = transform;
            Vector3 start = t.position;
            ColliderShape me = WorldShape();
            float r = Math.Max(me.r, 1e-3f);
            float length = motion.magnitude;
            int steps = Math.Min(256, Math.Max(1, (int)Math.Ceiling(length / (0.5f * r))));
            Vector3 step = motion / steps;

            // Everything the move could reach, found once: nothing else moves during it.
            float margin = 2f * r + Math.Max(0f, stepOffset) + 0.1f;
            var m = new Vector3(margin, margin, margin);
            Physics.GatherSolid(Vector3.Min(me.min, me.min + motion) - m, Vector3.Max(me.max, me.max + motion) + m,
                                t, near, nearShapes);

            contacts.Clear();
            float walkY = Math.Max(Mathf.Cos(slopeLimit * Mathf.Deg2Rad), 0.5f);
            bool wasGrounded = isGrounded;
            CollisionFlags flags = CollisionFlags.None;
            Vector3 flat = new Vector3(step.x, 0f, step.z);
            float flatLength = flat.magnitude;
            Vector3 offset = Vector3.zero;
            for (int k = 0; k < steps; k++)
            {
                Vector3 before = offset;
                bool done = false;
                stepContacts.Clear();
                // Walking on the ground goes up by stepOffset, across, then back down, so ledges
                // up to stepOffset high are stepped onto and never reported as walls. It counts
                // only if the way down lands on walkable ground; otherwise the plain step is taken.
                if ((wasGrounded || (flags & CollisionFlags.Below) != 0) && stepOffset > 0f && flatLength > 1e-5f)
                {
                    // The lift goes in pieces no longer than the sub-steps, so no thin ceiling is passed.
                    float rise = stepOffset + Math.Max(0f, step.y);
                    int pieces = Math.Max(1, (int)Math.Ceiling(rise / (0.5f * r)));
                    Vector3 alt = before;
                    for (int p = 0; p < pieces; p++)
                    {
                        alt += Vector3.up * (rise / pieces);
                        Resolve(me, ref alt, Vector3.up, walkY, trialContacts);
                    }
                    float lift = alt.y - before.y;
                    trialContacts.Clear();
                    alt += flat;
                    Resolve(me, ref alt, flat, walkY, trialContacts);
                    alt += Vector3.down * (lift - step.y);
                    if ((Resolve(me, ref alt, Vector3.down, walkY, trialContacts) & CollisionFlags.Below) != 0)
                    {
                        offset = alt;
                        stepContacts.AddRange(trialContacts);
                        done = true;
                    }
                    trialContacts.Clear();
                }
                if (!done)
                {
                    offset = before + step;
                    Resolve(me, ref offset, step, walkY, stepContacts);
                }
                foreach (var c in stepContacts)
                {
                    flags |= Side(c.normal);
                    AddContact(c.collider, c.point, c.normal, offset.magnitude);
                }
            }

            t.position = start + offset;
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            velocity = Time.deltaTime > 0f ? offset / Time.deltaTime : Vector3.zero;

            if (contacts.Count > 0)
            {
                // Copied first: a script may call Move again from OnControllerColliderHit.
                var hits = new ControllerColliderHit[contacts.Count];
                Vector3 dir = motion.normalized;
                for (int i = 0; i < hits.Length; i++)
                {
                    var c = contacts[i];
                    hits[i] = new ControllerColliderHit
                    {
                        m_Controller = this, m_Collider = c.collider, m_Point = c.point, m_Normal = c.normal,
                        m_MoveDirection = dir, m_MoveLength = c.moved,
                    };
                }
                contacts.Clear();
                foreach (var hit in hits)
                    if (!destroyed) Runtime.SendControllerHit(gameObject, hit);
            }
            return flags;
        }

        /// <summary>
        /// Pushes the capsule (me moved by offset) out of the gathered colliders, a few rounds.
        /// Walkable ground pushes straight up; touches pressed into by step are recorded.
        /// </summary>
        static CollisionFlags Resolve(in ColliderShape me, ref Vector3 offset, Vector3 step, float walkY, List<Contact> touched)
        {
            CollisionFlags sides = CollisionFlags.None;
            for (int iter = 0; iter < 4; iter++)
            {
                bool pushed = false;
                for (int i = 0; i < near.Count; i++)
                {
                    var cap = me.Moved(offset);
                    var other = nearShapes[i];
                    if (!Overlap(cap, other, 1e-3f)) continue;
                    if (!PhysicsMath.Penetration(cap, other, 1e-4f, out var n, out float depth, out var point)) continue;
                    // A mere touch counts only when the step presses into the surface.
                    if (depth <= 1e-6f && Vector3.Dot(step, n) >= 0f) continue;
                    if (depth > 1e-6f)
                    {
                        offset += n.y >= walkY ? Vector3.up * (depth / n.y) : n * depth;
                        pushed = true;
                    }
                    Put(touched, near[i], point, n, 0f);
                    sides |= Side(n);
                }
                if (!pushed) break;
            }
            return sides;
        }

        static CollisionFlags Side(Vector3 n) => n.y > 0.7f ? CollisionFlags.Below : n.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;

        static bool Has(List<Contact> list, CollisionFlags side)
        {
            foreach (var c in list) if (Side(c.normal) == side) return true;
            return false;
        }

        static bool Overlap(in ColliderShape a, in ColliderShape b, float margin)
            => a.min.x <= b.max.x + margin && a.max.x >= b.min.x - margin
            && a.min.y <= b.max.y + margin && a.max.y >= b.min.y - margin
            && a.min.z <= b.max.z + margin && a.max.z >= b.min.z - margin;

        static void AddContact(Collider col, Vector3 point, Vector3 normal, float moved) => Put(contacts, col, point, normal, moved);

        /// <summary>Adds or replaces the list's entry for col.</summary>
        static void Put(List<Contact> list, Collider col, Vector3 point, Vector3 normal, float moved)
        {
            var entry = new Contact { collider = col, point = point, normal = normal, moved = moved };
            for (int i = 0; i < list.Count; i++)
                if (ReferenceEquals(list[i].collider, col)) { list[i] = entry; return; }
            list.Add(entry);
        }
    }
}
