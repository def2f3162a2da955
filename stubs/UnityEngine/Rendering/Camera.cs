// Stand-in for Unity's engine API (headless, for building and running the game without Unity).

namespace UnityEngine
{
    /// <summary>Renders nothing; knows its projection so world points map to screen pixels.</summary>
    public sealed class Camera : Behaviour
    {
        const float FieldOfView = 60f;   // vertical, in degrees

        /// <summary>The first camera created that is active and enabled and tagged "MainCamera"; else null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>())
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public Color backgroundColor { get; set; } = Color.black;

        /// <summary>
        /// Perspective projection over the whole screen: x from the left and y from the bottom in
        /// pixels, z the distance along the camera's forward (negative behind it).
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float tanHalf = Mathf.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            float ndcX = local.x / (local.z * tanHalf * aspect);
            float ndcY = local.y / (local.z * tanHalf);
            return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class RenderSettings
    {
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;

        /// <summary>Back to the defaults: each scene brings its own settings.</summary>
        internal static void Reset()
        {
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogStartDistance = 0f;
            fogEndDistance = 300f;
        }
    }

    /// <summary>Editor drawing; does nothing here.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
