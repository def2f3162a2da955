// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    /// <summary>
    /// A collider's solid in world space: an oriented box, or a capsule (segment p0-p1 grown by r;
    /// a sphere has p0 == p1). min/max is its world AABB.
    /// </summary>
    internal struct ColliderShape
    {
        public bool isBox;
        public Vector3 c;          // box centre
        public Vector3 ax, ay, az; // box axes, unit length
        public Vector3 h;          // box half extents
        public Vector3 p0, p1;     // capsule segment
        public float r;            // capsule radius
        public Vector3 min, max;

        public static ColliderShape Box(Vector3 centre, Quaternion rotation, Vector3 halfExtents)
        {
            var s = new ColliderShape
            {
                isBox = true, c = centre, h = halfExtents,
                ax = rotation * Vector3.right, ay = rotation * Vector3.up, az = rotation * Vector3.forward,
            };
            var e = new Vector3(
                Math.Abs(s.ax.x) * s.h.x + Math.Abs(s.ay.x) * s.h.y + Math.Abs(s.az.x) * s.h.z,
                Math.Abs(s.ax.y) * s.h.x + Math.Abs(s.ay.y) * s.h.y + Math.Abs(s.az.y) * s.h.z,
                Math.Abs(s.ax.z) * s.h.x + Math.Abs(s.ay.z) * s.h.y + Math.Abs(s.az.z) * s.h.z);
            s.min = centre - e;
            s.max = centre + e;
            return s;
        }

        public static ColliderShape Capsule(Vector3 p0, Vector3 p1, float radius)
        {
            var e = new Vector3(radius, radius, radius);
            return new ColliderShape
            {
                p0 = p0, p1 = p1, r = radius, c = (p0 + p1) * 0.5f,
                min = Vector3.Min(p0, p1) - e, max = Vector3.Max(p0, p1) + e,
            };
        }

        /// <summary>The same solid moved by d.</summary>
        public readonly ColliderShape Moved(Vector3 d)
        {
            var s = this;
            s.c += d; s.p0 += d; s.p1 += d; s.min += d; s.max += d;
            return s;
        }

        // Box frame conversions.
        public readonly Vector3 ToLocal(Vector3 p) => DirToLocal(p - c);
        public readonly Vector3 DirToLocal(Vector3 d) => new Vector3(Vector3.Dot(d, ax), Vector3.Dot(d, ay), Vector3.Dot(d, az));
        public readonly Vector3 DirToWorld(Vector3 l) => ax * l.x + ay * l.y + az * l.z;
        public readonly Vector3 ToWorld(Vector3 l) => c + DirToWorld(l);
    }

    /// <summary>The geometry behind the queries, the controller and the bodies.</summary>
    internal static class PhysicsMath
    {
        internal const int Miss = 0, Hit = 1, Inside = 2;

        // ------------------------------------------------------------ points and segments

        static Vector3 Clamp(Vector3 p, Vector3 h) => new Vector3(
            Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));

        /// <summary>Squared distance from a local point to the box |p_i| ≤ h_i (0 inside).</summary>
        static float SqrOut(Vector3 p, Vector3 h)
        {
            float dx = Math.Max(Math.Abs(p.x) - h.x, 0f), dy = Math.Max(Math.Abs(p.y) - h.y, 0f), dz = Math.Max(Math.Abs(p.z) - h.z, 0f);
            return dx * dx + dy * dy + dz * dz;
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        /// <summary>Closest points of two segments; returns their squared distance.</summary>
        static float SegSeg(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r);
            float s, t;
            if (a < 1e-12f && e < 1e-12f) { s = t = 0f; }
            else if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                else
                {
                    float b = Vector3.Dot(d1, d2), denom = a * e - b * b;
                    s = denom > 1e-12f ? Mathf.Clamp01((b * f - c * e) / denom) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
            return (c1 - c2).sqrMagnitude;
        }

        /// <summary>
        /// Squared distance from local segment ab to the box |p_i| ≤ h_i; s is where on the
        /// segment (0..1). The distance is convex along the segment, so a golden-section search finds it.
        /// </summary>
        static float SegBox(Vector3 a, Vector3 b, Vector3 h, out float s)
        {
            Vector3 ab = b - a;
            s = 0f;
            float best = SqrOut(a, h);
            if (ab.sqrMagnitude < 1e-12f || best == 0f) return best;
            float fb = SqrOut(b, h);
            if (fb == 0f) { s = 1f; return 0f; }
            const float g = 0.618034f;
            float lo = 0f, hi = 1f, x1 = 1f - g, x2 = g;
            float f1 = SqrOut(a + ab * x1, h), f2 = SqrOut(a + ab * x2, h);
            for (int i = 0; i < 36 && f1 > 0f && f2 > 0f; i++)
            {
                if (f1 <= f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = SqrOut(a + ab * x1, h); }
                else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = SqrOut(a + ab * x2, h); }
            }
            float xm = f1 <= f2 ? x1 : x2, fm = Math.Min(f1, f2);
            if (fm < best) { best = fm; s = xm; }
            if (fb < best) { best = fb; s = 1f; }
            return best;
        }

        /// <summary>Closest point of the solid to p (p itself when inside).</summary>
        internal static Vector3 ClosestPoint(in ColliderShape s, Vector3 p)
        {
            if (s.isBox) return s.ToWorld(Clamp(s.ToLocal(p), s.h));
            Vector3 q = ClosestOnSegment(s.p0, s.p1, p), d = p - q;
            float m = d.magnitude;
            return m <= s.r ? p : q + d * (s.r / m);
        }

        /// <summary>Whether the segment ab with radius r (a capsule or sphere) overlaps the solid.</summary>
        internal static bool OverlapsCapsule(in ColliderShape s, Vector3 a, Vector3 b, float r)
        {
            if (s.isBox) return SegBox(s.ToLocal(a), s.ToLocal(b), s.h, out _) <= r * r;
            float rr = r + s.r;
            return SegSeg(a, b, s.p0, s.p1, out _, out _) <= rr * rr;
        }

        // ------------------------------------------------------------ penetration

        /// <summary>
        /// How to push solid a out of solid b: n points from b toward a, depth is how far (negative
        /// when apart by less than slop), point is a contact point on b. False when apart by slop or more.
        /// </summary>
        internal static bool Penetration(in ColliderShape a, in ColliderShape b, float slop, out Vector3 n, out float depth, out Vector3 point)
        {
            if (!a.isBox && !b.isBox) return CapsuleCapsule(a, b, slop, out n, out depth, out point);
            if (!a.isBox) return CapsuleBox(a, b, slop, out n, out depth, out point);
            if (!b.isBox)
            {
                bool hit = CapsuleBox(b, a, slop, out n, out depth, out point);
                n = -n;
                if (hit) point += n * depth; // onto b's surface
                return hit;
            }
            return BoxBox(a, b, slop, out n, out depth, out point);
        }

        static bool CapsuleCapsule(in ColliderShape a, in ColliderShape b, float slop, out Vector3 n, out float depth, out Vector3 point)
        {
            float d2 = SegSeg(a.p0, a.p1, b.p0, b.p1, out var ca, out var cb);
            float rr = a.r + b.r;
            n = Vector3.up; depth = 0f; point = cb;
            if (d2 >= (rr + slop) * (rr + slop)) return false;
            float d = (float)Math.Sqrt(d2);
            if (d > 1e-6f) n = (ca - cb) / d;
            else
            {
                Vector3 m = a.c - b.c;
                if (m.sqrMagnitude > 1e-10f) n = m.normalized;
            }
            depth = rr - d;
            point = cb + n * b.r;
            return true;
        }

        static bool CapsuleBox(in ColliderShape cap, in ColliderShape box, float slop, out Vector3 n, out float depth, out Vector3 point)
        {
            Vector3 la = box.ToLocal(cap.p0), lb = box.ToLocal(cap.p1);
            float d2 = SegBox(la, lb, box.h, out float s);
            n = Vector3.up; depth = 0f; point = box.c;
            float lim = cap.r + slop;
            if (d2 >= lim * lim) return false;
            float d = (float)Math.Sqrt(d2);
            if (d > 1e-5f)
            {
                Vector3 p = la + (lb - la) * s, q = Clamp(p, box.h);
                n = box.DirToWorld((p - q) / d);
                depth = cap.r - d;
                point = box.ToWorld(q);
                return true;
            }
            // The segment is inside the box: push out through the face that needs the least.
            // For a zero-thickness box that is the side the capsule's middle is on.
            float best = float.PositiveInfinity;
            Vector3 ln = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float up = box.h[i] + cap.r - Math.Min(la[i], lb[i]);
                float down = box.h[i] + cap.r + Math.Max(la[i], lb[i]);
                if (up < best) { best = up; ln = Vector3.zero; ln[i] = 1f; }
                if (down < best) { best = down; ln = Vector3.zero; ln[i] = -1f; }
            }
            n = box.DirToWorld(ln);
            depth = best;
            point = box.ToWorld(Clamp((la + lb) * 0.5f, box.h));
            return true;
        }

        /// <summary>Separating-axis test over the 15 axes; face axes are preferred on near ties.</summary>
        static bool BoxBox(in ColliderShape a, in ColliderShape b, float slop, out Vector3 n, out float depth, out Vector3 point)
        {
            Vector3 d = a.c - b.c;
            n = Vector3.up; depth = float.PositiveInfinity; point = b.c;
            float best = float.PositiveInfinity;
            Vector3 a0 = a.ax, a1 = a.ay, a2 = a.az, b0 = b.ax, b1 = b.ay, b2 = b.az;
            for (int i = 0; i < 15; i++)
            {
                Vector3 l;
                if (i < 3) l = i == 0 ? a0 : i == 1 ? a1 : a2;
                else if (i < 6) l = i == 3 ? b0 : i == 4 ? b1 : b2;
                else
                {
                    int k = i - 6;
                    Vector3 u = k / 3 == 0 ? a0 : k / 3 == 1 ? a1 : a2, v = k % 3 == 0 ? b0 : k % 3 == 1 ? b1 : b2;
                    l = Vector3.Cross(u, v);
                    float m2 = l.sqrMagnitude;
                    if (m2 < 1e-6f) continue;
                    l /= (float)Math.Sqrt(m2);
                }
                float ra = a.h.x * Math.Abs(Vector3.Dot(a0, l)) + a.h.y * Math.Abs(Vector3.Dot(a1, l)) + a.h.z * Math.Abs(Vector3.Dot(a2, l));
                float rb = b.h.x * Math.Abs(Vector3.Dot(b0, l)) + b.h.y * Math.Abs(Vector3.Dot(b1, l)) + b.h.z * Math.Abs(Vector3.Dot(b2, l));
                float dist = Vector3.Dot(d, l), overlap = ra + rb - Math.Abs(dist);
                if (overlap <= -slop) return false;
                float biased = i < 6 ? overlap : overlap + 1e-3f;
                if (biased < best) { best = biased; depth = overlap; n = dist >= 0f ? l : -l; }
            }
            point = ClosestPoint(b, a.c);
            return true;
        }

        // ------------------------------------------------------------ casts

        /// <summary>Slab test against the box |p_i| ≤ h_i; axis is the entering face's axis.</summary>
        static bool Slabs(Vector3 o, Vector3 d, Vector3 h, out float tEnter, out float tExit, out int axis)
        {
            tEnter = float.NegativeInfinity; tExit = float.PositiveInfinity; axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i], hi = h[i];
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return true;
        }

        /// <summary>
        /// Whether a ray can touch the solid's AABB grown by g within maxT; inv is 1/d per axis
        /// (see Inverse). Plain float maths: this runs for every collider of every query.
        /// </summary>
        internal static bool RayAabb(in ColliderShape s, float g, Vector3 o, Vector3 inv, float maxT)
        {
            float t1 = (s.min.x - g - o.x) * inv.x, t2 = (s.max.x + g - o.x) * inv.x;
            float lo = Math.Min(t1, t2), hi = Math.Max(t1, t2);
            t1 = (s.min.y - g - o.y) * inv.y; t2 = (s.max.y + g - o.y) * inv.y;
            lo = Math.Max(lo, Math.Min(t1, t2)); hi = Math.Min(hi, Math.Max(t1, t2));
            t1 = (s.min.z - g - o.z) * inv.z; t2 = (s.max.z + g - o.z) * inv.z;
            lo = Math.Max(lo, Math.Min(t1, t2)); hi = Math.Min(hi, Math.Max(t1, t2));
            return lo <= hi && hi >= 0f && lo <= maxT;
        }

        /// <summary>1/d per axis, with zero components made tiny so that no NaN appears.</summary>
        internal static Vector3 Inverse(Vector3 d) => new Vector3(
            1f / (Math.Abs(d.x) < 1e-20f ? 1e-20f : d.x), 1f / (Math.Abs(d.y) < 1e-20f ? 1e-20f : d.y), 1f / (Math.Abs(d.z) < 1e-20f ? 1e-20f : d.z));

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            n = (m + d * t).normalized;
            return true;
        }

        /// <summary>First entry of a ray (from outside, unit d) into the capsule ab of radius r.</summary>
        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 n)
        {
            t = float.PositiveInfinity; n = Vector3.zero;
            bool hit = false;
            Vector3 ab = b - a;
            float l2 = ab.sqrMagnitude;
            if (l2 > 1e-12f)
            {
                float len = (float)Math.Sqrt(l2);
                Vector3 u = ab / len, m = o - a;
                float md = Vector3.Dot(m, u), dd = Vector3.Dot(d, u);
                Vector3 mp = m - u * md, dp = d - u * dd;
                float qa = dp.sqrMagnitude, qb = Vector3.Dot(mp, dp), qc = mp.sqrMagnitude - r * r;
                if (qa > 1e-12f)
                {
                    float disc = qb * qb - qa * qc;
                    if (disc >= 0f)
                    {
                        float tc = (-qb - (float)Math.Sqrt(disc)) / qa, along = md + tc * dd;
                        if (tc >= 0f && along >= 0f && along <= len) { t = tc; n = (mp + dp * tc).normalized; hit = true; }
                    }
                }
            }
            if (RaySphere(o, d, a, r, out float ts, out Vector3 ns) && ts < t) { t = ts; n = ns; hit = true; }
            if (l2 > 1e-12f && RaySphere(o, d, b, r, out ts, out ns) && ts < t) { t = ts; n = ns; hit = true; }
            return hit;
        }

        /// <summary>
        /// A sphere of radius r (0 for a ray) swept from o along unit d up to maxT against the solid.
        /// Returns Hit with distance t and the surface normal n, Inside when it starts overlapping, or Miss.
        /// </summary>
        internal static int Cast(in ColliderShape s, Vector3 o, Vector3 d, float r, float maxT, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.zero;
            if (!s.isBox)
            {
                float rr = s.r + r;
                Vector3 q = ClosestOnSegment(s.p0, s.p1, o);
                if ((o - q).sqrMagnitude < rr * rr - 1e-9f) return Inside;
                return RayCapsule(o, d, s.p0, s.p1, rr, out t, out n) && t <= maxT ? Hit : Miss;
            }

            Vector3 lo = s.ToLocal(o), ld = s.DirToLocal(d), h = s.h;
            if (r <= 0f)
            {
                if (Math.Abs(lo.x) < h.x && Math.Abs(lo.y) < h.y && Math.Abs(lo.z) < h.z) return Inside;
                if (!Slabs(lo, ld, h, out float te, out float tx, out int ax) || ax < 0 || te < 0f || te > maxT) return Miss;
                t = te;
                Vector3 ln = Vector3.zero;
                ln[ax] = ld[ax] > 0f ? -1f : 1f;
                n = s.DirToWorld(ln);
                return Hit;
            }

            // Against the box grown by r with rounded edges and corners.
            if (SqrOut(lo, h) < r * r - 1e-9f) return Inside;
            var grown = h + new Vector3(r, r, r);
            if (!Slabs(lo, ld, grown, out float ge, out float gx, out int gax) || gx < 0f || ge > maxT) return Miss;
            if (ge >= 0f && gax >= 0)
            {
                Vector3 p = lo + ld * ge;
                bool face = true;
                for (int i = 0; i < 3; i++)
                    if (i != gax && Math.Abs(p[i]) > h[i] + 1e-6f) face = false;
                if (face)
                {
                    t = ge;
                    Vector3 ln = Vector3.zero;
                    ln[gax] = ld[gax] > 0f ? -1f : 1f;
                    n = s.DirToWorld(ln);
                    return Hit;
                }
            }
            // Near an edge or corner: the rounded box is three face slabs and twelve edge capsules.
            float best = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                Vector3 hi = h;
                hi[i] += r;
                if (Slabs(lo, ld, hi, out float te, out _, out _) && te >= 0f && te < best) best = te;
            }
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3, k = (i + 2) % 3;
                for (int e = 0; e < 4; e++)
                {
                    Vector3 a = Vector3.zero;
                    a[j] = (e & 1) == 0 ? -h[j] : h[j];
                    a[k] = (e & 2) == 0 ? -h[k] : h[k];
                    Vector3 b = a;
                    a[i] = -h[i];
                    b[i] = h[i];
                    if (RayCapsule(lo, ld, a, b, r, out float te, out _) && te < best) best = te;
                }
            }
            if (best > maxT) return Miss;
            t = best;
            Vector3 centre = lo + ld * t, off = centre - Clamp(centre, h);
            n = s.DirToWorld(off.sqrMagnitude > 1e-12f ? off.normalized : -ld);
            return Hit;
        }
    }
}
