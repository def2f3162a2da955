// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Linear }

    /// <summary>Silent: only its length is kept.</summary>
    public sealed class AudioClip : Object
    {
        AudioClip() { }

        /// <summary>Seconds: samples / frequency.</summary>
        internal float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0) throw new ArgumentException("AudioClip.Create needs positive lengthSamples, channels and frequency");
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>
    /// Plays nothing, but keeps time: a started clip counts as playing until clip.length / |pitch|
    /// seconds of unscaled time have passed (never ending when looping), or Stop, or a new clip.
    /// AudioListener.pause does not hold the time back here.
    /// </summary>
    public sealed class AudioSource : Behaviour
    {
        AudioClip clipRef;
        float vol = 1f, pitchValue = 1f;
        bool looping, onAwake = true;
        float blend;

        // Playback: runtime state, not copied by Instantiate.
        [NonSerialized] bool playing;
        [NonSerialized] float startReal;   // Time.unscaledTime at the last (re)start
        [NonSerialized] float startPos;    // clip seconds at startReal

        /// <summary>Assigning a different clip stops playback.</summary>
        public AudioClip clip
        {
            get => clipRef;
            set
            {
                if (!ReferenceEquals(clipRef, value)) { playing = false; startPos = 0f; }
                clipRef = value;
            }
        }

        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }

        /// <summary>Changing pitch keeps the current playback position.</summary>
        public float pitch
        {
            get => pitchValue;
            set { Rebase(Position); pitchValue = value; }
        }

        public bool loop { get => looping; set => looping = value; }
        public bool playOnAwake { get => onAwake; set => onAwake = value; }
        public float spatialBlend { get => blend; set => blend = Mathf.Clamp01(value); }
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;

        /// <summary>Playback position in clip seconds.</summary>
        public float time => Position;

        public bool isPlaying
        {
            get
            {
                if (!playing || clipRef == null || clipRef.length <= 0f || !enabled || !gameObject.activeInHierarchy) return false;
                return looping || Unwrapped < clipRef.length;
            }
        }

        internal override void OnEngineAwake()
        {
            if (onAwake && clipRef != null && enabled) Play();
        }

        /// <summary>Starts the clip from the beginning; needs a clip and an enabled source on an active object.</summary>
        public void Play()
        {
            if (clipRef == null || !enabled || !gameObject.activeInHierarchy) return;
            playing = true;
            Rebase(0f);
        }

        public void Stop()
        {
            playing = false;
            startPos = 0f;
        }

        float Unwrapped => startPos + (Time.unscaledTime - startReal) * Mathf.Abs(pitchValue);

        float Position
        {
            get
            {
                if (!playing || clipRef == null) return startPos;
                float len = clipRef.length, p = Unwrapped;
                if (looping) return len > 0f ? p % len : 0f;
                return p < len ? p : 0f;   // a finished clip is back at the start
            }
        }

        void Rebase(float position)
        {
            startPos = position;
            startReal = Time.unscaledTime;
        }
    }

    /// <summary>The ear of the scene; only its static volume and pause are kept.</summary>
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
