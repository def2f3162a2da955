// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A body moved by Physics.Simulate: gravity, velocity, and push-out from what it runs into.
    /// It slides with simple ground friction and does not rotate (angularVelocity is only kept).
    /// </summary>
    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        internal override void OnAttached() => Physics.bodies.Add(this);
        internal override void OnEngineDestroy() => Physics.bodies.Remove(this);

        const float Friction = 0.6f; // sliding friction coefficient against the ground

        static readonly List<Collider> own = new List<Collider>();
        static readonly List<ColliderShape> ownShapes = new List<ColliderShape>();
        static readonly List<Collider> near = new List<Collider>();
        static readonly List<ColliderShape> nearShapes = new List<ColliderShape>();

        /// <summary>One frame of motion for a non-kinematic body.</summary>
        internal void Step(float dt)
        {
            Vector3 v = linearVelocity;
            v += Physics.gravity * dt;
            var t = transform;

            // The body's own solid colliders: on it or its children, not under another body.
            own.Clear(); ownShapes.Clear();
            var all = Physics.colliders;
            for (int i = 0; i < all.Count; i++)
            {
                var c = all[i];
                if (!c.Live || !c.transform.IsChildOf(t) || !ReferenceEquals(c.attachedRigidbody, this)) continue;
                own.Add(c);
                ownShapes.Add(c.WorldShape());
            }
            Vector3 move = v * dt;
            if (own.Count == 0)
            {
                t.position += move;
                linearVelocity = v;
                return;
            }

            // Sub-steps of at most half the body's thinnest part, so it cannot pass through a thin floor.
            Vector3 min = ownShapes[0].min, max = ownShapes[0].max;
            float thin = float.PositiveInfinity;
            foreach (var s in ownShapes)
            {
                min = Vector3.Min(min, s.min);
                max = Vector3.Max(max, s.max);
                float k = s.isBox ? Math.Min(s.h.x, Math.Min(s.h.y, s.h.z)) : s.r;
                thin = Math.Min(thin, k);
            }
            thin = Math.Max(thin, 0.02f);
            int steps = Math.Min(64, Math.Max(1, (int)Math.Ceiling(move.magnitude / (0.5f * thin))));
            float margin = Math.Max(thin, 0.1f) + 0.1f;
            var m = new Vector3(margin, margin, margin);
            Physics.GatherSolid(Vector3.Min(min, min + move) - m, Vector3.Max(max, max + move) + m, t, near, nearShapes);

            Vector3 offset = Vector3.zero;
            bool grounded = false;
            for (int k = 0; k < steps; k++)
            {
                offset += move / steps;
                for (int iter = 0; iter < 4; iter++)
                {
                    bool pushed = false;
                    for (int a = 0; a < ownShapes.Count; a++)
                    {
                        for (int b = 0; b < nearShapes.Count; b++)
                        {
                            var mine = ownShapes[a].Moved(offset);
                            if (!PhysicsMath.Penetration(mine, nearShapes[b], 1e-3f, out var n, out float depth, out _)) continue;
                            if (n.y > 0.7f) grounded = true;
                            if (depth <= 1e-6f) continue;
                            offset += n * depth;
                            float into = Vector3.Dot(v, n);
                            if (into < 0f) v -= n * into;
                            pushed = true;
                        }
                    }
                    if (!pushed) break;
                }
            }

            if (grounded)
            {
                // Friction slows the horizontal slide by μ·g per second until it stops.
                var flat = new Vector3(v.x, 0f, v.z);
                float speed = flat.magnitude, drop = Friction * Math.Abs(Physics.gravity.y) * dt;
                flat = speed <= drop ? Vector3.zero : flat * ((speed - drop) / speed);
                v = new Vector3(flat.x, v.y, flat.z);
                angularVelocity *= Math.Max(0f, 1f - 5f * dt);
            }
            t.position += offset;
            linearVelocity = v;
        }
    }
}
