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
        LightType lightType = LightType.Point;
        Color lightColor = Color.white;
        float lightIntensity = 1f;
        float lightRange = 10f;
        LightRenderMode mode;
        LightShadows shadowType = LightShadows.None;
        float strength = 1f;
        float nearPlane = 0.2f;
        LightShadowResolution resolution;
        int layers = 1;

        public LightType type { get => lightType; set => lightType = value; }
        public Color color { get => lightColor; set => lightColor = value; }
        public float intensity { get => lightIntensity; set => lightIntensity = value; }
        public float range { get => lightRange; set => lightRange = value; }
        public LightRenderMode renderMode { get => mode; set => mode = value; }
        public LightShadows shadows { get => shadowType; set => shadowType = value; }
        public float shadowStrength { get => strength; set => strength = value; }
        public float shadowNearPlane { get => nearPlane; set => nearPlane = value; }
        public LightShadowResolution shadowResolution { get => resolution; set => resolution = value; }
        public int renderingLayerMask { get => layers; set => layers = value; }
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>URP's extra light settings, kept beside the Light.</summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Light))]
    public sealed class UniversalAdditionalLightData : Component
    {
        RenderingLayerMask layers;

        public RenderingLayerMask renderingLayers { get => layers; set => layers = value; }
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
