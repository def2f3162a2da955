/*
 * Plays named one-shot cues through a fixed pool of AudioSource voices made in Awake. Banks from
 * the Inspector are indexed by id, and the static Play and Play2D forward to the live instance's
 * PlayAt. PlayAt applies the bank's cooldown and picks a variant, volume and pitch, then takes a
 * voice from NextVoice. The returned source stays in the pool, so a later call can stop and reuse
 * it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lanlerix.Audio
{
    /// <summary>
    /// The project's sound service: named banks instead of raw AudioSources scattered
    /// around. Spatial where something has a position and flat for the interface.
    ///
    /// Built on its own pool of AudioSources: each call takes a free voice, or steals the
    /// oldest one. Banks of several variants cut the "machine gun" of identical hits.
    /// </summary>
    [DefaultExecutionOrder(-100)] // before the managers that play sounds in Awake
    public class LanlerixSfx : MonoBehaviour
    {
        [System.Serializable]
        public class Bank
        {
            public string id;
            public AudioClip[] clips = new AudioClip[0];
            [Range(0f, 2f)] public float volume = 1f;
            public float pitchMin = 0.94f, pitchMax = 1.06f;
            [Tooltip("0 — звук без положения (интерфейс, герой), 1 — полностью в мире")]
            [Range(0f, 1f)] public float spatial = 1f;
            [Tooltip("Ближе этого расстояния громкость полная, м")]
            public float minDistance = 3f;
            public float maxDistance = 45f;
            [Tooltip("Не чаще, с: удар по пяти целям сразу не звучит пять раз")]
            public float cooldown = 0.03f;
            /// <summary>
            /// Index of the last variant played, so the next pick can avoid it; -1 means none yet.
            /// </summary>
            [System.NonSerialized] public int last = -1;
            /// <summary>
            /// Starts at -10 so the first cue passes any cooldown under ten seconds, since unscaled
            /// time is never negative.
            /// </summary>
            [System.NonSerialized] public float lastTime = -10f;
        }

        public static LanlerixSfx Instance { get; private set; }

        [Range(0f, 1f)] public float masterVolume = 1f;
        public int voices = 32;
        public List<Bank> banks = new List<Bank>();

        readonly Dictionary<string, Bank> byId = new Dictionary<string, Bank>();
        AudioSource[] pool;
        int next;

        void Awake()
        {
            Instance = this;
            // Banks with a null entry or empty id are skipped, and a repeated id keeps the later
            // bank.
            byId.Clear();
            foreach (var b in banks)
                if (b != null && !string.IsNullOrEmpty(b.id)) byId[b.id] = b;
            // The pool never drops below four voices, even if voices is set lower.
            pool = new AudioSource[Mathf.Max(4, voices)];
            for (int i = 0; i < pool.Length; i++)
            {
                var go = new GameObject($"Voice_{i}");
                go.transform.SetParent(transform, false);
                var src = go.AddComponent<AudioSource>();
                src.playOnAwake = false;
                src.rolloffMode = AudioRolloffMode.Linear;
                src.dopplerLevel = 0f;
                pool[i] = src;
            }
        }

        void OnDestroy() { if (Instance == this) Instance = null; }

        /// <summary>
        /// Before Awake has filled the index, this returns false for every id.
        /// </summary>
        public bool Has(string id) => byId.ContainsKey(id);

        /// <summary>A spatial cue; spatial == 0 makes it flat automatically.</summary>
        public static AudioSource Play(string id, Vector3 position, float volume = 1f,
                                       float pitch = 1f)
        {
            if (Instance == null) return null;
            return Instance.PlayAt(id, position, volume, pitch, flat: false);
        }

        public static AudioSource Play2D(string id, float volume = 1f, float pitch = 1f)
        {
            if (Instance == null) return null;
            return Instance.PlayAt(id, Vector3.zero, volume, pitch, flat: true);
        }

        public AudioSource PlayAt(string id, Vector3 position, float volume, float pitch,
                                  bool flat)
        {
            if (!byId.TryGetValue(id, out var bank) || bank.clips == null ||
                bank.clips.Length == 0) return null;
            float now = Time.unscaledTime;
            // The cooldown uses unscaled time, so it still works while the game is paused or
            // slowed. A cue that is refused does not update lastTime.
            if (now - bank.lastTime < bank.cooldown) return null;
            bank.lastTime = now;

            // Variants alternate, no two identical in a row.
            int pick = Random.Range(0, bank.clips.Length);
            // The re-roll adds a shift of 1 to n-1, so it can never land back on the same index:
            // with 3 clips, last 1 and a roll of 1, the shift is 1 or 2, giving 2 or 0.
            if (bank.clips.Length > 1 && pick == bank.last)
                pick = (pick + 1 + Random.Range(0, bank.clips.Length - 1)) % bank.clips.Length;
            bank.last = pick;

            var src = NextVoice();
            src.transform.position = position;
            src.clip = bank.clips[pick];
            // Bank volume goes up to 2 but the product is clamped: a bank at 1.5, a call at 0.9
            // and a random 0.95 gives 1.28, played at 1.
            src.volume = Mathf.Clamp01(bank.volume * volume * masterVolume *
                                       Random.Range(0.88f, 1f));
            src.pitch = pitch * Random.Range(bank.pitchMin, bank.pitchMax);
            // A flat call ignores the bank's spatial value. Play2D passes Vector3.zero, which has
            // no audible effect at blend 0.
            src.spatialBlend = flat ? 0f : bank.spatial;
            src.minDistance = bank.minDistance;
            src.maxDistance = bank.maxDistance;
            src.Play();
            return src;
        }

        AudioSource NextVoice()
        {
            for (int i = 0; i < pool.Length; i++)
            {
                var s = pool[(next + i) % pool.Length];
                // next moves past the voice handed out, so the following search starts at the
                // voice after it.
                if (!s.isPlaying) { next = (next + i + 1) % pool.Length; return s; }
            }
            // All busy — steal the oldest rather than drop this cue.
            var steal = pool[next];
            next = (next + 1) % pool.Length;
            steal.Stop();
            return steal;
        }
    }
}
