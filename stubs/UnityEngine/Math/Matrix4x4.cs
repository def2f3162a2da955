// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    // Fields are named mRowCol and declared column by column, as in Unity.
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public static Matrix4x4 zero { get { return new Matrix4x4(); } }

        public static Matrix4x4 identity
        {
            get
            {
                var m = new Matrix4x4();
                m.m00 = 1f; m.m11 = 1f; m.m22 = 1f; m.m33 = 1f;
                return m;
            }
        }

        public float this[int row, int column]
        {
            get
            {
                if ((uint)row > 3u || (uint)column > 3u) throw new IndexOutOfRangeException("Invalid matrix index!");
                switch (row + column * 4)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; default: return m33;
                }
            }
            set
            {
                if ((uint)row > 3u || (uint)column > 3u) throw new IndexOutOfRangeException("Invalid matrix index!");
                switch (row + column * 4)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; default: m33 = value; break;
                }
            }
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r;
            r.m00 = a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20 + a.m03 * b.m30;
            r.m01 = a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21 + a.m03 * b.m31;
            r.m02 = a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22 + a.m03 * b.m32;
            r.m03 = a.m00 * b.m03 + a.m01 * b.m13 + a.m02 * b.m23 + a.m03 * b.m33;
            r.m10 = a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20 + a.m13 * b.m30;
            r.m11 = a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21 + a.m13 * b.m31;
            r.m12 = a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22 + a.m13 * b.m32;
            r.m13 = a.m10 * b.m03 + a.m11 * b.m13 + a.m12 * b.m23 + a.m13 * b.m33;
            r.m20 = a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20 + a.m23 * b.m30;
            r.m21 = a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21 + a.m23 * b.m31;
            r.m22 = a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22 + a.m23 * b.m32;
            r.m23 = a.m20 * b.m03 + a.m21 * b.m13 + a.m22 * b.m23 + a.m23 * b.m33;
            r.m30 = a.m30 * b.m00 + a.m31 * b.m10 + a.m32 * b.m20 + a.m33 * b.m30;
            r.m31 = a.m30 * b.m01 + a.m31 * b.m11 + a.m32 * b.m21 + a.m33 * b.m31;
            r.m32 = a.m30 * b.m02 + a.m31 * b.m12 + a.m32 * b.m22 + a.m33 * b.m32;
            r.m33 = a.m30 * b.m03 + a.m31 * b.m13 + a.m32 * b.m23 + a.m33 * b.m33;
            return r;
        }

        public static Vector4 operator *(Matrix4x4 m, Vector4 v)
        {
            return new Vector4(
                m.m00 * v.x + m.m01 * v.y + m.m02 * v.z + m.m03 * v.w,
                m.m10 * v.x + m.m11 * v.y + m.m12 * v.z + m.m13 * v.w,
                m.m20 * v.x + m.m21 * v.y + m.m22 * v.z + m.m23 * v.w,
                m.m30 * v.x + m.m31 * v.y + m.m32 * v.z + m.m33 * v.w);
        }

        // Affine transform (ignores the bottom row).
        public Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        public static Matrix4x4 Translate(Vector3 v)
        {
            Matrix4x4 m = identity;
            m.m03 = v.x; m.m13 = v.y; m.m23 = v.z;
            return m;
        }

        public static Matrix4x4 Scale(Vector3 v)
        {
            var m = new Matrix4x4();
            m.m00 = v.x; m.m11 = v.y; m.m22 = v.z; m.m33 = 1f;
            return m;
        }

        public static Matrix4x4 Rotate(Quaternion q) { return TRS(Vector3.zero, q, Vector3.one); }

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            float x2 = q.x + q.x, y2 = q.y + q.y, z2 = q.z + q.z;
            float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2;
            float xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
            float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
            Matrix4x4 m;
            m.m00 = (1f - (yy + zz)) * s.x; m.m01 = (xy - wz) * s.y; m.m02 = (xz + wy) * s.z; m.m03 = pos.x;
            m.m10 = (xy + wz) * s.x; m.m11 = (1f - (xx + zz)) * s.y; m.m12 = (yz - wx) * s.z; m.m13 = pos.y;
            m.m20 = (xz - wy) * s.x; m.m21 = (yz + wx) * s.y; m.m22 = (1f - (xx + yy)) * s.z; m.m23 = pos.z;
            m.m30 = 0f; m.m31 = 0f; m.m32 = 0f; m.m33 = 1f;
            return m;
        }

        // General inverse via 2x2 sub-determinants; a singular matrix gives Matrix4x4.zero.
        public Matrix4x4 inverse
        {
            get
            {
                double s0 = (double)m00 * m11 - (double)m10 * m01;
                double s1 = (double)m00 * m12 - (double)m10 * m02;
                double s2 = (double)m00 * m13 - (double)m10 * m03;
                double s3 = (double)m01 * m12 - (double)m11 * m02;
                double s4 = (double)m01 * m13 - (double)m11 * m03;
                double s5 = (double)m02 * m13 - (double)m12 * m03;
                double c5 = (double)m22 * m33 - (double)m32 * m23;
                double c4 = (double)m21 * m33 - (double)m31 * m23;
                double c3 = (double)m21 * m32 - (double)m31 * m22;
                double c2 = (double)m20 * m33 - (double)m30 * m23;
                double c1 = (double)m20 * m32 - (double)m30 * m22;
                double c0 = (double)m20 * m31 - (double)m30 * m21;
                double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
                if (det == 0.0) return zero;
                double k = 1.0 / det;
                Matrix4x4 r;
                r.m00 = (float)((m11 * c5 - m12 * c4 + m13 * c3) * k);
                r.m01 = (float)((-m01 * c5 + m02 * c4 - m03 * c3) * k);
                r.m02 = (float)((m31 * s5 - m32 * s4 + m33 * s3) * k);
                r.m03 = (float)((-m21 * s5 + m22 * s4 - m23 * s3) * k);
                r.m10 = (float)((-m10 * c5 + m12 * c2 - m13 * c1) * k);
                r.m11 = (float)((m00 * c5 - m02 * c2 + m03 * c1) * k);
                r.m12 = (float)((-m30 * s5 + m32 * s2 - m33 * s1) * k);
                r.m13 = (float)((m20 * s5 - m22 * s2 + m23 * s1) * k);
                r.m20 = (float)((m10 * c4 - m11 * c2 + m13 * c0) * k);
                r.m21 = (float)((-m00 * c4 + m01 * c2 - m03 * c0) * k);
                r.m22 = (float)((m30 * s4 - m31 * s2 + m33 * s0) * k);
                r.m23 = (float)((-m20 * s4 + m21 * s2 - m23 * s0) * k);
                r.m30 = (float)((-m10 * c3 + m11 * c1 - m12 * c0) * k);
                r.m31 = (float)((m00 * c3 - m01 * c1 + m02 * c0) * k);
                r.m32 = (float)((-m30 * s3 + m31 * s1 - m32 * s0) * k);
                r.m33 = (float)((m20 * s3 - m21 * s1 + m22 * s0) * k);
                return r;
            }
        }
    }
}
