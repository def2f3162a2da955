// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum LightShadowResolution { Low }
}

namespace UnityEngine
{
    public enum LightType { Directional, Point }

    public enum LightRenderMode { ForcePixel }

    public enum LightShadows { None, Soft }

    /// <summary>Keeps its settings; lights nothing.</summary>
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public LightRenderMode renderMode { get; set; }
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowNearPlane { get; set; } = 0.2f;
        public LightShadowResolution shadowResolution { get; set; }
        public int renderingLayerMask { get; set; } = 1;
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>URP's extra light settings, kept beside the Light.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Light))]
    public sealed class UniversalAdditionalLightData : Component
    {
        public RenderingLayerMask renderingLayers { get; set; }
    }

    public static class LightExtensions
    {
        /// <summary>The light's UniversalAdditionalLightData, added on first call.</summary>
        public static UniversalAdditionalLightData GetUniversalAdditionalLightData(this Light light)
        {
            var data = light.GetComponent<UniversalAdditionalLightData>();
            return data != null ? data : light.gameObject.AddComponent<UniversalAdditionalLightData>();
        }
    }
}
