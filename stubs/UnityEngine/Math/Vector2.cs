// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }
        public static Vector2 one { get { return new Vector2(1f, 1f); } }
        public static Vector2 up { get { return new Vector2(0f, 1f); } }

        public float sqrMagnitude { get { return x * x + y * y; } }
        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

        // Near-zero vectors have no direction and give zero.
        public Vector2 normalized
        {
            get
            {
                float mag = magnitude;
                return mag > 1e-6f ? new Vector2(x / mag, y / mag) : zero;
            }
        }

        public static Vector2 ClampMagnitude(Vector2 vector, float maxLength)
        {
            float mag = vector.magnitude;
            // Unity compares squared lengths, so a negative maxLength leaves vector unchanged
            // there. Here it scales vector by a negative factor.
            return mag > maxLength ? vector * (maxLength / mag) : vector;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
    }
}
