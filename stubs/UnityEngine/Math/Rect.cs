// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }

        /// <summary>
        /// In Unity, x, y, width and height all have public setters. Here only x and y can be set,
        /// and only from inside the struct.
        /// </summary>
        public float x { get; private set; }
        public float y { get; private set; }
        public float width { get; }
        public float height { get; }

        internal Vector2 position
        {
            get { return new Vector2(x, y); }
            set { x = value.x; y = value.y; }
        }

        public Vector2 center { get { return new Vector2(x + width / 2f, y + height / 2f); } }

        internal float xMin { get { return x; } }
        internal float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }

        // Min edges inclusive, max edges exclusive.
        public bool Contains(Vector2 point)
        {
            return point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;
        }

        public static bool operator ==(Rect a, Rect b) { return a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }

        public override bool Equals(object other) { return other is Rect r && this == r; }
        public override int GetHashCode() { return HashCode.Combine(x, y, width, height); }
    }
}
