// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public enum ParticleSystemSimulationSpace { World, Custom }

    /// <summary>The default (no member) does nothing when the system stops.</summary>
    public enum ParticleSystemStopAction { Destroy = 1 }

    public enum ParticleSystemShapeType { Sphere, Hemisphere, Cone, Box }

    public enum ParticleSystemScalingMode { Hierarchy }

    public enum ParticleSystemRenderMode { Billboard, Stretch, HorizontalBillboard, Mesh }

    public enum ParticleSystemSortMode { OldestInFront, YoungestInFront }

    public enum ParticleSystemAnimationMode { Grid }

    public enum ParticleSystemAnimationType { WholeSheet }

    public enum ParticleSystemNoiseQuality { Medium }

    internal enum ParticleSystemCurveMode { Constant, Curve, TwoConstants }

    /// <summary>
    /// Keeps its module settings and a playback state; nothing is simulated or drawn. Time is the
    /// system's own clock (game time, or unscaled time with main.useUnscaledTime):
    /// - a non-looping system stops emitting main.duration after Play;
    /// - after emission stops (Stop with StopEmitting, or the end of a non-looping run) the
    ///   system still counts as playing for the longest start lifetime, while its last particles
    ///   would live;
    /// - particleCount counts particles given by Emit (rate and bursts are not simulated), up to
    ///   main.maxParticles, and drops to 0 once the longest start lifetime has passed since the
    ///   last Emit.
    /// stopAction Destroy destroys the GameObject when such a stop is due (scheduled at Play or
    /// Stop, and not cancelled by a later Play).
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed partial class ParticleSystem : Component
    {
        // Playback: runtime state, not copied by Instantiate.
        [NonSerialized] bool playing, emitting;
        [NonSerialized] float playStart, emitStop;
        [NonSerialized] int count;
        [NonSerialized] float countUntil;
        [NonSerialized] bool destroyScheduled;

        float Now => mainData.useUnscaledTime ? Time.unscaledTime : Time.time;
        float Longest => mainData.startLifetime.Max;
        float EmitEnd => !emitting ? emitStop : mainData.loop ? float.PositiveInfinity : playStart + mainData.duration;

        public bool isEmitting => playing && emitting && Now < EmitEnd;
        public bool isPlaying => playing && Now < EmitEnd + Longest;
        public int particleCount => Now < countUntil ? count : 0;

        internal override void OnEngineAwake()
        {
            if (mainData.playOnAwake) PlayOne();
        }

        /// <summary>Starts this system and those below it; one already emitting carries on.</summary>
        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren)) ps.PlayOne();
        }

        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var ps in Family(withChildren)) ps.StopOne(stopBehavior);
        }

        /// <summary>The parameters are not kept: only the particle count changes.</summary>
        public void Emit(EmitParams emitParams, int count) => AddParticles(count);

        ParticleSystem[] Family(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        void PlayOne()
        {
            if (isEmitting) return;
            playing = emitting = true;
            playStart = Now;
            if (!mainData.loop) DueToStop(mainData.duration + Longest);
        }

        void StopOne(ParticleSystemStopBehavior behavior)
        {
            bool wasPlaying = isPlaying;
            if (behavior == ParticleSystemStopBehavior.StopEmittingAndClear)
            {
                playing = emitting = false;
                count = 0;
                if (wasPlaying) DueToStop(0f);
                return;
            }
            if (!isEmitting) return;
            emitStop = Now;
            emitting = false;
            DueToStop(Longest);
        }

        void AddParticles(int n)
        {
            if (n <= 0) return;
            count = Math.Min(mainData.maxParticles, particleCount + n);
            countUntil = Now + Longest;
        }

        /// <summary>Applies stopAction Destroy once the system will have stopped, delay seconds from now.</summary>
        void DueToStop(float delay)
        {
            if (mainData.stopAction != ParticleSystemStopAction.Destroy || destroyScheduled) return;
            destroyScheduled = true;
            Destroy(gameObject, Math.Max(0f, delay));
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public ParticleSystemSortMode sortMode { get; set; }
        public float minParticleSize { get; set; }
        public float maxParticleSize { get; set; } = 0.5f;
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public float sortingFudge { get; set; }
        public Mesh mesh { get; set; }
    }
}
