// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public struct Quaternion
    {
        /// <summary>
        /// Unity's Quaternion exposes x, y, z and w as public fields. In this stub they are
        /// internal, so game code cannot read or set the components directly.
        /// </summary>
        internal float x;
        internal float y;
        internal float z;
        internal float w;

        /// <summary>
        /// Unity's four-float constructor is public, but this one is internal.
        /// </summary>
        internal Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        // Rotates the point: v + w*t + q.xyz x t, where t = 2 * (q.xyz x v).
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            float tx = 2f * (q.y * v.z - q.z * v.y);
            float ty = 2f * (q.z * v.x - q.x * v.z);
            float tz = 2f * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        static float Dot(Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

        /// <summary>
        /// Unity's Quaternion.Inverse is public, but here it is internal.
        /// </summary>
        internal static Quaternion Inverse(Quaternion q)
        {
            float n = Dot(q, q);
            if (n == 0f) return identity;
            float inv = 1f / n;
            return new Quaternion(-q.x * inv, -q.y * inv, -q.z * inv, q.w * inv);
        }

        /// <summary>
        /// Unity exposes normalized publicly, but here it is private and can be used only inside
        /// the struct.
        /// </summary>
        Quaternion normalized
        {
            get
            {
                float mag = (float)Math.Sqrt(Dot(this, this));
                if (mag == 0f) return identity;
                return new Quaternion(x / mag, y / mag, z / mag, w / mag);
            }
        }

        // Degrees; applied Z first, then X, then Y (q = qy * qx * qz).
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * (Math.PI / 360.0), hy = y * (Math.PI / 360.0), hz = z * (Math.PI / 360.0);
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }

        public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

        // Each angle in [0, 360).
        internal Vector3 eulerAngles
        {
            // Unity's eulerAngles is public and has a setter, but here it is internal and
            // read-only.
            get
            {
                double qx = x, qy = y, qz = z, qw = w;
                double n = qx * qx + qy * qy + qz * qz + qw * qw;
                double s = n > 0.0 ? 2.0 / n : 0.0;
                // Rotation matrix entries needed for R = Ry * Rx * Rz.
                double m02 = s * (qx * qz + qw * qy);
                double m22 = 1.0 - s * (qx * qx + qy * qy);
                double m10 = s * (qx * qy + qw * qz);
                double m11 = 1.0 - s * (qx * qx + qz * qz);
                double m12 = s * (qy * qz - qw * qx);
                double cosX = Math.Sqrt(m10 * m10 + m11 * m11);
                double ax = Math.Atan2(-m12, cosX), ay, az;
                if (cosX > 1e-6)
                {
                    ay = Math.Atan2(m02, m22);
                    az = Math.Atan2(m10, m11);
                }
                else
                {
                    // Gimbal lock (x = +-90): put all of the remaining yaw into y, z = 0.
                    double m00 = 1.0 - s * (qy * qy + qz * qz);
                    double m01 = s * (qx * qy - qw * qz);
                    ay = m12 < 0.0 ? Math.Atan2(m01, m00) : Math.Atan2(-m01, m00);
                    az = 0.0;
                }
                const double r2d = 180.0 / Math.PI;
                return new Vector3(WrapDegrees(ax * r2d), WrapDegrees(ay * r2d), WrapDegrees(az * r2d));
            }
        }

        static float WrapDegrees(double a)
        {
            a %= 360.0;
            if (a < 0.0) a += 360.0;
            float f = (float)a;
            return f >= 360f || f == 0f ? 0f : f; // also turns -0 into 0
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float mag = axis.magnitude;
            if (mag < 1e-6f) return identity;
            double half = angle * (Math.PI / 360.0);
            float s = (float)Math.Sin(half) / mag;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
        }

        // Zero forward gives identity. If forward is vertical, the shortest arc from +Z is used.
        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            if (f.sqrMagnitude == 0f) return identity;
            Vector3 r = Vector3.Cross(Vector3.up, f);
            float rMag = r.magnitude;
            if (rMag < 1e-6f) return FromToRotation(Vector3.forward, f);
            r /= rMag;
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        // Quaternion from an orthonormal basis (columns of the rotation matrix).
        static Quaternion FromBasis(Vector3 r, Vector3 u, Vector3 f)
        {
            float m00 = r.x, m01 = u.x, m02 = f.x;
            float m10 = r.y, m11 = u.y, m12 = f.y;
            float m20 = r.z, m21 = u.z, m22 = f.z;
            float trace = m00 + m11 + m22;
            Quaternion q;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return q.normalized;
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 a = fromDirection.normalized, b = toDirection.normalized;
            if (a.sqrMagnitude == 0f || b.sqrMagnitude == 0f) return identity;
            float d = Vector3.Dot(a, b);
            if (d >= 1f - 1e-6f) return identity;
            if (d <= -1f + 1e-6f)
            {
                // Opposite directions: 180 degrees about any axis perpendicular to 'from'.
                Vector3 axis = Vector3.Cross(a, Vector3.right);
                if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(a, Vector3.up);
                axis.Normalize();
                return new Quaternion(axis.x, axis.y, axis.z, 0f);
            }
            Vector3 c = Vector3.Cross(a, b);
            return new Quaternion(c.x, c.y, c.z, 1f + d).normalized;
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) { return SlerpUnclamped(a, b, Mathf.Clamp01(t)); }

        static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float cos = Dot(a, b);
            if (cos < 0f) { cos = -cos; b = new Quaternion(-b.x, -b.y, -b.z, -b.w); }
            float wa, wb;
            if (cos > 0.9995f)
            {
                wa = 1f - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(cos), sin = Math.Sin(theta);
                wa = (float)(Math.Sin((1.0 - t) * theta) / sin);
                wb = (float)(Math.Sin(t * theta) / sin);
            }
            return new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb).normalized;
        }

        // Steps from 'from' toward 'to' by at most maxDegreesDelta without overshooting;
        // a negative step moves away, up to the opposite rotation.
        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0f) return to;
            float remaining = Mathf.Clamp(angle - maxDegreesDelta, 0f, 180f);
            return SlerpUnclamped(from, to, (angle - remaining) / angle);
        }

        // Angle in degrees of the rotation that takes a to b: from the relative rotation conj(a) * b.
        public static float Angle(Quaternion a, Quaternion b)
        {
            // Unity's Quaternion.Angle returns exactly 0 when the absolute dot product of a and b
            // is within 1e-6 of 1. This version has no such snap, so nearly equal rotations give a
            // small nonzero angle, and RotateTowards returns to early only when the computed angle
            // is exactly 0.
            Quaternion r = new Quaternion(-a.x, -a.y, -a.z, a.w) * b;
            double sin = Math.Sqrt((double)r.x * r.x + (double)r.y * r.y + (double)r.z * r.z);
            return (float)(2.0 * Math.Atan2(sin, Math.Abs(r.w)) * (180.0 / Math.PI));
        }
    }
}
