using System.Collections.Generic;
using UnityEngine;

namespace Lanlerix.Audio
{
    /// <summary>
    /// Music: named tracks on two sources, crossfaded. The battle theme keeps playing
    /// outside combat, only quieter (<see cref="calmShare"/>), and swells when
    /// <see cref="Combat"/> is set.
    /// </summary>
    public class LanlerixMusic : MonoBehaviour
    {
        /// <summary>Режим боя, а не разовый сигнал.</summary>
        public static bool Combat = false;

        [System.Serializable]
        public class Track
        {
            public string id;
            public AudioClip clip;
            [Range(0f, 1f)] public float volume = 0.4f;
        }

        public static LanlerixMusic Instance { get; private set; }

        [Tooltip("Трек со старта сцены")] public string startTrack = "battle";
        public List<Track> tracks = new List<Track>();

        [Tooltip("Устарело: трек боя, если список пуст")] public AudioClip music;
        [Tooltip("Боевая музыка в затишье — доля громкости")]
        [Range(0f, 1f)] public float calmShare = 0.3f;
        [Tooltip("Скорость перехода, доля в секунду")] public float fade = 0.5f;

        AudioSource a, b;
        Track current;

        void Awake()
        {
            Instance = this;
            // The static Combat flag outlives the scene, so each new music object resets it to
            // calm.
            Combat = false;
            a = MakeSource();
            b = MakeSource();
            // Поле осталось из первого прототипа; без этого оно потерялось бы вместе с Inspector.
            if (tracks.Count == 0 && music != null)
                tracks.Add(new Track { id = "battle", clip = music, volume = 0.4f });
        }

        AudioSource MakeSource()
        {
            var s = gameObject.AddComponent<AudioSource>();
            s.loop = true;
            s.spatialBlend = 0f;
            s.volume = 0f;
            // Priority 0 is the highest, so music is the last to be culled when voices run out.
            s.priority = 0;
            // Music keeps playing while AudioListener.pause silences the rest.
            s.ignoreListenerPause = true;
            return s;
        }

        void Start()
        {
            // A track requested before Start takes precedence over startTrack.
            if (current == null) PlayTrack(startTrack);
        }

        public static void Play(string id)
        {
            if (Instance != null) Instance.PlayTrack(id);
        }

        public void PlayTrack(string id)
        {
            var track = tracks.Find(x => x.id == id && x.clip != null);
            // An unknown id, a track with no clip, or the track already playing is ignored, so
            // repeated calls never restart the music.
            if (track == null || track == current) return;
            current = track;
            // The old track moves to b and fades out while the new one fades in on a. A track
            // still fading on b is cut off when a third one starts.
            var t = b; b = a; a = t;
            a.clip = track.clip;
            a.volume = 0f;
            a.Play();
        }

        public static float VolumeScale = 1f; // из настроек

        void Update()
        {
            // Unscaled time keeps fades moving while the game is paused.
            float dt = Time.unscaledDeltaTime;
            float target = 0f;
            if (current != null)
            {
                target = current.volume * VolumeScale;
                // Outside combat the default battle track at 0.4 plays at 0.4 × 0.3 = 0.12.
                if (current.id == "battle" && !Combat) target *= calmShare;
            }
            // Target comes from the current track, not from whichever source is playing.
            a.volume = Mathf.MoveTowards(a.volume, target, fade * dt);
            // At fade 0.5 per second, a source at 0.4 reaches silence in 0.8 s.
            b.volume = Mathf.MoveTowards(b.volume, 0f, fade * dt);
            if (b.isPlaying && b.volume <= 0f) b.Stop();
        }

        void OnDestroy() { if (Instance == this) Instance = null; }
    }
}
