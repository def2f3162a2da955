/*
 * Runs the fist-combat state machine for one character: each Tick reads one combat input sample,
 * decides which move to start, and carries the chosen strike through windup, active and recovery,
 * with the heavy strike adding a charging phase that lasts while its button is held. During the
 * active phase, overlap queries in front of the aim point collect damageable targets, and Apply
 * turns each one into a HitInfo and feeds the result into the hit series, fuel, hitstop, camera
 * shake and events. The slam shockwave arrives through the movement component's slam-land event
 * and reuses the same gathering and Apply path. Public properties expose phase, progress and
 * charge so visual layers can follow the state.
 */
using System.Collections.Generic;
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.Events;

namespace Lanlerix.Combat
{
    /// <summary>
    /// Боевая часть Ждана — два кулака.
    ///
    /// Приёмы:
    ///   ЛКМ — серия из трёх ударов; левая, правая, размашистый.
    ///   ЛКМ на дэше — таран: пробивает полукорпус с отбросом, кончается упором.
    ///   ЛКМ в слайде — апперкот с подлётом.
    ///   ПКМ — тяжёлый кулак, с замахом: чем дольше держишь, тем больнее и с отбросом,
    ///   но медленнее бег во время замаха.
    ///   Приземление после граунд-слэма — ударная волна.
    ///
    /// Удар проходит по порядку: замах — активная фаза — отдача. В отдаче приём можно
    /// оборвать следующим ударом — так собирается серия. Проверка попадания — короткая
    /// капсула из глаз вперёд.
    /// </summary>
    [RequireComponent(typeof(ZhdanMovement))]
    [DisallowMultipleComponent]
    [DefaultExecutionOrder(10)]
    public class ZhdanCombat : MonoBehaviour
    {
        [Header("Ссылки (пусто — найдутся сами)")]
        [Tooltip("Откуда и куда бьём — шарнир камеры. Пусто — от тела на высоте глаз, по взгляду тела")]
        public Transform aimSource;

        /// <summary>
        /// Init looks up input, fuel and cameraFx when they are left empty. Without input, Update
        /// never calls Tick. A null fuel or cameraFx is skipped at each use.
        /// </summary>
        public ZhdanInput input;
        public ZhdanFuel fuel;
        public ZhdanCameraFx cameraFx;

        /// <summary>
        /// The same mask drives the overlap queries and the line-of-sight ray, so a layer left out
        /// here can neither be hit nor block a strike.
        /// </summary>
        [Tooltip("Что можно ударить и что закрывает цель")]
        public LayerMask hitMask = ~0;

        [Tooltip("Удар не проходит сквозь стены")]
        public bool requireLineOfSight = true;

        [Header("Комбо — ЛКМ: левой, правой, размашистый")]
        public StrikeSettings light1 = new StrikeSettings
        {
            displayName = "Джеб левой", damage = 10f, windup = 0.04f, active = 0.08f, recovery = 0.16f,
            cancelAfter = 0.04f, range = 2.2f, radius = 0.45f, knockback = 3f, knockUp = 0.5f,
            hitstop = 0.03f, shake = 0.03f,
        };

        public StrikeSettings light2 = new StrikeSettings
        {
            displayName = "Правой", damage = 12f, windup = 0.04f, active = 0.08f, recovery = 0.18f,
            cancelAfter = 0.05f, range = 2.2f, radius = 0.45f, knockback = 4f, knockUp = 0.5f,
            hitstop = 0.035f, shake = 0.035f,
        };

        public StrikeSettings light3 = new StrikeSettings
        {
            displayName = "Размах", damage = 22f, windup = 0.10f, active = 0.10f, recovery = 0.32f,
            cancelAfter = 0.18f, range = 2.4f, radius = 0.6f, knockback = 12f, knockUp = 3f,
            hitstop = 0.07f, shake = 0.08f, lunge = 5f,
        };

        /// <summary>
        /// The window opens only when a light strike's recovery fully runs out. A light press that
        /// cancels a recovery counts as a combo through the running light strike instead.
        /// </summary>
        [Tooltip("Сколько секунд после удара следующий нажим продолжает комбо, а не начинает заново")]
        public float comboResetTime = 0.45f;

        /// <summary>
        /// A press is held in bufferTimer, so a click made during windup or active fires as soon as
        /// CanStartNew allows it.
        /// </summary>
        [Tooltip("Нажатие во время удара запоминается на столько секунд")]
        public float inputBufferTime = 0.2f;

        [Header("Тяжёлый удар — ПКМ: держать — замах, отпустить — удар")]
        [Tooltip("Значения при минимальном замахе")]
        public StrikeSettings heavy = new StrikeSettings
        {
            displayName = "Кувалда", damage = 25f, windup = 0.04f, active = 0.10f, recovery = 0.40f,
            cancelAfter = 0.25f, range = 2.6f, radius = 0.6f, knockback = 8f, knockUp = 2f,
            hitstop = 0.06f, shake = 0.06f, lunge = 4f,
        };

        [Tooltip("Урон при полном замахе")]
        public float heavyMaxDamage = 60f;

        [Tooltip("Отбрасывание при полном замахе, м/с")]
        public float heavyMaxKnockback = 22f;

        [Tooltip("Подброс при полном замахе, м/с")]
        public float heavyMaxKnockUp = 6f;

        [Tooltip("Стоп-кадр при полном замахе, с")]
        public float heavyMaxHitstop = 0.14f;

        [Tooltip("Замах короче этого — удар минимальной силы, с")]
        public float heavyMinChargeTime = 0.1f;

        [Tooltip("Время до полного замаха, с")]
        public float heavyFullChargeTime = 0.9f;

        [Tooltip("Скорость бега во время замаха (доля)")]
        [Range(0.1f, 1f)]
        public float chargeMoveSpeedMultiplier = 0.6f;

        [Header("Таран — ЛКМ во время дэша (или сразу после)")]
        public StrikeSettings dashStrike = new StrikeSettings
        {
            displayName = "Таран", damage = 35f, windup = 0f, active = 0.16f, recovery = 0.15f,
            cancelAfter = 0f, range = 1.6f, radius = 0.9f, knockback = 25f, knockUp = 4f,
            hitstop = 0.10f, shake = 0.12f,
        };

        /// <summary>
        /// With the defaults, the requested lunge is 50 m/s for dashStrike.active = 0.16 s.
        /// </summary>
        [Tooltip("Скорость рывка тарана, м/с (рывок длится dashStrike.active)")]
        public float dashStrikeSpeed = 50f;

        [Tooltip("Сколько секунд после конца дэша ещё можно ударить тараном")]
        public float dashStrikeGrace = 0.12f;

        [Tooltip("На первой же цели рывок останавливается с отдачей")]
        public bool dashStrikeStopsOnHit = true;

        [Tooltip("Отдача назад при попадании тараном, м/с")]
        public float dashStrikeRecoilBack = 6f;

        [Tooltip("Отдача вверх при попадании тараном, м/с")]
        public float dashStrikeRecoilUp = 7f;

        [Tooltip("Сколько зарядов стамины вернуть за попадание тараном")]
        public float dashStrikeStaminaRefund = 0.5f;

        [Header("Апперкот — ЛКМ в слайде")]
        public StrikeSettings uppercut = new StrikeSettings
        {
            displayName = "Апперкот", damage = 25f, windup = 0.03f, active = 0.10f, recovery = 0.25f,
            cancelAfter = 0.10f, range = 2.3f, radius = 0.7f, knockback = 4f, knockUp = 16f,
            hitstop = 0.08f, shake = 0.08f,
        };

        [Tooltip("Подскок героя при апперкоте, м/с (скорость слайда сохраняется)")]
        public float uppercutHop = 9f;

        [Header("Удар оземь — ударная волна от граунд-слэма")]
        public bool slamShockwave = true;
        /// <summary>
        /// Radius and damage grow with fall height and are capped; SlamWaveRadius and OnSlamLand
        /// show the formulas.
        /// </summary>
        public float slamWaveRadius = 3f;

        [Tooltip("Прибавка радиуса за метр падения")]
        public float slamWaveRadiusPerMeter = 0.12f;

        public float slamWaveMaxRadius = 7f;
        public float slamWaveDamage = 15f;

        [Tooltip("Прибавка урона за метр падения")]
        public float slamWaveDamagePerMeter = 1.5f;

        public float slamWaveMaxDamage = 50f;
        public float slamWaveKnockback = 8f;
        public float slamWaveKnockUp = 10f;
        public float slamWaveHitstop = 0.06f;
        public float slamWaveShake = 0.15f;

        [Header("Топливо")]
        [Tooltip("Топлива за единицу нанесённого урона")]
        public float fuelPerDamage = 0.05f;

        [Tooltip("Топлива за убийство")]
        public float fuelPerKill = 20f;

        [Header("Стоп-кадр")]
        public bool hitstopEnabled = true;

        [Tooltip("Стоп-кадр при добивании, с (не короче)")]
        public float killHitstop = 0.09f;

        [Tooltip("Масштаб времени во время стоп-кадра")]
        public float hitstopTimeScale = 0.02f;

        /// <summary>
        /// Hitstop clamps each single request to this length, including the longer kill hitstop.
        /// </summary>
        public float maxHitstop = 0.2f;

        [Header("Серия")]
        [Tooltip("Серия ударов обнуляется, если столько секунд никого не бил")]
        public float seriesTimeout = 2f;

        [Header("События")]
        public UnityEvent<AttackKind> onAttackStart = new UnityEvent<AttackKind>();
        public UnityEvent<AttackKind> onHit = new UnityEvent<AttackKind>();
        public UnityEvent onKill = new UnityEvent();

        /// <summary>Какой приём сейчас идёт, иначе None.</summary>
        public AttackKind CurrentAttack => phase == AttackPhase.Idle ? AttackKind.None : current;

        /// <summary>
        /// phaseTimer counts down from phaseLength, so PhaseProgress goes from 0 at the start of a
        /// phase to 1 at its end.
        /// </summary>
        public AttackPhase Phase => phase;

        public float PhaseProgress
        {
            get
            {
                // Charging sets phaseLength to 0, so progress reads 1 for the whole charge.
                if (phaseLength <= 0f) return 1f;
                return Mathf.Clamp01(1f - phaseTimer / phaseLength);
            }
        }

        /// <summary>Заряд замаха тяжёлого удара, 0..1.</summary>
        public float Charge01
        {
            get
            {
                if (heavyFullChargeTime <= heavyMinChargeTime) return 1f;
                // With defaults 0.1 and 0.9, a charge of 0.5 s gives (0.5 − 0.1) / 0.8 = 0.5, and
                // anything under 0.1 s gives 0.
                return Mathf.Clamp01((chargeTime - heavyMinChargeTime) / (heavyFullChargeTime - heavyMinChargeTime));
            }
        }

        /// <summary>Текущая серия попаданий.</summary>
        public int Series => series;

        /// <summary>
        /// Empty while idle, even though strike still refers to the last strike used.
        /// </summary>
        public string CurrentName => strike == null || phase == AttackPhase.Idle ? "" : strike.displayName;
        public float SlamFlash => slamFlashTimer;

        /// <summary>Последняя точка и направление удара — для вспышки.</summary>
        public Vector3 LastHitPoint { get; private set; }

        public Vector3 LastHitDirection { get; private set; }

        /// <summary>Радиус ударной волны для заданной высоты падения.</summary>
        public float SlamWaveRadius(float height)
        {
            // A 10 m fall gives min(7, 3 + 0.12·10) = 4.2 m. The 7 m cap is reached from about 33
            // m.
            return Mathf.Min(slamWaveMaxRadius, slamWaveRadius + slamWaveRadiusPerMeter * height);
        }

        /// <summary>
        /// current keeps the last kind after the phase returns to Idle; CurrentAttack hides it, but
        /// StartLight and EnterActive read it directly.
        /// </summary>
        AttackKind current = AttackKind.None;
        AttackPhase phase = AttackPhase.Idle;
        float phaseTimer;
        float phaseLength;
        StrikeSettings strike;
        /// <summary>
        /// −1 means "no light step yet", so the next combo press computes (−1 + 1) % 3 = 0 and
        /// starts with the jab.
        /// </summary>
        int lightStep = -1;
        Vector3 attackDir;
        float comboTimer;
        float bufferTimer;
        float chargeTime;
        /// <summary>
        /// Starts far beyond dashStrikeGrace so a press right after spawning is not read as a dash
        /// follow-up.
        /// </summary>
        float sinceDashEnd = 999f;
        float seriesTimer;
        float slamFlashTimer;
        /// <summary>
        /// Cleared when a charge starts and set again only when the heavy button is seen released,
        /// so one hold gives one heavy strike.
        /// </summary>
        bool heavyArmed = true;
        /// <summary>
        /// Set by Apply when a hit deals damage. Begin clears it, and DashStrikeHitCheck reads it
        /// to stop the ram.
        /// </summary>
        bool strikeLanded;

        ZhdanMovement movement;
        bool initialized;
        /// <summary>
        /// Targets already struck by the current attack. Begin clears it, so each attack hits each
        /// target at most once.
        /// </summary>
        readonly HashSet<IDamageable> hitThisAttack = new HashSet<IDamageable>();
        readonly List<IDamageable> targetBuffer = new List<IDamageable>();
        readonly List<Vector3> pointBuffer = new List<Vector3>();
        /// <summary>
        /// Static, so every instance shares this buffer. Overlaps beyond 64 colliders are not
        /// returned.
        /// </summary>
        static readonly Collider[] overlapBuffer = new Collider[64];

        int series;
        /// <summary>
        /// Measured in unscaled time because Time.timeScale is slowed while hitstop runs.
        /// </summary>
        float hitstopUntil;
        bool hitstopActive;

        void Awake() { Init(); }

        /// <summary>Идемпотентная инициализация (тесты зовут сами).</summary>
        public void Init()
        {
            // Tick also calls Init, so tests can drive the component without Awake. The flag keeps
            // the slam-land listener from being added twice.
            if (initialized) return;
            initialized = true;
            movement = GetComponent<ZhdanMovement>();
            movement.Init();
            if (input == null) input = GetComponent<ZhdanInput>();
            if (fuel == null) fuel = GetComponent<ZhdanFuel>();
            if (cameraFx == null) cameraFx = GetComponentInChildren<ZhdanCameraFx>();
            movement.onSlamLand.AddListener(OnSlamLand);
        }

        void OnDestroy()
        {
            if (movement != null) movement.onSlamLand.RemoveListener(OnSlamLand);
            // Restores normal time if the object is destroyed while hitstop is running.
            if (hitstopActive) Time.timeScale = 1f;
        }

        void OnDisable()
        {
            // Restores normal time and run speed, so disabling mid-hitstop or mid-charge leaves
            // neither the world slowed nor the character slowed.
            if (hitstopActive) { Time.timeScale = 1f; hitstopActive = false; }
            if (movement != null) movement.speedMultiplier = 1f;
        }

        void Update()
        {
            // Checked against unscaled time because scaled time barely advances at
            // hitstopTimeScale.
            if (hitstopActive && Time.unscaledTime >= hitstopUntil)
            {
                Time.timeScale = 1f;
                hitstopActive = false;
            }
            // Time.deltaTime is scaled, so during hitstop the strike timers nearly freeze together
            // with the world.
            if (input != null) Tick(input.ReadCombat(), Time.deltaTime);
        }

        /// <summary>Один шаг автомата. Время берётся из <paramref name="dt"/> — тестам нужно контролируемое.</summary>
        public void Tick(CombatInput inp, float dt)
        {
            Init();
            if (dt <= 0f) return;

            // таран продолжается даже после конца дэша — пока идёт его рывок
            bool taranActive = current == AttackKind.DashStrike && phase != AttackPhase.Idle;
            // While a ram's lunge runs, the dash does not refresh the grace timer. StartDashStrike
            // sets it to 999, and it only grows until the ram ends.
            if (movement.IsDashing && !taranActive) sinceDashEnd = 0f;
            else sinceDashEnd += dt;

            bufferTimer -= dt;
            comboTimer -= dt;
            slamFlashTimer -= dt;
            seriesTimer -= dt;
            // The series resets on the tick its countdown reaches zero.
            if (seriesTimer <= 0f) series = 0;
            if (inp.attackPressed) bufferTimer = inputBufferTime;
            // отпустил тяжёлый — можно замахиваться снова (нажатие во время удара запоминается в буфере)
            if (!inp.heavyHeld) heavyArmed = true;

            // AdvancePhase has no Charging case. Charging only accumulates time here, until
            // release hands off to ReleaseHeavy, which starts the windup.
            if (phase == AttackPhase.Charging)
            {
                chargeTime += dt;
                movement.speedMultiplier = chargeMoveSpeedMultiplier;
                if (!inp.heavyHeld)
                {
                    movement.speedMultiplier = 1f;
                    // Begin puts the heavy into windup on this same tick. The windup then loses dt
                    // in AdvancePhase below: 0.04 s becomes 0.024 s at dt = 0.016.
                    ReleaseHeavy();
                }
                bufferTimer = 0f; // пока замахиваемся, обычные удары не запускаются
            }
            else if (inp.heavyHeld && heavyArmed && CanStartNew())
            {
                heavyArmed = false; // ждём отпускания ПКМ
                current = AttackKind.Heavy;
                strike = heavy;
                phase = AttackPhase.Charging;
                // phaseLength 0 makes PhaseProgress read 1 while charging.
                phaseTimer = phaseLength = 0f;
                chargeTime = 0f;
                bufferTimer = 0f;
                movement.speedMultiplier = chargeMoveSpeedMultiplier;
            }

            if (bufferTimer > 0f && CanStartNew())
            {
                bufferTimer = 0f;
                // Priority is ram (during a dash or up to dashStrikeGrace after it), then uppercut
                // while sliding, then the light combo.
                if (movement.IsDashing || sinceDashEnd <= dashStrikeGrace) StartDashStrike();
                else if (movement.IsSliding) StartUppercut();
                else StartLight();
            }

            // Runs after any start on this tick, so a strike begun now already loses dt from its
            // first phase.
            AdvancePhase(dt);
        }

        /// <summary>Можно сейчас начать новый приём: простой или отдача, дающая отмену.</summary>
        bool CanStartNew()
        {
            if (phase == AttackPhase.Idle) return true;
            if (phase != AttackPhase.Recovery || strike == null) return false;
            // Elapsed recovery time must reach cancelAfter. For light1 (recovery 0.16, cancelAfter
            // 0.04), a new strike can start after 0.04 s, leaving 0.12 s unused.
            return phaseLength - phaseTimer >= strike.cancelAfter;
        }

        void AdvancePhase(float dt)
        {
            switch (phase)
            {
                case AttackPhase.Windup:
                    phaseTimer -= dt;
                    if (phaseTimer <= 0f) EnterActive();
                    break;

                case AttackPhase.Active:
                    // The hit check runs before the timer drops, so even an active phase shorter
                    // than one frame checks once.
                    if (current == AttackKind.DashStrike) DashStrikeHitCheck();
                    else HitCheck();
                    phaseTimer -= dt;
                    // The ram's active phase also ends as soon as movement no longer reports a
                    // dash.
                    bool taranDone = current == AttackKind.DashStrike && !movement.IsDashing;
                    // DashStrikeHitCheck may already have entered recovery. Re-checking the phase
                    // keeps the recovery timer from being set a second time.
                    if (phase == AttackPhase.Active && (phaseTimer <= 0f || taranDone)) EnterRecovery();
                    break;

                case AttackPhase.Recovery:
                    phaseTimer -= dt;
                    if (phaseTimer <= 0f)
                    {
                        phase = AttackPhase.Idle;
                        // Only a light strike that finished its recovery opens the combo window.
                        if (IsLight(current)) comboTimer = comboResetTime;
                    }
                    break;
            }
        }

        void StartLight()
        {
            // && binds tighter than ||, so this is true when a light strike is still running, or
            // when the window after one is open.
            bool inCombo = IsLight(current) && phase != AttackPhase.Idle || comboTimer > 0f;
            // The step cycles 0, 1, 2, 0: after the sweeping third hit, the next combo press is a
            // jab again.
            lightStep = inCombo ? (lightStep + 1) % 3 : 0;
            comboTimer = 0f;
            StrikeSettings s = lightStep == 0 ? light1 : lightStep == 1 ? light2 : light3;
            Begin(lightStep == 0 ? AttackKind.Light1 : lightStep == 1 ? AttackKind.Light2 : AttackKind.Light3,
                s, AimDirection);
        }

        void ReleaseHeavy()
        {
            float k = Charge01;
            StrikeSettings s = heavy.Clone();
            // At k = 0.5 with defaults: damage 42.5, knockback 15, knockUp 4, hitstop 0.10, and
            // shake 0.06 × 1.5 = 0.09.
            s.damage = Mathf.Lerp(heavy.damage, heavyMaxDamage, k);
            s.knockback = Mathf.Lerp(heavy.knockback, heavyMaxKnockback, k);
            s.knockUp = Mathf.Lerp(heavy.knockUp, heavyMaxKnockUp, k);
            s.hitstop = Mathf.Lerp(heavy.hitstop, heavyMaxHitstop, k);
            s.shake = heavy.shake * (1f + k);
            // Ends any combo chain so the next light press starts from the jab.
            lightStep = -1;
            Begin(AttackKind.Heavy, s, AimDirection);
        }

        void StartDashStrike()
        {
            // The ram follows the dash direction if still dashing; in the grace period it uses the
            // flattened aim. A near-zero result falls back to the body's forward.
            Vector3 dir = movement.IsDashing ? movement.DashDirection : Flat(AimDirection);
            if (dir.sqrMagnitude < 0.0001f) dir = movement.Forward;
            dir.Normalize();
            sinceDashEnd = 999f; // таран «поедал» дэш — пока идёт его рывок, второй не запускаем
            lightStep = -1;
            // The lunge lasts exactly the active time, matching the ram's hit window.
            movement.Lunge(dir, dashStrikeSpeed, dashStrike.active);
            Begin(AttackKind.DashStrike, dashStrike, dir);
        }

        void StartUppercut()
        {
            Vector3 forward = Flat(movement.Velocity);
            // Horizontal speed above 0.1 m/s (squared 0.01) sets the direction; slower, the
            // flattened aim is used.
            Vector3 dir = forward.sqrMagnitude > 0.01f ? forward.normalized : Flat(AimDirection).normalized;
            lightStep = -1;
            // An upward impulse only, so the slide's horizontal speed stays.
            movement.AddImpulse(Vector3.up * uppercutHop);
            Begin(AttackKind.Uppercut, uppercut, dir);
        }

        void Begin(AttackKind kind, StrikeSettings s, Vector3 dir)
        {
            current = kind;
            strike = s;
            attackDir = dir.normalized;
            hitThisAttack.Clear();
            strikeLanded = false;

            // The lunge pushes only horizontally along the strike direction.
            if (s.lunge > 0f) movement.AddImpulse(Flat(attackDir).normalized * s.lunge);
            onAttackStart.Invoke(kind);

            if (cameraFx != null)
            {
                // Light1 tilts the camera punch to one side, Light2 to the other, and every other
                // kind gets no side tilt.
                float side = kind == AttackKind.Light1 ? 1f : kind == AttackKind.Light2 ? -1f : 0f;
                cameraFx.Punch(new Vector3(-1.5f, 0f, side));
            }

            if (s.windup > 0f)
            {
                phase = AttackPhase.Windup;
                phaseTimer = phaseLength = s.windup;
            }
            else
            {
                // A zero windup, as the ram has, goes straight to active on the same call.
                EnterActive();
            }
        }

        void EnterActive()
        {
            phase = AttackPhase.Active;
            // The floor keeps phaseLength positive, so PhaseProgress never divides by zero and a
            // zero-length phase ends on the next tick.
            phaseTimer = phaseLength = Mathf.Max(0.0001f, strike.active);
            // по взгляду могли повернуть — направление удара пересчитывается; таран и апперкот
            // остаются направлены как вырывались
            if (current != AttackKind.DashStrike && current != AttackKind.Uppercut)
                attackDir = AimDirection;
        }

        void EnterRecovery()
        {
            phase = AttackPhase.Recovery;
            // Same floor as the active phase: a zero recovery still lasts one tick.
            phaseTimer = phaseLength = Mathf.Max(0.0001f, strike.recovery);
        }

        /// <summary>Проверка попадания обычного удара — короткая капсула из глаз вперёд.</summary>
        void HitCheck()
        {
            Vector3 origin = AimOrigin;
            // Other strikes read the live aim every tick, so turning during the active phase
            // sweeps the capsule. The uppercut keeps its launch direction.
            Vector3 dir = current == AttackKind.Uppercut ? attackDir : AimDirection;
            GatherCapsule(origin, dir, strike.range, strike.radius);
            Vector3 kbDir = current == AttackKind.Uppercut ? Flat(attackDir).normalized : dir;
            for (int i = 0; i < targetBuffer.Count; i++)
            {
                // Knockback is the push along the direction plus a lift: for light1, 3 m/s along
                // the aim and 0.5 m/s up.
                Apply(targetBuffer[i], pointBuffer[i], dir,
                    kbDir * strike.knockback + Vector3.up * strike.knockUp, strike.damage, strike);
            }
        }

        /// <summary>Таран: капсула от середины корпуса по направлению рывка.</summary>
        void DashStrikeHitCheck()
        {
            // The capsule starts at 55% of the current body height instead of at the eyes.
            Vector3 origin = transform.position + Vector3.up * (movement.CurrentHeight * 0.55f);
            GatherCapsule(origin, attackDir, strike.range, strike.radius);
            for (int i = 0; i < targetBuffer.Count; i++)
            {
                Apply(targetBuffer[i], pointBuffer[i], attackDir,
                    attackDir * strike.knockback + Vector3.up * strike.knockUp, strike.damage, strike);
                // The first damaging hit stops the ram. Targets later in the buffer are left unhit
                // for this tick.
                if (strikeLanded && dashStrikeStopsOnHit)
                {
                    // упёрся — гасим рывок отдачей назад и вверх
                    movement.SetVelocity(-attackDir * dashStrikeRecoilBack + Vector3.up * dashStrikeRecoilUp);
                    movement.RefundStamina(dashStrikeStaminaRefund);
                    EnterRecovery();
                    return;
                }
            }
        }

        /// <summary>Удар оземь: ударная волна вокруг места приземления.</summary>
        void OnSlamLand(float height)
        {
            if (!slamShockwave) return;
            // The 0.25 s flash timer is what the fists view reads to drop both hands.
            slamFlashTimer = 0.25f;
            onAttackStart.Invoke(AttackKind.SlamWave);
            float r = SlamWaveRadius(height);
            // A 10 m fall gives min(50, 15 + 1.5·10) = 30 damage. The cap is reached from about 23
            // m.
            float dmg = Mathf.Min(slamWaveMaxDamage, slamWaveDamage + slamWaveDamagePerMeter * height);
            Vector3 c = transform.position + Vector3.up * 0.5f;
            if (cameraFx != null) cameraFx.AddShake(slamWaveShake);

            // Only hitstop and shake are read from these settings. Damage and knockback are passed
            // to Apply directly.
            var wave = new StrikeSettings
            {
                displayName = "Удар оземь", hitstop = slamWaveHitstop, shake = slamWaveShake,
            };
            // The running attack's hits are kept aside, so it does not hit them again after the wave.
            var running = new List<IDamageable>(hitThisAttack);
            // Cleared so that targets the running attack already struck can still be caught by the
            // wave.
            hitThisAttack.Clear();
            int n = Physics.OverlapSphereNonAlloc(c, r, overlapBuffer, hitMask, QueryTriggerInteraction.Ignore);
            GatherFromColliders(n, c);
            AttackKind old = current;
            // Apply stamps current into HitInfo.kind and onHit, which is why it is swapped for the
            // loop and restored afterwards.
            current = AttackKind.SlamWave; // попадания числятся за волной
            for (int i = 0; i < targetBuffer.Count; i++)
            {
                Vector3 d = Flat(pointBuffer[i] - transform.position);
                // Knockback is radial and horizontal from the character. A target point directly
                // above falls back to the body's forward.
                d = d.sqrMagnitude > 0.0001f ? d.normalized : movement.Forward;
                Apply(targetBuffer[i], pointBuffer[i], d, d * slamWaveKnockback + Vector3.up * slamWaveKnockUp,
                    dmg, wave);
            }
            current = old;
            hitThisAttack.Clear();
            hitThisAttack.UnionWith(running);
        }

        void GatherCapsule(Vector3 origin, Vector3 dir, float range, float radius)
        {
            // The segment is pulled in by the radius so the capsule reaches from the origin to
            // range. Light1 (2.2, 0.45) gives ends at 0.45 and 1.75; the ram (1.6, 0.9) collapses
            // to one point at 0.8, a sphere reaching 1.7.
            Vector3 a = origin + dir * Mathf.Min(radius, range * 0.5f);
            Vector3 b = origin + dir * Mathf.Max(range - radius, range * 0.5f);
            int n = Physics.OverlapCapsuleNonAlloc(a, b, radius, overlapBuffer, hitMask, QueryTriggerInteraction.Ignore);
            GatherFromColliders(n, origin);
        }

        void GatherFromColliders(int n, Vector3 origin)
        {
            targetBuffer.Clear();
            pointBuffer.Clear();
            for (int i = 0; i < n; i++)
            {
                Collider col = overlapBuffer[i];
                // Skips the character's own colliders.
                if (col == null || col.transform.IsChildOf(transform)) continue;
                var d = col.GetComponentInParent<IDamageable>();
                // Skips non-damageable or dead owners, targets already hit by this attack, and
                // second colliders of a target already gathered. pointBuffer stays index-matched
                // with targetBuffer.
                if (d == null || !d.IsAlive || hitThisAttack.Contains(d) || targetBuffer.Contains(d)) continue;
                // The nearest point on the collider's axis-aligned bounds becomes the hit point
                // and the line-of-sight goal.
                Vector3 point = col.bounds.ClosestPoint(origin);
                if (requireLineOfSight && Blocked(origin, point, d)) continue;
                targetBuffer.Add(d);
                pointBuffer.Add(point);
            }
        }

        bool Blocked(Vector3 from, Vector3 to, IDamageable target)
        {
            Vector3 delta = to - from;
            float dist = delta.magnitude;
            // Points closer than 5 cm count as visible.
            if (dist < 0.05f) return false;
            if (Physics.Raycast(from, delta / dist, out RaycastHit hit, dist, hitMask, QueryTriggerInteraction.Ignore))
            {
                // A first hit on the character's own collider counts as not blocked, without
                // casting further.
                if (hit.collider.transform.IsChildOf(transform)) return false;
                // Only the first hit is checked: it blocks unless it belongs to the target itself.
                return hit.collider.GetComponentInParent<IDamageable>() != target;
            }
            return false;
        }

        void Apply(IDamageable target, Vector3 point, Vector3 dir, Vector3 knockback, float damage, StrikeSettings s)
        {
            // Marked before TakeHit, so a target that takes no damage is still not struck again by
            // this attack.
            hitThisAttack.Add(target);
            var info = new HitInfo
            {
                damage = damage,
                point = point,
                direction = dir,
                knockback = knockback,
                kind = current,
                attacker = gameObject,
            };
            HitResult res = target.TakeHit(info);
            // A zero-damage result adds no series, fuel, hitstop, shake or onHit.
            if (res.damageDealt <= 0f) return;

            strikeLanded = true;
            series++;
            seriesTimer = seriesTimeout;
            // 42.5 damage at 0.05 gives 2.125 fuel. A kill adds fuelPerKill on top.
            if (fuel != null) fuel.Add(res.damageDealt * fuelPerDamage);
            Hitstop(s.hitstop);
            if (cameraFx != null) cameraFx.AddShake(s.shake);
            LastHitPoint = point;
            LastHitDirection = dir;
            onHit.Invoke(current);

            if (res.killed)
            {
                if (fuel != null) fuel.Add(fuelPerKill);
                // The kill hitstop is the longer of 1.8× the strike's hitstop and killHitstop: for
                // light1, 0.054 gives way to 0.09. Hitstop then caps the result at maxHitstop.
                Hitstop(Mathf.Max(s.hitstop * 1.8f, killHitstop));
                if (cameraFx != null) cameraFx.AddShake(s.shake + 0.04f);
                onKill.Invoke();
            }
        }

        void Hitstop(float seconds)
        {
            // Outside play mode, such as in edit-mode tests, the time scale is left untouched.
            if (!hitstopEnabled || seconds <= 0f || !Application.isPlaying) return;
            // Overlapping hitstops extend the end time and never shorten it.
            hitstopUntil = Mathf.Max(hitstopUntil, Time.unscaledTime + Mathf.Min(seconds, maxHitstop));
            Time.timeScale = hitstopTimeScale;
            hitstopActive = true;
        }

        /// <summary>Откуда бьём: шарнир камеры или, без него, глаза по взгляду тела.</summary>
        Vector3 AimOrigin
        {
            get
            {
                if (aimSource != null) return aimSource.position;
                // Without aimSource, the eyes sit 0.18 m below the top of the current body height.
                return transform.position + Vector3.up * (movement.CurrentHeight - 0.18f);
            }
        }

        Vector3 AimDirection => aimSource != null ? aimSource.forward : transform.forward;

        static bool IsLight(AttackKind k) => k == AttackKind.Light1 || k == AttackKind.Light2 || k == AttackKind.Light3;

        /// <summary>
        /// Drops the vertical part; callers normalize and guard against a near-zero result
        /// themselves.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
    }
}
