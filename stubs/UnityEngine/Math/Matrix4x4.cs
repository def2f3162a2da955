// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
namespace UnityEngine
{
    // Entries mRC: row R, column C.
    public struct Matrix4x4
    {
        float m00, m10, m20, m30;
        float m01, m11, m21, m31;
        float m02, m12, m22, m32;
        float m03, m13, m23, m33;

        internal static Matrix4x4 identity
        {
            get
            {
                var m = new Matrix4x4();
                m.m00 = 1f; m.m11 = 1f; m.m22 = 1f; m.m33 = 1f;
                return m;
            }
        }

        // The product a·b: applied to a point, b acts first.
        internal static Matrix4x4 Multiply(Matrix4x4 a, Matrix4x4 b)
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

        // Affine transform (ignores the bottom row).
        internal Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(
                m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13,
                m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }

        // Translation * Rotation * Scale.
        internal static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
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

        // General inverse via 2x2 sub-determinants; a singular matrix gives all zeros.
        internal Matrix4x4 inverse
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
                if (det == 0.0) return new Matrix4x4();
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
