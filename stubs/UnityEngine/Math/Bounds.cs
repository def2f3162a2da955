// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
namespace UnityEngine
{
    // Axis-aligned box stored as center + extents (half the size).
    public struct Bounds
    {
        internal Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            extents = size * 0.5f;
        }

        public Vector3 center { get; }
        internal Vector3 extents { get; }

        // The point itself when inside, otherwise the nearest point on the box.
        public Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = center - extents, hi = center + extents;
            return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), Mathf.Clamp(point.z, lo.z, hi.z));
        }
    }
}
