/*
 * Runs a fixed list of enemy waves against the player. Awake resets shared enemy and target state.
 * Begin then moves the director through Intro, Fighting and Break. Each wave's enemy kinds are
 * queued and released one at a time by Update, and a wave ends when the queue and the living
 * enemies are both gone. Static melee-slot counters cap how many enemies strike at once. The fuel
 * component's empty event ends the run in GameOver, and clearing the last wave or killing its
 * executioner gives Victory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lanlerix.Enemies
{
    /// <summary>
    /// Волны врагов. У каждой волны свой состав: копейщики, мужики с вилами, вёдра,
    /// лучники и палач. Волны идут подряд — это и есть нарастающая сложность.
    /// Победа — пройти все. Смерть (огонь погас) — конец.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public class WaveDirector : MonoBehaviour
    {
        /// <summary>
        /// Wave composition: one count per enemy kind, plus the melee-slot limit that StartWave
        /// copies into the static counter.
        /// </summary>
        [System.Serializable]
        public class Wave
        {
            public int spearmen, pitchforks, buckets, archers, executioners;
            public int Total => spearmen + pitchforks + buckets + archers + executioners;
            public string title = "";
            [Tooltip("Сколько врагов могут бить одновременно")]
            public int meleeSlots = 2;
        }

        /// <summary>
        /// Intro and Break count the timer down to the next wave. Victory and GameOver are final
        /// until a restart.
        /// </summary>
        public enum Phase { Waiting, Intro, Fighting, Break, Victory, GameOver }
        public Phase CurrentPhase { get; private set; }

        [Tooltip("Смерть и победу показывает и обрабатывает кто-то другой (GameFlow): без «R — заново»")]
        public bool externalFlow;
        [Tooltip("Шаблоны врагов (выключенные объекты в сцене), по видам EnemyKind")]
        public Enemy[] templates = new Enemy[0];
        [Tooltip("Точки появления на улицах (ставит EnemySetup)")]
        public Vector3[] spawnPoints = new Vector3[0];
        /// <summary>
        /// Allowed horizontal distance from the player to a spawn point: x is the minimum, y the
        /// maximum.
        /// </summary>
        public Vector2 spawnDistance = new Vector2(18f, 45f);
        [Tooltip("Враги выходят не все сразу, а по одному с этим интервалом, с")]
        public float spawnInterval = 0.45f;
        [Tooltip("Не больше врагов одновременно на улице")]
        public int maxAlive = 12;

        public List<Wave> waves = new List<Wave>();
        public float firstWaveDelay = 4f;
        [Tooltip("Начать волны сразу. Выключено — ждать Begin() (игру ведёт GameFlow из game/)")]
        public bool autoStart = true;
        public float breakTime = 5f;
        [Tooltip("Топливо за пройденную волну")]
        public float waveReward = 15f;
        [Tooltip("Передышка не идёт, пока true (выбор улучшения)")]
        public bool holdBreak;
        [Tooltip("Огонь прогорает во время волны, ед./с")]
        public float fuelDecayInWave = 1.8f;
        [Tooltip("Множитель прогорания (улучшение «Медленное тление»)")]
        public float fuelDecayMultiplier = 1f;

        public static WaveDirector Instance { get; private set; }
        public static event System.Action<int> WaveCleared;

        /// <summary>
        /// Starts at -1 so that StartWave(WaveIndex + 1) always opens the next wave. Begin sets it
        /// to one before the chosen start.
        /// </summary>
        public int WaveIndex { get; private set; } = -1;
        public int WaveCount => waves.Count;
        public int Kills { get; private set; }
        public int Alive => Enemy.All.Count;
        /// <summary>
        /// Counts living enemies plus those still queued for the current wave.
        /// </summary>
        public int Remaining => Alive + queue.Count;
        public float PhaseTimer => timer;
        public float SurvivedTime { get; private set; }
        public string Banner { get; private set; } = "";
        public float BannerTimer { get; private set; }
        /// <summary>
        /// Seconds since the current banner appeared, because BannerTimer counts down from
        /// bannerShown.
        /// </summary>
        public float BannerAge => bannerShown - BannerTimer;
        float bannerShown;
        /// <summary>
        /// Static so enemies can use the slots without a reference. Awake and StartWave overwrite
        /// them.
        /// </summary>
        static int slots, slotsTaken;

        /// <summary>Сколько врагов могут ударить игрока одновременно.</summary>
        public static bool MeleeSlotsFull => slotsTaken >= slots;
        /// <summary>
        /// Grants a slot only while taken &lt; limit. With a limit of 3, a fourth caller gets false
        /// until someone returns a slot.
        /// </summary>
        public static bool TakeMeleeSlot() { if (slotsTaken >= slots) return false; slotsTaken++; return true; }
        /// <summary>
        /// Clamped at zero, so an extra return cannot make room for more attackers than the limit.
        /// </summary>
        public static void ReturnMeleeSlot() { slotsTaken = Mathf.Max(0, slotsTaken - 1); }

        /// <summary>
        /// Enemy kinds of the current wave not yet spawned. The head stays in place until Spawn
        /// succeeds.
        /// </summary>
        readonly Queue<EnemyKind> queue = new Queue<EnemyKind>();
        float timer, spawnTimer;
        Combat.ZhdanFuel fuel;

        public static event System.Action PlayerDied, Victory;

        /// <summary>
        /// Clears shared static state left from a previous scene load before any wave starts.
        /// Templates are disabled so only their copies act.
        /// </summary>
        void Awake()
        {
            Instance = this;
            Enemy.All.Clear();
            PlayerTarget.Reset();
            slots = 2; slotsTaken = 0;
            Enemy.Died += OnDied;
            foreach (var t in templates)
                if (t != null) t.gameObject.SetActive(false);
            if (waves.Count == 0) waves = DefaultWaves();
        }

        void OnDestroy()
        {
            Enemy.Died -= OnDied;
            if (Instance == this) Instance = null;
            Audio.LanlerixMusic.Combat = false;
        }

        /// <summary>
        /// Target lookup is done here rather than in Awake, so the player object has had its own
        /// Awake.
        /// </summary>
        void Start()
        {
            PlayerTarget.Find();
            fuel = PlayerTarget.Fuel;
            if (fuel) fuel.onEmpty.AddListener(OnFuelEmpty);
            CurrentPhase = Phase.Waiting;
            if (autoStart) Begin(0);
        }

        /// <summary>
        /// Example: Begin(10) with 6 waves clamps to 5 and stores 4, so the Intro ends by starting
        /// wave index 5, the last one.
        /// </summary>
        public void Begin(int startWave, string banner = "Защищайся, Ждан")
        {
            WaveIndex = Mathf.Clamp(startWave, 0, Mathf.Max(0, waves.Count - 1)) - 1;
            CurrentPhase = Phase.Intro;
            timer = firstWaveDelay;
            if (!string.IsNullOrEmpty(banner)) Show(banner, 3f);
        }

        /// <summary>Запасные волны, если в сцене забыли заполнить.</summary>
        public static List<Wave> DefaultWaves() => new List<Wave>
        {
            new Wave { title = "Мужики с вилами",
                pitchforks = 5, meleeSlots = 2 },
            new Wave { title = "Стража",
                spearmen = 3, pitchforks = 4, meleeSlots = 3 },
            new Wave { title = "Вода!",
                spearmen = 3, pitchforks = 3, buckets = 3, meleeSlots = 3 },
            new Wave { title = "Лучники",
                spearmen = 4, pitchforks = 2, archers = 3, buckets = 2, meleeSlots = 3 },
            new Wave { title = "Облава",
                spearmen = 5, pitchforks = 5, archers = 3, buckets = 3, meleeSlots = 4 },
            new Wave { title = "Палач Корней", executioners = 1,
                spearmen = 4, pitchforks = 3, buckets = 2, archers = 2, meleeSlots = 4 },
        };

        /// <summary>
        /// timer falls in every phase but is only read in Intro and Break. SurvivedTime counts only
        /// fighting and break time.
        /// </summary>
        void Update()
        {
            float dt = Time.deltaTime;
            timer -= dt;
            // Unscaled time, so banners still expire while timeScale is 0 on the GameOver screen.
            BannerTimer -= Time.unscaledDeltaTime;
            if (CurrentPhase == Phase.Fighting || CurrentPhase == Phase.Break) SurvivedTime += dt;

            switch (CurrentPhase)
            {
                case Phase.Intro:
                case Phase.Break:
                    // While an upgrade is being chosen, the break timer is held at 2 s or more.
                    // Once released, at least 2 s remain before the next wave.
                    if (holdBreak && CurrentPhase == Phase.Break)
                        timer = Mathf.Max(timer, 2f);
                    if (timer <= 0f) StartWave(WaveIndex + 1);
                    break;

                case Phase.Fighting:
                    spawnTimer -= dt;
                    // At most one spawn per spawnInterval, and only below maxAlive. If no spawn
                    // point is found, the same kind is retried after the interval.
                    if (queue.Count > 0 && spawnTimer <= 0f && Alive < maxAlive)
                    {
                        if (Spawn(queue.Peek())) queue.Dequeue();
                        spawnTimer = spawnInterval;
                    }
                    // Checked after spawning, so the wave ends only once nothing is queued and
                    // nothing is alive.
                    if (queue.Count == 0 && Alive == 0) EndWave();
                    break;

                case Phase.Victory:
                case Phase.GameOver:
                    // GameOver is left first, or LateUpdate would set timeScale back to 0 for the
                    // reloaded scene.
                    if (!externalFlow && RestartPressed()) { CurrentPhase = Phase.Waiting; Restart(); }
                    break;
            }
        }

        void LateUpdate()
        {
            // После смерти — пауза за экраном смерти.
            if (CurrentPhase == Phase.GameOver) Time.timeScale = 0f;
        }

        /// <summary>
        /// Builds the spawn order, switches to Fighting and starts fuel decay. An index past the
        /// last wave means victory instead.
        /// </summary>
        void StartWave(int i)
        {
            if (i >= waves.Count) { Win(); return; }
            WaveIndex = i;
            Wave w = waves[i];
            // Never below 1, so a wave with meleeSlots 0 still lets one enemy attack.
            slots = Mathf.Max(1, w.meleeSlots);

            queue.Clear();
            var order = new List<EnemyKind>();
            // Палач — всегда первым.
            for (int n = 0; n < w.executioners; n++) order.Add(EnemyKind.Executioner);
            for (int n = 0; n < w.spearmen; n++) order.Add(EnemyKind.Spearman);
            for (int n = 0; n < w.pitchforks; n++) order.Add(EnemyKind.Pitchfork);
            for (int n = 0; n < w.buckets; n++) order.Add(EnemyKind.Bucket);
            for (int n = 0; n < w.archers; n++) order.Add(EnemyKind.Archer);
            // Перетасовываем, но палача не трогаем — он и так первый.
            for (int j = order.Count - 1; j > w.executioners; j--)
            {
                // Fisher–Yates over indices from executioners to the end only. With 1 executioner
                // and 12 enemies, index 0 stays fixed and indices 1–11 are shuffled.
                int k = Random.Range(w.executioners, j + 1);
                (order[j], order[k]) = (order[k], order[j]);
            }
            foreach (var e in order) queue.Enqueue(e);

            CurrentPhase = Phase.Fighting;
            // Zero makes the first enemy come out on the next Fighting update.
            spawnTimer = 0f;
            if (fuel) fuel.decayPerSecond = fuelDecayInWave * fuelDecayMultiplier;
            Audio.LanlerixMusic.Combat = true;
            Audio.LanlerixMusic.Play(w.executioners > 0 ? "boss" : "battle");
            Show($"Волна {i + 1}/{waves.Count}\n{w.title}", 2.5f);
            Audio.LanlerixSfx.Play2D("explosion", 0.5f, 0.6f);
        }

        /// <summary>
        /// Stops fuel decay and pays the reward. The last wave leads to Win, otherwise a break
        /// begins.
        /// </summary>
        void EndWave()
        {
            if (fuel)
            {
                fuel.decayPerSecond = 0f;
                fuel.Add(waveReward);
            }
            Audio.LanlerixMusic.Combat = false;
            if (WaveIndex + 1 >= waves.Count) { Win(); return; }
            CurrentPhase = Phase.Break;
            timer = breakTime;
            Show($"Волна {WaveIndex + 1} отбита\n+{waveReward:0} топлива", 2.5f);
            // Raised with the 0-based index of the cleared wave, and never for the final wave,
            // which goes to Win instead.
            WaveCleared?.Invoke(WaveIndex);
        }

        void Win()
        {
            // Guard, because Win can be reached from both StartWave and OnDied.
            if (CurrentPhase == Phase.Victory) return;
            CurrentPhase = Phase.Victory;
            queue.Clear();
            if (fuel) fuel.decayPerSecond = 0f;
            Audio.LanlerixMusic.Combat = false;
            // Empties the banner so the wave text is not shown over the victory screen.
            Show("", 0f);
            Victory?.Invoke();
        }

        /// <summary>
        /// Subscribed in Start to the fuel's empty event. Ignored once the run has already ended.
        /// </summary>
        void OnFuelEmpty()
        {
            if (CurrentPhase == Phase.Victory || CurrentPhase == Phase.GameOver) return;
            CurrentPhase = Phase.GameOver;
            Audio.LanlerixMusic.Combat = false;
            Audio.LanlerixSfx.Play2D("fire_burst", 1f, 0.5f);
            // Unlocks and shows the cursor for the death screen.
            Cursor.lockState = CursorLockMode.None; Cursor.visible = true;
            PlayerDied?.Invoke();
        }

        void OnDied(Enemy e)
        {
            Kills++;
            // Killing the executioner during the last wave wins at once, even with other enemies
            // still alive or queued.
            if (e.kind == EnemyKind.Executioner && WaveIndex == waves.Count - 1 && CurrentPhase == Phase.Fighting)
                Win();
        }

        /// <summary>
        /// Setting bannerShown together with BannerTimer lets BannerAge start at zero.
        /// </summary>
        void Show(string text, float seconds) { Banner = text; BannerTimer = bannerShown = seconds; }

        /// <summary>
        /// Returns false only when there is no place to spawn, which tells Update to keep the kind
        /// queued.
        /// </summary>
        bool Spawn(EnemyKind kind)
        {
            Enemy proto = null;
            foreach (var t in templates) if (t != null && t.kind == kind) { proto = t; break; }
            if (proto == null) return true;                         // нет шаблона — просто пропускаем
            if (!PickSpawn(out Vector3 point)) return false;        // некуда — подождём
            // Horizontal direction to the player. The size check avoids LookRotation on a zero
            // vector when the point is under the player.
            var at = PlayerTarget.Position - point; at.y = 0f;
            var e = Instantiate(proto.gameObject, point, at.sqrMagnitude > 0.01f ? Quaternion.LookRotation(at) : Quaternion.identity);
            e.name = proto.name.Replace("Template_", "") + "_" + Kills;   // для отладки
            e.SetActive(true);
            return true;
        }

        /// <summary>Перебросить живого врага на другую точку появления.</summary>
        public bool Relocate(Enemy e)
        {
            // Swaps in a closer range just for this pick and then restores the configured one.
            var keep = spawnDistance;
            spawnDistance = new Vector2(10f, 25f);      // ближе обычного, но не в упор
            // PickSpawn reports success with no spawn points at all, so the length check turns
            // that case into a failure here.
            bool ok = PickSpawn(out Vector3 p) && spawnPoints.Length > 0;
            spawnDistance = keep;
            if (!ok) return false;
            e.transform.position = p;
            return true;
        }

        /// <summary>Точка появления — в пределах spawnDistance от игрока, лучше за спиной.</summary>
        bool PickSpawn(out Vector3 point)
        {
            // Takes 24 random samples, repeats allowed. The best free point within range is kept.
            Vector3 playerPos = PlayerTarget.Position;
            Vector3 fwd = PlayerTarget.Find() ? PlayerTarget.Transform.forward : Vector3.forward;
            point = Vector3.zero;
            float best = float.MinValue;
            for (int n = 0; n < 24 && spawnPoints.Length > 0; n++)
            {
                Vector3 c = spawnPoints[Random.Range(0, spawnPoints.Length)];
                float d = Vector3.Distance(new Vector3(c.x, 0, c.z), new Vector3(playerPos.x, 0, playerPos.z));
                if (d < spawnDistance.x || d > spawnDistance.y) continue;
                bool free = true;
                // A point counts as occupied if any enemy stands within about 1.41 units (squared
                // distance 2).
                foreach (var e in Enemy.All) if ((e.transform.position - c).sqrMagnitude < 2f) free = false;
                if (!free) continue;
                // За спиной выгоднее, чем перед.
                float score = -Vector3.Dot((c - playerPos).normalized, fwd) + Random.value * 0.5f;
                if (score > best) { best = score; point = c; }
            }
            // float.MinValue stays only if all 24 samples were rejected.
            if (best > float.MinValue) return true;
            // Fallback point on a circle at the minimum distance. It is only reported as usable
            // when the scene has no spawn points.
            Vector2 r = Random.insideUnitCircle.normalized * spawnDistance.x;
            point = playerPos + new Vector3(r.x, 0, r.y);
            return spawnPoints.Length == 0;
        }

        /// <summary>
        /// Uses the Input System keyboard, which can be null when no keyboard is connected.
        /// </summary>
        static bool RestartPressed()
        {
            var kb = UnityEngine.InputSystem.Keyboard.current;
            return kb != null && (kb.rKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame);
        }

        /// <summary>
        /// timeScale must go back to 1 first, because it may still be 0 from the GameOver pause.
        /// </summary>
        public static void Restart()
        {
            Time.timeScale = 1f;
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        }
    }
}
