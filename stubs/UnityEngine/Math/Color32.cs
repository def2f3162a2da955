// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public struct Color32
    {
        /// <summary>
        /// Fields are internal in this stub, while Unity's Color32 makes them public.
        /// </summary>
        internal byte r;
        internal byte g;
        internal byte b;
        internal byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        static byte ToByte(float f) { return (byte)Math.Round(Mathf.Clamp01(f) * 255f); }
    }
}
