// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Modules are handles: structs that read and write their system's settings. A module made
    /// with `new` belongs to no system: it reads the defaults and its writes go nowhere.
    /// Settings live in [Serializable] classes so Instantiate copies them.
    /// </summary>
    public sealed partial class ParticleSystem
    {
        MainData mainData = new MainData();
        EmissionData emissionData = new EmissionData();
        ShapeData shapeData = new ShapeData();
        ColorOverLifetimeData colorData = new ColorOverLifetimeData();
        SizeOverLifetimeData sizeData = new SizeOverLifetimeData();
        TextureSheetAnimationData sheetData = new TextureSheetAnimationData();
        RotationOverLifetimeData rotationData = new RotationOverLifetimeData();
        LimitVelocityOverLifetimeData limitData = new LimitVelocityOverLifetimeData();
        VelocityOverLifetimeData velocityData = new VelocityOverLifetimeData();
        NoiseData noiseData = new NoiseData();

        public MainModule main => new MainModule(mainData);
        public EmissionModule emission => new EmissionModule(emissionData);
        public ShapeModule shape => new ShapeModule(shapeData);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(colorData);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(sizeData);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(sheetData);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(rotationData);
        public LimitVelocityOverLifetimeModule limitVelocityOverLifetime => new LimitVelocityOverLifetimeModule(limitData);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(velocityData);
        public NoiseModule noise => new NoiseModule(noiseData);

        // ------------------------------------------------------------ values

        /// <summary>A constant, a random value between two constants, or a multiplied curve.</summary>
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode curveMode;
            float min, max, multiplier;
            AnimationCurve curveRef;

            public MinMaxCurve(float constant)
            {
                curveMode = ParticleSystemCurveMode.Constant;
                min = 0f; max = constant; multiplier = 1f; curveRef = null;
            }

            public MinMaxCurve(float min, float max)
            {
                curveMode = ParticleSystemCurveMode.TwoConstants;
                this.min = min; this.max = max; multiplier = 1f; curveRef = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                curveMode = ParticleSystemCurveMode.Curve;
                min = max = 0f; this.multiplier = multiplier; curveRef = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            /// <summary>The constant (the upper one of two).</summary>
            public float constant => max;

            /// <summary>time (0..1 over a lifetime) picks the curve point; lerpFactor picks between the two constants.</summary>
            public float Evaluate(float time, float lerpFactor) => curveMode switch
            {
                ParticleSystemCurveMode.Constant => max,
                ParticleSystemCurveMode.TwoConstants => Mathf.Lerp(min, max, lerpFactor),
                _ => curveRef == null ? 0f : multiplier * curveRef.Evaluate(time),
            };

            /// <summary>The largest value it can give.</summary>
            internal float Max
            {
                get
                {
                    if (curveMode == ParticleSystemCurveMode.Constant) return max;
                    if (curveMode == ParticleSystemCurveMode.TwoConstants) return Math.Max(min, max);
                    float top = 0f;
                    if (curveRef != null) foreach (var k in curveRef.keys) top = Math.Max(top, multiplier * k.value);
                    return top;
                }
            }
        }

        /// <summary>A colour, a random colour between two, or a gradient; not kept, as nothing here reads it.</summary>
        public struct MinMaxGradient
        {
            /// <summary>
            /// Both constructors and both conversions below drop their argument in this stub, so
            /// every MinMaxGradient holds nothing and reading startColor or color back gives no
            /// colour; Unity's MinMaxGradient keeps the colours or gradient it is given.
            /// </summary>
            public MinMaxGradient(Color min, Color max) { }
            public MinMaxGradient(Gradient gradient) { }

            public static implicit operator MinMaxGradient(Color color) => default;
            public static implicit operator MinMaxGradient(Gradient gradient) => default;
        }

        /// <summary>Not kept: bursts are not simulated.</summary>
        public struct Burst
        {
            /// <summary>
            /// The time and count are ignored here, unlike Unity's Burst, which keeps them for the
            /// emission module to fire.
            /// </summary>
            public Burst(float time, short count) { }
        }

        /// <summary>Per-particle overrides for Emit (kept by the caller only; nothing is simulated).</summary>
        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public float rotation { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }

            /// <summary>Back to the system's own start colour.</summary>
            public void ResetStartColor() => startColor = default;
        }

        // ------------------------------------------------------------ settings and their defaults

        [Serializable]
        internal sealed class MainData
        {
            public float duration = 5f;
            public bool loop = true, playOnAwake = true, startRotation3D, useUnscaledTime;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, gravityModifier = 0f;
            public MinMaxCurve startRotationX = 0f, startRotationY = 0f, startRotationZ = 0f;
            public MinMaxGradient startColor;
            public ParticleSystemSimulationSpace simulationSpace;
            public Transform customSimulationSpace;
            public ParticleSystemScalingMode scalingMode;
            public ParticleSystemStopAction stopAction;
        }

        [Serializable]
        internal sealed class EmissionData
        {
            public MinMaxCurve rateOverTime = 10f;
        }

        [Serializable]
        internal sealed class ShapeData
        {
            public bool enabled = true;
            public ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
            public float radius = 1f, arc = 360f, angle = 25f;
            public Vector3 scale = Vector3.one;
        }

        [Serializable]
        internal sealed class ColorOverLifetimeData
        {
            public bool enabled;
            public MinMaxGradient color;
        }

        [Serializable]
        internal sealed class SizeOverLifetimeData
        {
            public bool enabled;
            public MinMaxCurve size = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        }

        [Serializable]
        internal sealed class TextureSheetAnimationData
        {
            public bool enabled;
            public ParticleSystemAnimationMode mode = ParticleSystemAnimationMode.Grid;
            public int numTilesX = 1, numTilesY = 1, cycleCount = 1;
            public ParticleSystemAnimationType animation = ParticleSystemAnimationType.WholeSheet;
            public MinMaxCurve frameOverTime = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
            public MinMaxCurve startFrame = 0f;
        }

        [Serializable]
        internal sealed class RotationOverLifetimeData
        {
            public bool enabled;
            public MinMaxCurve z = 45f * Mathf.Deg2Rad;
        }

        [Serializable]
        internal sealed class LimitVelocityOverLifetimeData
        {
            public bool enabled;
            public MinMaxCurve drag = 0f;
            public bool multiplyDragByParticleSize = true, multiplyDragByParticleVelocity = true;
        }

        [Serializable]
        internal sealed class VelocityOverLifetimeData
        {
            public bool enabled;
            public MinMaxCurve x = 0f, y = 0f, z = 0f, speedModifier = 1f;
            public ParticleSystemSimulationSpace space;
        }

        [Serializable]
        internal sealed class NoiseData
        {
            public bool enabled;
            public MinMaxCurve strength = 1f, scrollSpeed = 0f;
            public float frequency = 0.5f;
            public ParticleSystemNoiseQuality quality;
        }

        // ------------------------------------------------------------ modules

        public struct MainModule
        {
            readonly MainData d;
            internal MainModule(MainData d) { this.d = d; }
            MainData D => d ?? new MainData();

            /// <summary>Seconds of one emission cycle.</summary>
            public float duration { get => D.duration; set => D.duration = value; }
            public bool loop { get => D.loop; set => D.loop = value; }
            public bool playOnAwake { get => D.playOnAwake; set => D.playOnAwake = value; }
            public int maxParticles { get => D.maxParticles; set => D.maxParticles = value; }
            public MinMaxCurve startLifetime { get => D.startLifetime; set => D.startLifetime = value; }
            public MinMaxCurve startSpeed { get => D.startSpeed; set => D.startSpeed = value; }
            public MinMaxCurve startSize { get => D.startSize; set => D.startSize = value; }
            public MinMaxCurve gravityModifier { get => D.gravityModifier; set => D.gravityModifier = value; }

            /// <summary>Radians; the same setting as startRotationZ.</summary>
            public MinMaxCurve startRotation { get => D.startRotationZ; set => D.startRotationZ = value; }
            public bool startRotation3D { get => D.startRotation3D; set => D.startRotation3D = value; }
            public MinMaxCurve startRotationX { get => D.startRotationX; set => D.startRotationX = value; }
            public MinMaxCurve startRotationY { get => D.startRotationY; set => D.startRotationY = value; }
            public MinMaxCurve startRotationZ { get => D.startRotationZ; set => D.startRotationZ = value; }
            public MinMaxGradient startColor { get => D.startColor; set => D.startColor = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => D.simulationSpace; set => D.simulationSpace = value; }
            public Transform customSimulationSpace { get => D.customSimulationSpace; set => D.customSimulationSpace = value; }
            public ParticleSystemScalingMode scalingMode { get => D.scalingMode; set => D.scalingMode = value; }
            public bool useUnscaledTime { get => D.useUnscaledTime; set => D.useUnscaledTime = value; }
            public ParticleSystemStopAction stopAction { get => D.stopAction; set => D.stopAction = value; }
        }

        public struct EmissionModule
        {
            readonly EmissionData d;
            internal EmissionModule(EmissionData d) { this.d = d; }
            EmissionData D => d ?? new EmissionData();

            public MinMaxCurve rateOverTime { get => D.rateOverTime; set => D.rateOverTime = value; }
            /// <summary>
            /// An empty body in this stub: the bursts are not stored and never fire, whereas
            /// Unity's SetBursts stores them on the system.
            /// </summary>
            public void SetBursts(Burst[] bursts) { }
        }

        public struct ShapeModule
        {
            readonly ShapeData d;
            internal ShapeModule(ShapeData d) { this.d = d; }
            ShapeData D => d ?? new ShapeData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }
            public ParticleSystemShapeType shapeType { get => D.shapeType; set => D.shapeType = value; }
            public float radius { get => D.radius; set => D.radius = value; }
            public float arc { get => D.arc; set => D.arc = value; }
            public float angle { get => D.angle; set => D.angle = value; }
            public Vector3 scale { get => D.scale; set => D.scale = value; }
        }

        public struct ColorOverLifetimeModule
        {
            readonly ColorOverLifetimeData d;
            internal ColorOverLifetimeModule(ColorOverLifetimeData d) { this.d = d; }
            ColorOverLifetimeData D => d ?? new ColorOverLifetimeData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }
            public MinMaxGradient color { get => D.color; set => D.color = value; }
        }

        public struct SizeOverLifetimeModule
        {
            readonly SizeOverLifetimeData d;
            internal SizeOverLifetimeModule(SizeOverLifetimeData d) { this.d = d; }
            SizeOverLifetimeData D => d ?? new SizeOverLifetimeData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }
            public MinMaxCurve size { get => D.size; set => D.size = value; }
        }

        public struct TextureSheetAnimationModule
        {
            readonly TextureSheetAnimationData d;
            internal TextureSheetAnimationModule(TextureSheetAnimationData d) { this.d = d; }
            TextureSheetAnimationData D => d ?? new TextureSheetAnimationData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }
            public ParticleSystemAnimationMode mode { get => D.mode; set => D.mode = value; }
            public int numTilesX { get => D.numTilesX; set => D.numTilesX = value; }
            public int numTilesY { get => D.numTilesY; set => D.numTilesY = value; }
            public ParticleSystemAnimationType animation { get => D.animation; set => D.animation = value; }
            public MinMaxCurve frameOverTime { get => D.frameOverTime; set => D.frameOverTime = value; }
            public MinMaxCurve startFrame { get => D.startFrame; set => D.startFrame = value; }
            public int cycleCount { get => D.cycleCount; set => D.cycleCount = value; }
        }

        public struct RotationOverLifetimeModule
        {
            readonly RotationOverLifetimeData d;
            internal RotationOverLifetimeModule(RotationOverLifetimeData d) { this.d = d; }
            RotationOverLifetimeData D => d ?? new RotationOverLifetimeData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }

            /// <summary>Radians per second.</summary>
            public MinMaxCurve z { get => D.z; set => D.z = value; }
        }

        public struct LimitVelocityOverLifetimeModule
        {
            readonly LimitVelocityOverLifetimeData d;
            internal LimitVelocityOverLifetimeModule(LimitVelocityOverLifetimeData d) { this.d = d; }
            LimitVelocityOverLifetimeData D => d ?? new LimitVelocityOverLifetimeData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }
            public MinMaxCurve drag { get => D.drag; set => D.drag = value; }
            public bool multiplyDragByParticleSize { get => D.multiplyDragByParticleSize; set => D.multiplyDragByParticleSize = value; }
            public bool multiplyDragByParticleVelocity { get => D.multiplyDragByParticleVelocity; set => D.multiplyDragByParticleVelocity = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly VelocityOverLifetimeData d;
            internal VelocityOverLifetimeModule(VelocityOverLifetimeData d) { this.d = d; }
            VelocityOverLifetimeData D => d ?? new VelocityOverLifetimeData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }
            public MinMaxCurve x { get => D.x; set => D.x = value; }
            public MinMaxCurve y { get => D.y; set => D.y = value; }
            public MinMaxCurve z { get => D.z; set => D.z = value; }
            public ParticleSystemSimulationSpace space { get => D.space; set => D.space = value; }
            public MinMaxCurve speedModifier { get => D.speedModifier; set => D.speedModifier = value; }
        }

        public struct NoiseModule
        {
            readonly NoiseData d;
            internal NoiseModule(NoiseData d) { this.d = d; }
            NoiseData D => d ?? new NoiseData();

            public bool enabled { get => D.enabled; set => D.enabled = value; }
            public MinMaxCurve strength { get => D.strength; set => D.strength = value; }
            public float frequency { get => D.frequency; set => D.frequency = value; }
            public MinMaxCurve scrollSpeed { get => D.scrollSpeed; set => D.scrollSpeed = value; }
            public ParticleSystemNoiseQuality quality { get => D.quality; set => D.quality = value; }
        }
    }
}
