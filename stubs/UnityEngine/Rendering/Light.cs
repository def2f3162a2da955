// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }
}

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }

    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    /// <summary>Keeps its settings; lights nothing. Defaults are those of a newly added Unity light.</summary>
    public sealed class Light : Behaviour
    {
        LightType lightType = LightType.Point;
        Color lightColor = Color.white;
        float lightIntensity = 1f;
        float lightRange = 10f;
        LightRenderMode mode = LightRenderMode.Auto;
        LightShadows shadowType = LightShadows.None;
        float strength = 1f;
        float nearPlane = 0.2f;
        LightShadowResolution resolution = LightShadowResolution.FromQualitySettings;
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
        RenderingLayerMask layers = (RenderingLayerMask)1u;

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
