/*
 * Drives a point light whose strength follows fire level: Awake creates an overhead light and,
 * when a child camera exists, a second light under that camera for first-person arms, each limited
 * to its own rendering layer. Each frame, Update takes heat from the effect's override when it is
 * zero or more, otherwise from fuel, otherwise full, and sets intensity and range from the square
 * root of heat, a Perlin-noise flicker and a decaying flare that Flare raises from outside.
 * Offsets, shadow settings and arms range are read only in Awake, so changing them later leaves
 * the created lights as they were.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Lanlerix.Combat;

namespace Lanlerix.Vfx
{
    /// <summary>
    /// Живой источник света на профиле Ждана. Частицы огня его не дают.
    /// Яркость и радиус растут с топливом.
    /// </summary>
    public class ZhdanFireLight : MonoBehaviour
    {
        /// <summary>
        /// Read every frame, so color changes apply at once.
        /// </summary>
        public Color color = new Color(1f, 0.74f, 0.5f);

        [Tooltip("Где свет относительно Ждана, м: над головой и чуть впереди, чтобы тело не заслоняло")]
        public Vector3 offset = new Vector3(0f, 2.3f, 0.35f);

        [Header("Сила по топливу (мало → много)")]
        [Tooltip("Свет в URP гаснет как 1/d², поэтому сила большая: на 5 м остаётся ~1")]
        public float minIntensity = 10f;
        public float maxIntensity = 26f;
        public float minRange = 9f;
        public float maxRange = 20f;

        [Header("Дрожание и вспышки")]
        [Range(0f, 0.6f)] public float flicker = 0.22f;
        [Tooltip("Добавка яркости на вспышке. Больше 15 — руки от первого лица пересвечены добела")]
        public float flareIntensity = 14f;
        public float flareRange = 9f;
        [Tooltip("Как быстро гаснет вспышка, 1/с")]
        public float flareDecay = 3.5f;

        [Header("Тени")]
        public bool shadows = true;
        [Tooltip("Ближе этого тень не отбрасывается: тело и руки самого Ждана не загораживают свет, м")]
        public float shadowNearPlane = 0.8f;

        [Header("Свет на руки от первого лица")]
        [Tooltip("Руки на своём слое рендера: свет над головой их не трогает, их светит этот, у камеры")]
        public Vector3 armsLightOffset = new Vector3(0f, 1.6f, -0.2f);
        public float armsIntensity = 9f;
        public float armsFlare = 2f;
        public float armsRange = 5f;

        public ZhdanFuel fuel;
        public ZhdanFireVfx fx;

        /// <summary>
        /// Stays null when no child camera is found; Update checks for that.
        /// </summary>
        Light lamp;
        Light armsLamp;
        /// <summary>
        /// Flare level from 0 to 2, raised by Flare and lowered each frame in Update.
        /// </summary>
        float flare;
        /// <summary>
        /// Random offset into the noise so separate instances do not flicker in step.
        /// </summary>
        float seed;

        public Light Lamp => lamp;

        void Awake()
        {
            // When fuel or fx stays null, Update falls back to the next heat source and finally to
            // full heat.
            if (fuel == null) fuel = GetComponentInParent<ZhdanFuel>();
            if (fx == null) fx = GetComponentInParent<ZhdanFireVfx>();
            seed = Random.value * 100f;

            var go = new GameObject("FireLight");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = offset;
            lamp = go.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = color;
            lamp.renderMode = LightRenderMode.ForcePixel;
            lamp.shadows = shadows ? LightShadows.Soft : LightShadows.None;
            lamp.shadowStrength = 0.9f;
            // Ближняя плоскость: тело самого Ждана не отбрасывает тень от света над головой.
            lamp.shadowNearPlane = shadowNearPlane;
            lamp.shadowResolution = UnityEngine.Rendering.LightShadowResolution.Low;
            // Starts at full values; Update then eases intensity toward its target.
            lamp.range = maxRange;
            lamp.intensity = maxIntensity;
            // Свет над головой — на первом слое рендера. Руки на своём слое,
            // их светит второй, отдельный источник под камерой.
            SetLayers(lamp, 1u);

            var cam = GetComponentInChildren<Camera>();
            if (cam != null)
            {
                var ag = new GameObject("ArmsFireLight");
                ag.transform.SetParent(cam.transform, false);
                ag.transform.localPosition = armsLightOffset;
                armsLamp = ag.AddComponent<Light>();
                armsLamp.type = LightType.Point;
                armsLamp.renderMode = LightRenderMode.ForcePixel;
                armsLamp.shadows = LightShadows.None;
                armsLamp.range = armsRange;
                SetLayers(armsLamp, 2u);
            }
        }

        /// <summary>
        /// Sets the mask both on the built-in Light and on URP's additional light data, which URP
        /// uses for rendering layers.
        /// </summary>
        static void SetLayers(Light l, uint mask)
        {
            l.renderingLayerMask = (int)mask;
            var d = l.GetUniversalAdditionalLightData();
            if (d != null) d.renderingLayers = (RenderingLayerMask)mask;
        }

        /// <summary>Добавка яркости после резкого кадра. Спадает сама.</summary>
        public void Flare(float k)
        {
            // Keeps the larger of the current and new flare, capped at 2; Flare(5) adds at most 2
            // × 14 = 28 intensity at default settings.
            flare = Mathf.Max(flare, Mathf.Clamp(k, 0f, 2f));
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // Falls by flareDecay per second: a flare of 2 at 3.5 per second is gone in about 0.57
            // s.
            flare = Mathf.MoveTowards(flare, 0f, dt * flareDecay);

            float heat = fx != null && fx.heatOverride >= 0f ? fx.heatOverride
                       : fuel != null ? fuel.Fuel01 : 1f;
            bool lit = heat > 0.001f;

            float t = Time.time + seed;
            // Two noise octaves weighted 0.6 and 0.4 give n in 0..1; shimmer then spans 1 ±
            // flicker, so 0.78 to 1.22 at flicker 0.22.
            float n = Mathf.PerlinNoise(t * 7f, 0.3f) * 0.6f + Mathf.PerlinNoise(t * 19f, 4.1f) * 0.4f;
            float shimmer = 1f + flicker * (n - 0.5f) * 2f;

            // Квадратный корень: на полпути от полного топлива уже заметно светло.
            float k = Mathf.Sqrt(heat);
            float baseI = lit ? Mathf.Lerp(minIntensity, maxIntensity, k) * shimmer + flare * flareIntensity : 0f;
            // Rises fast at 40 per second but fades at only 3 per second once heat is gone, about
            // 8.7 s down from 26. At heat 0.25, k is 0.5 and the base target is 18 at default
            // settings.
            lamp.intensity = Mathf.MoveTowards(lamp.intensity, baseI, dt * (lit ? 40f : 3f));
            // Range is not gated by lit; shimmer moves it only by ±5%, and at k 0.5 it is about
            // 14.5 m.
            lamp.range = Mathf.Lerp(minRange, maxRange, k) * (0.95f + 0.05f * shimmer) + flare * flareRange;
            lamp.color = color;
            // Turned off once it has faded to near zero.
            lamp.enabled = lamp.intensity > 0.01f;

            if (armsLamp != null)
            {
                armsLamp.color = color;
                // The arms light follows its target at once without easing and scales from 60% to
                // 100% of armsIntensity with k.
                armsLamp.intensity = lit ? armsIntensity * Mathf.Lerp(0.6f, 1f, k) * shimmer + flare * armsFlare : 0f;
                armsLamp.enabled = armsLamp.intensity > 0.01f;
            }
        }
    }
}
