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
        static readonly List<Collider> near = new List<Collider>();
        static readonly List<ColliderShape> nearShapes = new List<ColliderShape>();

        /// <summary>
        /// Moves by motion in sub-steps of at most half the radius, pushing out of every solid
        /// collider after each one. Walkable ground pushes straight up, so standing on a slope
        /// does not slide.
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
            float margin = 2f * r + 0.1f;
            var m = new Vector3(margin, margin, margin);
            Physics.GatherSolid(Vector3.Min(me.min, me.min + motion) - m, Vector3.Max(me.max, me.max + motion) + m,
                                t, near, nearShapes);

            contacts.Clear();
            CollisionFlags flags = CollisionFlags.None;
            float walkY = Math.Max(Mathf.Cos(slopeLimit * Mathf.Deg2Rad), 0.5f);
            Vector3 offset = Vector3.zero;
            for (int k = 0; k < steps; k++)
            {
                offset += step;
                for (int iter = 0; iter < 4; iter++)
                {
                    bool pushed = false;
                    for (int i = 0; i < near.Count; i++)
                    {
                        var cap = me.Moved(offset);
                        var other = nearShapes[i];
                        if (!Overlap(cap, other, 1e-3f)) continue;
                        if (!PhysicsMath.Penetration(cap, other, 1e-4f, out var n, out float depth, out var point)) continue;
                        // A touch counts only when this step presses into the surface.
                        if (depth <= 1e-6f && Vector3.Dot(step, n) >= 0f) continue;
                        if (depth > 1e-6f)
                        {
                            offset += n.y >= walkY ? Vector3.up * (depth / n.y) : n * depth;
                            pushed = true;
                        }
                        flags |= n.y > 0.7f ? CollisionFlags.Below : n.y < -0.7f ? CollisionFlags.Above : CollisionFlags.Sides;
                        AddContact(near[i], point, n, offset.magnitude);
                    }
                    if (!pushed) break;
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

        static bool Overlap(in ColliderShape a, in ColliderShape b, float margin)
            => a.min.x <= b.max.x + margin && a.max.x >= b.min.x - margin
            && a.min.y <= b.max.y + margin && a.max.y >= b.min.y - margin
            && a.min.z <= b.max.z + margin && a.max.z >= b.min.z - margin;

        static void AddContact(Collider col, Vector3 point, Vector3 normal, float moved)
        {
            for (int i = 0; i < contacts.Count; i++)
            {
                if (!ReferenceEquals(contacts[i].collider, col)) continue;
                contacts[i] = new Contact { collider = col, point = point, normal = normal, moved = moved };
                return;
            }
            contacts.Add(new Contact { collider = col, point = point, normal = normal, moved = moved });
        }
    }
}
