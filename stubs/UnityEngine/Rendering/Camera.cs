// Stand-in for Unity's engine API (headless, for building and running the game without Unity).

namespace UnityEngine
{
    /// <summary>Renders nothing; knows its projection so world points map to screen pixels.</summary>
    public sealed class Camera : Behaviour
    {
        Color background = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        float fov = 60f;
        float near = 0.3f;
        float far = 1000f;

        /// <summary>The first camera created that is active and enabled and tagged "MainCamera"; else null.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>())
                    if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public Color backgroundColor { get => background; set => background = value; }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get => fov; set => fov = value; }

        public float nearClipPlane { get => near; set => near = value; }
        public float farClipPlane { get => far; set => far = value; }

        /// <summary>
        /// Perspective projection over the whole screen: x from the left and y from the bottom in
        /// pixels, z the distance along the camera's forward (negative behind it).
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var t = transform;
            var local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float tanHalf = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            float ndcX = local.x / (local.z * tanHalf * aspect);
            float ndcY = local.y / (local.z * tanHalf);
            return new Vector3((ndcX + 1f) * 0.5f * Screen.width, (ndcY + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;

        /// <summary>Back to Unity's defaults (Unity loads these with each scene).</summary>
        internal static void Reset()
        {
            fog = false;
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
