/*
 * Simulates a first-person character on a Unity CharacterController. Each Update passes the input
 * read from a ZhdanInput to Simulate. Simulate clamps the time step, ticks the timers, regenerates
 * stamina and lets a dash or slam start. It then runs exactly one velocity mode (dash, slam,
 * slide, ground or air), tries a buffered jump, applies gravity, moves the controller and settles
 * landing and slide state in PostMove. Velocity, the grounded and mode flags and the timers are
 * fields shared by all these steps, so their order inside Simulate matters. Public methods let
 * other systems overwrite that state between frames, and UnityEvents report jumps, dashes, slides,
 * slams and landings.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Lanlerix.Movement
{
    /// <summary>
    /// Движение героя «в стиле ULTRAKILL» на CharacterController.
    /// Тяжёлая гравитация, инерция, раздельный бег и инерционный контроль в воздухе, дэш с зарядами
    /// стамины, слайд, граунд-слэм и прыжки от стен.
    /// Для боевых систем: Lunge, RefundStamina, IsInvulnerable, SlamBounceTimeLeft, AddImpulse/SetVelocity, Teleport
    /// и события (onSlamLand получает высоту падения).
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    [DisallowMultipleComponent]
    public class ZhdanMovement : MonoBehaviour
    {
        // ------------------------------------------------------------------ настройки

        [Header("Ввод (пусто — возьмётся с этого же объекта)")]
        public ZhdanInput input;

        [Header("Бег")]
        [Tooltip("Максимальная скорость бега, м/с")]
        public float runSpeed = 12f;
        /// <summary>
        /// Used as the MoveTowards step whenever there is input and speed is within the cap; from a
        /// standstill, 12 m/s is reached in 12/120 = 0.1 s.
        /// </summary>
        [Tooltip("Разгон на земле до runSpeed, м/с²")]
        public float groundAcceleration = 120f;
        [Tooltip("Торможение на земле без ввода, м/с²")]
        public float groundDeceleration = 90f;
        /// <summary>
        /// Chosen whenever horizontal speed exceeds runSpeed·speedMultiplier by more than 0.01,
        /// with or without input; from 30 m/s it takes (30−12)/45 = 0.4 s to fall back to 12.
        /// </summary>
        [Tooltip("Как быстро на земле гасится скорость сверх runSpeed (после слайд-прыжка), м/с²")]
        public float groundOverspeedDeceleration = 45f;

        [Header("Воздух")]
        [Tooltip("Контроль в воздухе: как быстро вектор скорости поворачивается к вводу, м/с². Больше — резче")]
        public float airAcceleration = 70f;
        [Tooltip("Торможение в воздухе без ввода, м/с². 0 — инерция полностью сохраняется")]
        public float airNoInputDrag;
        /// <summary>
        /// Compared against runSpeed alone, without speedMultiplier.
        /// </summary>
        [Tooltip("Потеря скорости сверх runSpeed в воздухе, м/с². 0 — разгон от слайда держится до приземления")]
        public float airOverspeedDecay = 1.5f;
        /// <summary>
        /// Also drives slide acceleration on slopes, scaled by slideSlopeFactor.
        /// </summary>
        [Tooltip("Гравитация, м/с² (в ULTRAKILL заметно сильнее земной)")]
        public float gravity = 40f;
        [Tooltip("Предельная скорость падения, м/с")]
        public float maxFallSpeed = 70f;

        [Header("Прыжок")]
        [Tooltip("Вертикальная скорость прыжка, м/с. Высота ≈ v²/(2·gravity)")]
        public float jumpSpeed = 15f;
        /// <summary>
        /// Refilled on every grounded step in PostMove, so it only counts down after leaving the
        /// ground.
        /// </summary>
        [Tooltip("Койот-тайм: сколько секунд после схода с края ещё можно прыгнуть")]
        public float coyoteTime = 0.12f;
        [Tooltip("Буфер прыжка: нажатие за столько секунд до приземления всё равно сработает")]
        public float jumpBufferTime = 0.15f;

        [Header("Дэш и стамина")]
        [Tooltip("Количество зарядов стамины")]
        [Min(1f)]
        public int staminaCharges = 3;
        [Tooltip("Восстановление, зарядов в секунду")]
        public float staminaRegenPerSecond = 0.9f;
        /// <summary>
        /// A dash needs stamina ≥ this; regeneration is paused while dashing, so at 0.9 per second
        /// one charge returns in about 1.1 s.
        /// </summary>
        [Tooltip("Сколько зарядов стоит один дэш")]
        public float dashCost = 1f;
        [Tooltip("Скорость дэша, м/с (дэш всегда горизонтальный)")]
        public float dashSpeed = 45f;
        [Tooltip("Длительность дэша, с")]
        public float dashDuration = 0.18f;
        /// <summary>
        /// Exit speed is min(currentDashSpeed, dashExitSpeed), so a slower Lunge keeps its own
        /// speed on exit.
        /// </summary>
        [Tooltip("Горизонтальная скорость, которая остаётся после дэша, м/с")]
        public float dashExitSpeed = 14f;
        /// <summary>
        /// Set only by TryStartDash; Lunge grants no invulnerability.
        /// </summary>
        [Tooltip("Окно неуязвимости от начала дэша, с (читать через IsInvulnerable)")]
        public float dashInvulnerability = 0.2f;
        [Tooltip("Дэш прерывает граунд-слэм")]
        public bool dashCancelsSlam = true;

        [Header("Дэш-прыжок (прыжок с земли во время дэша)")]
        public bool allowDashJump = true;
        [Tooltip("Горизонтальная скорость после дэш-прыжка, м/с")]
        public float dashJumpSpeed = 30f;
        [Tooltip("Доп. стоимость дэш-прыжка в зарядах. Не хватает — обычный прыжок")]
        public float dashJumpExtraCost = 1f;

        [Header("Слайд")]
        [Tooltip("Минимальная скорость слайда, м/с — даже со стойки")]
        public float slideMinSpeed = 20f;
        [Tooltip("Прибавка к текущей скорости при входе в слайд, м/с")]
        public float slideStartBoost = 4f;
        [Tooltip("Потолок скорости слайда, м/с")]
        public float slideMaxSpeed = 42f;
        [Tooltip("Трение слайда на ровном, м/с². 0 — едет бесконечно, пока зажата кнопка")]
        public float slideFriction;
        [Tooltip("Множитель разгона на спуске / торможения на подъёме (доля гравитации)")]
        public float slideSlopeFactor = 1.2f;
        [Tooltip("Поворот слайда клавишами A/D, град/с")]
        public float slideSteering = 70f;
        /// <summary>
        /// A slide below this speed stops only if CanStand passes; under a low ceiling the speed is
        /// held at this value instead.
        /// </summary>
        [Tooltip("Ниже этой скорости слайд заканчивается, м/с")]
        public float slideStopSpeed = 5f;
        /// <summary>
        /// SetHeight raises it to at least 2·radius + 0.01 so the capsule stays valid.
        /// </summary>
        [Tooltip("Рост хитбокса в слайде, м")]
        public float slideHeight = 0.9f;
        [Tooltip("Если кнопка слайда зажата при приземлении — сразу уехать в слайд")]
        public bool slideOnLandingIfHeld = true;
        [Tooltip("Множитель горизонтальной скорости при прыжке из слайда")]
        public float slideJumpSpeedMultiplier = 1f;

        [Header("Граунд-слэм (слайд в воздухе)")]
        [Tooltip("Скорость удара вниз, м/с")]
        public float slamSpeed = 90f;
        [Tooltip("Слэм не начинается, если до земли меньше этого, м")]
        public float slamMinHeight = 0.8f;
        [Tooltip("Окно после приземления слэма, в которое прыжок даёт отскок, с")]
        public float slamBounceWindow = 0.25f;
        [Tooltip("Базовая вертикальная скорость отскока, м/с")]
        public float slamBounceBaseSpeed = 20f;
        /// <summary>
        /// Bounce speed is base + perMeter·fall, clamped to [base, max]: a 25 m fall gives 20 +
        /// 0.4·25 = 30 m/s, and the 36 m/s cap is reached at 40 m.
        /// </summary>
        [Tooltip("Прибавка к отскоку за каждый метр падения в слэме, м/с")]
        public float slamBounceSpeedPerMeter = 0.4f;
        [Tooltip("Потолок скорости отскока, м/с")]
        public float slamBounceMaxSpeed = 36f;

        [Header("Стены")]
        [Tooltip("Прыжков от стен до следующего приземления")]
        [Min(0f)]
        public int maxWallJumps = 3;
        /// <summary>
        /// Added to the gap between the capsule radius and the 0.9-radius cast sphere, so it is
        /// measured roughly from the capsule surface.
        /// </summary>
        [Tooltip("На каком расстоянии от стены ещё можно оттолкнуться, м")]
        public float wallCheckDistance = 0.4f;
        [Tooltip("Вертикальная скорость прыжка от стены, м/с")]
        public float wallJumpUpSpeed = 14f;
        [Tooltip("Скорость отталкивания от стены, м/с")]
        public float wallJumpAwaySpeed = 13f;
        [Tooltip("Какая доля скорости вдоль стены сохраняется при прыжке")]
        [Range(0f, 1f)]
        public float wallJumpKeepMomentum = 0.6f;
        [Tooltip("Медленное сползание, если в воздухе давить в стену")]
        public bool wallSlide = true;
        [Tooltip("Скорость сползания по стене, м/с")]
        public float wallSlideMaxFallSpeed = 5f;
        /// <summary>
        /// Shared by OnControllerColliderHit and FindWall; 0.35 accepts surfaces tilted more than
        /// about 69.5° from horizontal.
        /// </summary>
        [Tooltip("Поверхность считается стеной, если |normal.y| меньше этого")]
        [Range(0f, 0.9f)]
        public float wallMaxNormalY = 0.35f;

        [Header("Хитбокс и земля")]
        [Tooltip("Рост стоя, м (высота капсулы CharacterController)")]
        public float standingHeight = 1.8f;
        [Tooltip("Прижимная скорость к земле, м/с — чтобы не подпрыгивать на неровностях")]
        public float groundStickSpeed = 3f;
        /// <summary>
        /// Snapping is tried only if the character was grounded on the previous step and is not
        /// slamming.
        /// </summary>
        [Tooltip("Прилипание к земле при сбегании со склонов/ступенек, м")]
        public float groundSnapDistance = 0.5f;
        [Tooltip("С чем сталкивается герой (земля, стены, потолки)")]
        public LayerMask collisionMask = ~0;
        /// <summary>
        /// Longer frames are not split into substeps; only this much time is simulated, so motion
        /// slows during lag instead of tunnelling.
        /// </summary>
        [Tooltip("Максимальный шаг симуляции, с (защита от провалов при лагах)")]
        public float maxStep = 0.05f;

        [Header("События (звуки, VFX, ударная волна слэма)")]
        public UnityEvent onJump = new UnityEvent();
        public UnityEvent onWallJump = new UnityEvent();
        public UnityEvent onDash = new UnityEvent();
        public UnityEvent onSlideStart = new UnityEvent();
        public UnityEvent onSlideStop = new UnityEvent();
        public UnityEvent onSlamStart = new UnityEvent();
        [Tooltip("Аргумент — высота падения в слэме, м")]
        public UnityEvent<float> onSlamLand = new UnityEvent<float>();
        [Tooltip("Аргумент — скорость удара о землю, м/с")]
        public UnityEvent<float> onLand = new UnityEvent<float>();

        // ------------------------------------------------------------------ состояние (чтение)

        public Vector3 Velocity => velocity;
        /// <summary>
        /// Ignores the vertical component.
        /// </summary>
        public float HorizontalSpeed => Flat(velocity).magnitude;
        public bool IsGrounded => grounded;
        public bool IsSliding => isSliding;
        public bool IsDashing => isDashing;
        public bool IsSlamming => isSlamming;
        public bool IsWallSliding => isWallSliding;
        public bool IsInvulnerable => invulnTimer > 0f;
        /// <summary>Доступный дэш (нецелое допустимо — регенерация)</summary>
        public float Stamina => stamina;
        public int WallJumpsLeft => wallJumpsLeft;
        /// <summary>Текущая высота капсулы</summary>
        public float CurrentHeight => controller != null ? controller.height : standingHeight;
        /// <summary>Секунд до потери усиленного отскока после слэма (0 — обычный прыжок)</summary>
        public float SlamBounceTimeLeft => Mathf.Max(0f, slamBounceTimer);
        /// <summary>Направление последнего дэша или рывка</summary>
        public Vector3 DashDirection => dashDir;
        /// <summary>Горизонтальный вектор «вперёд героя»</summary>
        public Vector3 Forward => FlatForward;

        /// <summary>
        /// Flags are checked by priority: dash, slam, slide, airborne, grounded, so a dash in the
        /// air reports Dashing.
        /// </summary>
        public MoveState State
        {
            get
            {
                if (isDashing) return MoveState.Dashing;
                if (isSlamming) return MoveState.Slamming;
                if (isSliding) return MoveState.Sliding;
                if (!grounded) return MoveState.Airborne;
                return MoveState.Grounded;
            }
        }

        // ------------------------------------------------------------------ состояние (внутреннее)

        private CharacterController controller;
        /// <summary>
        /// Lets Init run once no matter whether Awake or a public method calls it first.
        /// </summary>
        private bool initialized;

        private Vector3 velocity;
        /// <summary>
        /// Reset to up whenever the character is not grounded after a move.
        /// </summary>
        private Vector3 groundNormal = Vector3.up;
        /// <summary>
        /// wasGrounded is captured in MoveController before the new ground probe; a change from
        /// false to true marks a landing.
        /// </summary>
        private bool grounded, wasGrounded;
        private bool isSliding, isDashing, isSlamming, isWallSliding;
        /// <summary>
        /// The next three flags last one step and are cleared at the start of Simulate;
        /// jumpedThisFrame skips the ground probe after a jump so the jump is not re-grounded, and
        /// blocks starting a slide.
        /// </summary>
        private bool jumpedThisFrame;
        private bool justLanded;
        /// <summary>
        /// Lets a held slide button start a slide right after a dash ends.
        /// </summary>
        private bool justEndedDash;

        private float stamina;
        private int wallJumpsLeft;
        private float coyoteTimer, jumpBufferTimer;
        private float dashTimer;
        private float invulnTimer;
        /// <summary>
        /// slamBounceTimer may be negative; only positive values enable the bounce jump.
        /// </summary>
        private float slamBounceTimer, slamBounceSpeed;
        private float slamStartY;

        private Vector3 dashDir, slideDir;
        /// <summary>
        /// currentDashSpeed is dashSpeed for a dash or the caller's speed for a Lunge.
        /// </summary>
        private float slideSpeed, currentDashSpeed;

        [System.NonSerialized]
        public float speedMultiplier = 1f;

        /// <summary>
        /// Filled by OnControllerColliderHit during controller.Move; hits beyond eight in one move
        /// are dropped.
        /// </summary>
        private readonly Vector3[] sideHits = new Vector3[8];
        private int sideHitCount;
        private float lastImpactSpeed;

        /// <summary>
        /// Static, so every instance shares it; CanStand reads it right after filling it, and
        /// overlaps beyond 16 are not seen.
        /// </summary>
        private static readonly Collider[] overlapBuffer = new Collider[16];

        // ------------------------------------------------------------------ жизненный цикл

        void Awake()
        {
            // Other components may call the public methods before this runs, which is why each of
            // them calls Init too.
            Init();
        }

        void Update()
        {
            // Without an input source nothing moves here, though Simulate can still be driven from
            // outside.
            if (input == null) return;
            Simulate(input.ReadMovement(), Time.deltaTime);
        }

        public void Init()
        {
            if (initialized) return;
            controller = GetComponent<CharacterController>();
            // Falls back to a ZhdanInput on the same object; if there is none, input stays null
            // and Update does nothing.
            if (input == null) input = GetComponent<ZhdanInput>();
            // Also re-centres the capsule so its bottom sits at the transform position.
            SetHeight(standingHeight);
            stamina = staminaCharges;
            wallJumpsLeft = maxWallJumps;
            initialized = true;
        }

        // ------------------------------------------------------------------ API

        /// <summary>Перенос героя в точку с поворотом и полным сбросом состояния движения</summary>
        public void Teleport(Vector3 position, float yaw)
        {
            Init();
            // The controller is disabled while the transform is set; an enabled
            // CharacterController can override a direct position change.
            controller.enabled = false;
            transform.SetPositionAndRotation(position, Quaternion.Euler(0f, yaw, 0f));
            controller.enabled = true;
            velocity = Vector3.zero;
            isSliding = isDashing = isSlamming = false;
            // The next Simulate probes for ground again; with coyote time cleared, no jump is
            // possible until ground is found.
            grounded = wasGrounded = false;
            SetHeight(standingHeight);
            stamina = staminaCharges;
            wallJumpsLeft = maxWallJumps;
            coyoteTimer = jumpBufferTimer = slamBounceTimer = invulnTimer = 0f;
        }

        /// <summary>Добавить к скорости толчок; толчок вверх отрывает от земли</summary>
        public void AddImpulse(Vector3 deltaVelocity)
        {
            Init();
            // EndDash first turns the dash speed into its exit speed, and the impulse is added on
            // top of that.
            if (isDashing) EndDash();
            isSlamming = false;
            if (isSliding && deltaVelocity.y > 0f) StopSlide();
            velocity += deltaVelocity;
            // Marking the character airborne sends the next step through air movement and gravity;
            // the ground probe is skipped while velocity.y stays above 0.01.
            if (deltaVelocity.y > 0f)
            {
                grounded = false;
                coyoteTimer = 0f;
                // Simulate clears this flag at its start, so it only matters when called from
                // inside a step, for example from an event listener.
                jumpedThisFrame = true;
            }
        }

        /// <summary>Задать скорость целиком; скорость вверх отрывает от земли</summary>
        public void SetVelocity(Vector3 newVelocity)
        {
            Init();
            // Ends the dash without EndDash's exit speed, since the whole velocity is replaced
            // just below.
            if (isDashing)
            {
                isDashing = false;
                justEndedDash = true;
            }
            isSlamming = false;
            if (isSliding && newVelocity.y > 0f) StopSlide();
            velocity = newVelocity;
            if (newVelocity.y > 0f)
            {
                grounded = false;
                coyoteTimer = 0f;
                jumpedThisFrame = true;
            }
        }

        /// <summary>Горизонтальный рывок как дэш, но без траты стамины и без событий</summary>
        public void Lunge(Vector3 direction, float speed, float duration)
        {
            Init();
            Vector3 dir = Flat(direction);
            // A vertical or zero direction flattens to nearly nothing, so the facing direction is
            // used instead.
            if (dir.sqrMagnitude < 0.0001f) dir = FlatForward;
            if (isSliding) StopSlide();
            isSlamming = false;
            // Reuses the dash path: UpdateDash drives the velocity and EndDash ends it, but no
            // stamina, invulnerability or onDash is involved, and an active dash is simply
            // overwritten.
            isDashing = true;
            dashDir = dir.normalized;
            currentDashSpeed = speed;
            dashTimer = duration;
        }

        public void RefundStamina(float charges)
        {
            Init();
            // The result is capped at staminaCharges.
            stamina = Mathf.Min(staminaCharges, stamina + charges);
        }

        // ------------------------------------------------------------------ симуляция

        public void Simulate(MovementInput inp, float dt)
        {
            Init();
            // A zero or negative step is ignored completely, and timers do not tick.
            if (dt <= 0f) return;
            dt = Mathf.Min(dt, maxStep);

            jumpedThisFrame = justLanded = justEndedDash = false;
            isWallSliding = false;

            // A press refreshes the buffer; otherwise it and the other timers count below zero,
            // and every check tests > 0.
            if (inp.jumpPressed) jumpBufferTimer = jumpBufferTime;
            else jumpBufferTimer -= dt;
            coyoteTimer -= dt;
            slamBounceTimer -= dt;
            invulnTimer -= dt;

            if (!isDashing)
                stamina = Mathf.Min(staminaCharges, stamina + staminaRegenPerSecond * dt);

            Vector3 wish = WishDirection(inp.move);

            // Dash is checked before slam, so pressing both in one step dashes; in the air, slide
            // starts a slam, while on the ground slides start in PostMove.
            if (inp.dashPressed) TryStartDash(wish);
            if (inp.slidePressed && !grounded && !isDashing && !isSlamming) TryStartSlam();

            // Exactly one mode sets the velocity; slam simply forces straight down at slamSpeed.
            if (isDashing) UpdateDash(dt);
            else if (isSlamming) velocity = Vector3.down * slamSpeed;
            else if (isSliding) UpdateSlide(inp, dt);
            else if (grounded) UpdateGround(wish, dt);
            else UpdateAir(wish, dt);

            // Runs after the mode update so a jump overrides that mode's velocity; the buffer is
            // only consumed on success, so a press shortly before landing jumps on the first step
            // that starts grounded.
            if (jumpBufferTimer > 0f) TryJump(wish);

            // Grounded modes use groundStickSpeed instead of gravity, and dash and slam set their
            // own vertical speed.
            if (!grounded && !isDashing && !isSlamming) ApplyGravity(wish, dt);

            MoveController(dt);
            // PostMove needs the grounded state and justLanded that MoveController has just
            // computed.
            PostMove(inp, wish);
        }

        void UpdateGround(Vector3 wish, float dt)
        {
            Vector3 horizontal = Flat(velocity);
            float maxSpeed = runSpeed * speedMultiplier;
            Vector3 target = wish * maxSpeed;
            // Example: sliding onto flat ground at 30 m/s brakes at 45 m/s² even with input held,
            // because overspeed is checked first.
            float rate = horizontal.magnitude > maxSpeed + 0.01f
                ? groundOverspeedDeceleration
                : wish.sqrMagnitude > 0.0001f ? groundAcceleration : groundDeceleration;
            horizontal = Vector3.MoveTowards(horizontal, target, rate * dt);
            // Vertical speed is replaced by a small downward push; MoveController later turns the
            // horizontal part along the slope.
            velocity = horizontal + Vector3.down * groundStickSpeed;
        }

        void UpdateAir(Vector3 wish, float dt)
        {
            Vector3 horizontal = Flat(velocity);
            float speed = horizontal.magnitude;
            if (wish.sqrMagnitude > 0.0001f)
            {
                // At 25 m/s, pressing sideways pulls the vector toward 25 m/s in the new direction
                // at 70 m/s², turning it without lowering the target speed.
                Vector3 target = wish * Mathf.Max(runSpeed * speedMultiplier, speed);
                horizontal = Vector3.MoveTowards(horizontal, target, airAcceleration * dt);
            }
            else if (airNoInputDrag > 0f)
            {
                horizontal = Vector3.MoveTowards(horizontal, Vector3.zero, airNoInputDrag * dt);
            }

            float newSpeed = horizontal.magnitude;
            if (newSpeed > runSpeed && airOverspeedDecay > 0f)
                horizontal *= Mathf.Max(runSpeed, newSpeed - airOverspeedDecay * dt) / newSpeed;

            velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
        }

        void ApplyGravity(Vector3 wish, float dt)
        {
            velocity.y -= gravity * dt;
            // Wall slide needs falling faster than the slide speed, movement input, a wall within
            // reach and input pointing into that wall, since its normal points away from it.
            if (wallSlide && velocity.y < -wallSlideMaxFallSpeed && wish.sqrMagnitude > 0.01f
                && FindWall(out Vector3 wallNormal) && Vector3.Dot(wish, wallNormal) < -0.3f)
            {
                velocity.y = -wallSlideMaxFallSpeed;
                isWallSliding = true;
            }
            // Applied after the wall-slide override so the fall cap always holds.
            velocity.y = Mathf.Max(velocity.y, -maxFallSpeed);
        }

        void TryJump(Vector3 wish)
        {
            // No jump during a slam; the buffer stays alive, so a press during the slam can still
            // fire just after landing.
            if (isSlamming) return;

            if (grounded || coyoteTimer > 0f)
            {
                float upSpeed = jumpSpeed;
                // A jump inside the window after a slam landing uses the bounce speed once and
                // then closes the window.
                if (slamBounceTimer > 0f)
                {
                    upSpeed = slamBounceSpeed;
                    slamBounceTimer = 0f;
                }

                Vector3 horizontal = Flat(velocity);
                if (isDashing)
                {
                    EndDash();
                    horizontal = Flat(velocity);
                    // Without enough stamina for the extra cost, the jump keeps the dash exit
                    // velocity.
                    if (allowDashJump && stamina >= dashJumpExtraCost)
                    {
                        stamina -= dashJumpExtraCost;
                        horizontal = dashDir * dashJumpSpeed;
                    }
                }
                else if (isSliding)
                {
                    // The jump carries the slide speed along slideDir instead of the current
                    // velocity.
                    horizontal = slideDir * slideSpeed * slideJumpSpeedMultiplier;
                    StopSlide();
                }

                velocity = horizontal + Vector3.up * upSpeed;
                onJump.Invoke();
            }
            else if (wallJumpsLeft > 0 && FindWall(out Vector3 wallNormal))
            {
                if (isDashing) EndDash();
                Vector3 along = Vector3.ProjectOnPlane(Flat(velocity), wallNormal) * wallJumpKeepMomentum;
                velocity = along + wallNormal * wallJumpAwaySpeed + Vector3.up * wallJumpUpSpeed;
                wallJumpsLeft--;
                onWallJump.Invoke();
            }
            else
            {
                // Nothing was consumed, so the buffered press is retried on later steps until it
                // expires.
                return;
            }

            jumpBufferTimer = 0f;
            coyoteTimer = 0f;
            grounded = false;
            jumpedThisFrame = true;
        }

        void TryStartDash(Vector3 wish)
        {
            // Stamina is a float, so a dash is allowed as soon as enough has regenerated, even
            // mid-charge.
            if (isDashing || stamina < dashCost) return;
            if (isSlamming)
            {
                if (!dashCancelsSlam) return;
                isSlamming = false;
            }
            if (isSliding) StopSlide();

            stamina -= dashCost;
            // Without input the dash goes toward the facing direction; it is always horizontal
            // because wish is flat.
            dashDir = wish.sqrMagnitude > 0.01f ? wish.normalized : FlatForward;
            currentDashSpeed = dashSpeed;
            isDashing = true;
            dashTimer = dashDuration;
            // Dash state is set here and UpdateDash runs later in the same step, so velocity
            // changes at once.
            invulnTimer = dashInvulnerability;
            onDash.Invoke();
        }

        void UpdateDash(float dt)
        {
            dashTimer -= dt;
            // Vertical speed is zero in the air, so dashes are flat; on the ground a small
            // downward push keeps contact.
            velocity = dashDir * currentDashSpeed + Vector3.down * (grounded ? groundStickSpeed : 0f);
            // Ends in the same step the timer runs out, so the exit velocity is used for that
            // step's move.
            if (dashTimer <= 0f) EndDash();
        }

        void EndDash()
        {
            if (!isDashing) return;
            isDashing = false;
            justEndedDash = true;
            // Keeps the vertical speed, which during a dash is 0 or −groundStickSpeed.
            velocity = dashDir * Mathf.Min(currentDashSpeed, dashExitSpeed) + Vector3.up * velocity.y;
        }

        void StartSlide(Vector3 wish)
        {
            Vector3 horizontal = Flat(velocity);
            Vector3 dir = wish.sqrMagnitude > 0.01f
                ? wish.normalized
                : horizontal.sqrMagnitude > 1f ? horizontal.normalized : FlatForward;
            // Only speed along the slide direction counts: running at 12 m/s gives 12 + 4 = 16,
            // raised to 20; at 40 m/s it gives 44, capped at 42; moving backward gives 0, raised
            // to 20.
            float along = Mathf.Max(0f, Vector3.Dot(horizontal, dir));
            slideSpeed = Mathf.Min(slideMaxSpeed, Mathf.Max(slideMinSpeed, along + slideStartBoost));
            slideDir = dir;
            isSliding = true;
            SetHeight(slideHeight);
            onSlideStart.Invoke();
        }

        void UpdateSlide(MovementInput inp, float dt)
        {
            // Rotates the slide direction by move.x at slideSteering degrees per second.
            slideDir = Quaternion.AngleAxis(inp.move.x * slideSteering * dt, Vector3.up) * slideDir;
            // The flat part of gravity along the ground plane; on a 30° slope it has length about
            // 0.433, so sliding straight down gains 0.433·40·1.2 ≈ 20.8 m/s².
            Vector3 downhill = Flat(Vector3.ProjectOnPlane(Vector3.down, groundNormal));
            slideSpeed += Vector3.Dot(slideDir, downhill) * gravity * slideSlopeFactor * dt;
            slideSpeed -= slideFriction * dt;
            // Speed never goes negative; PostMove ends the slide when it drops below
            // slideStopSpeed.
            slideSpeed = Mathf.Clamp(slideSpeed, 0f, slideMaxSpeed);
            velocity = slideDir * slideSpeed + Vector3.down * groundStickSpeed;
        }

        void StopSlide()
        {
            if (!isSliding) return;
            isSliding = false;
            // If the head is blocked the capsule stays low; PostMove retries standing up every
            // step.
            if (CanStand()) SetHeight(standingHeight);
            onSlideStop.Invoke();
        }

        void TryStartSlam()
        {
            float radius = controller.radius * 0.9f;
            Vector3 origin = transform.position + Vector3.up * (controller.radius + 0.05f);
            // A downward sphere cast from just above the feet; ground within about slamMinHeight
            // cancels the slam, and the character's own collider is not counted.
            if (Physics.SphereCast(origin, radius, Vector3.down, out RaycastHit hit, slamMinHeight + controller.radius,
                    collisionMask, QueryTriggerInteraction.Ignore) && hit.collider != controller)
                return;

            if (isSliding) StopSlide();
            isSlamming = true;
            // Recorded so PostMove can measure the fall height when the slam lands.
            slamStartY = transform.position.y;
            velocity = Vector3.down * slamSpeed;
            onSlamStart.Invoke();
        }

        void MoveController(float dt)
        {
            sideHitCount = 0;
            Vector3 move = velocity;
            // While grounded and not rising, the horizontal velocity is turned along the slope at
            // the same speed, so running on slopes neither slows nor launches the character.
            if (grounded && !jumpedThisFrame && velocity.y <= 0f)
            {
                Vector3 horizontal = Flat(velocity);
                if (horizontal.sqrMagnitude > 0.0001f)
                    move = Vector3.ProjectOnPlane(horizontal, groundNormal).normalized * horizontal.magnitude
                           + Vector3.down * groundStickSpeed;
            }

            // Taken before the move, since landing code rewrites velocity.y.
            float fallSpeed = -velocity.y;
            CollisionFlags flags = controller.Move(move * dt);
            // Saved before the ground probe below, to detect landings and to allow snapping only
            // after grounded steps.
            wasGrounded = grounded;

            // Hitting a ceiling cancels upward speed so the character does not stick under it.
            if ((flags & CollisionFlags.Above) != 0 && velocity.y > 0f) velocity.y = 0f;

            for (int i = 0; i < sideHitCount; i++)
            {
                Vector3 wallNormal = sideHits[i];
                float into = Vector3.Dot(Flat(velocity), wallNormal);
                // Removes only the component into the wall: velocity (10,0,0) against normal
                // (−1,0,0) gives into = −10 and leaves 0.
                if (into < 0f) velocity -= wallNormal * into;
            }

            grounded = false;
            // No probe while rising or just after a jump, so a jump cannot be re-grounded.
            if (velocity.y <= 0.01f && !jumpedThisFrame)
            {
                RaycastHit hit;
                if (ProbeGround(controller.skinWidth + 0.06f, out hit))
                {
                    grounded = true;
                    groundNormal = hit.normal;
                }
                else if (wasGrounded && !isSlamming && ProbeGround(groundSnapDistance, out hit))
                {
                    // Moves the full snap distance down; the controller stops at the surface the
                    // probe found.
                    controller.Move(Vector3.down * groundSnapDistance);
                    grounded = true;
                    groundNormal = hit.normal;
                }
            }
            if (!grounded) groundNormal = Vector3.up;

            // A landing is a change from airborne to grounded during this move.
            if (grounded && !wasGrounded)
            {
                justLanded = true;
                lastImpactSpeed = Mathf.Max(0f, fallSpeed);
            }
        }

        void PostMove(MovementInput inp, Vector3 wish)
        {
            // Coyote time counts down only after the last grounded step.
            if (grounded) coyoteTimer = coyoteTime;

            if (justLanded)
            {
                wallJumpsLeft = maxWallJumps;
                if (isSlamming)
                {
                    isSlamming = false;
                    // Fall height is the drop since the slam started; it never goes negative, so
                    // landing higher up counts as 0.
                    float fallHeight = Mathf.Max(0f, slamStartY - transform.position.y);
                    slamBounceSpeed = Mathf.Clamp(slamBounceBaseSpeed + slamBounceSpeedPerMeter * fallHeight,
                        slamBounceBaseSpeed, slamBounceMaxSpeed);
                    slamBounceTimer = slamBounceWindow;
                    // The slam's downward speed is replaced so the next steps start from standing
                    // contact.
                    velocity = Vector3.down * groundStickSpeed;
                    onSlamLand.Invoke(fallHeight);
                }
                else
                {
                    velocity.y = -groundStickSpeed;
                }
                onLand.Invoke(lastImpactSpeed);
            }

            if (isSliding)
            {
                if (!grounded)
                {
                    StopSlide();
                }
                else
                {
                    Vector3 horizontal = Flat(velocity);
                    // If a wall or slope cut the actual speed, the slide adopts the lower speed
                    // and the real direction.
                    if (horizontal.magnitude < slideSpeed - 0.05f)
                    {
                        slideSpeed = horizontal.magnitude;
                        if (horizontal.sqrMagnitude > 0.01f) slideDir = horizontal.normalized;
                    }
                    // Releasing the button or going too slow ends the slide only with room to
                    // stand; otherwise a slide at slideStopSpeed continues under the ceiling.
                    if (!inp.slideHeld || slideSpeed < slideStopSpeed)
                    {
                        if (CanStand()) StopSlide();
                        else slideSpeed = Mathf.Max(slideSpeed, slideStopSpeed);
                    }
                }
            }
            else if (grounded && !isDashing && !jumpedThisFrame && inp.slideHeld)
            {
                // A held button starts a slide on a fresh press, on landing if
                // slideOnLandingIfHeld, or right after a dash ends.
                if (inp.slidePressed || (justLanded && slideOnLandingIfHeld) || justEndedDash)
                    StartSlide(wish);
            }

            // Catches cases where standing up was blocked earlier, such as leaving a slide under a
            // low ceiling.
            if (!isSliding && controller.height < standingHeight - 0.001f && CanStand())
                SetHeight(standingHeight);
        }

        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            Vector3 normal = hit.normal;
            // Unity calls this during controller.Move; only steep surfaces are kept, stored as
            // flattened unit normals for MoveController.
            if (Mathf.Abs(normal.y) < wallMaxNormalY && sideHitCount < sideHits.Length)
                sideHits[sideHitCount++] = Flat(normal).normalized;
        }

        // ------------------------------------------------------------------ проверки окружения

        bool ProbeGround(float maxGap, out RaycastHit hit)
        {
            // A slightly narrower sphere cast down from a point lifted above the feet; the
            // distance adds back the lift and the radius difference, so maxGap is measured roughly
            // from the capsule bottom.
            float radius = controller.radius * 0.9f;
            float lift = 0.05f;
            Vector3 origin = transform.position + Vector3.up * (controller.radius + lift);
            float distance = maxGap + (controller.radius - radius) + lift;
            return Physics.SphereCast(origin, radius, Vector3.down, out hit, distance, collisionMask, QueryTriggerInteraction.Ignore)
                   && hit.collider != controller
                   && Vector3.Angle(hit.normal, Vector3.up) <= controller.slopeLimit + 1f;
        }

        /// <summary>
        /// Casts a narrower sphere from the capsule centre in eight horizontal directions 45° apart
        /// and returns the flattened normal of the closest steep hit; false if nothing is within
        /// reach.
        /// </summary>
        public bool FindWall(out Vector3 normal)
        {
            normal = Vector3.zero;
            if (controller == null) return false;

            float radius = controller.radius * 0.9f;
            float distance = controller.radius - radius + wallCheckDistance;
            Vector3 origin = transform.position + controller.center;
            float closest = float.MaxValue;
            for (int i = 0; i < 8; i++)
            {
                Vector3 dir = Quaternion.Euler(0f, i * 45f, 0f) * Vector3.forward;
                if (Physics.SphereCast(origin, radius, dir, out RaycastHit hit, distance, collisionMask, QueryTriggerInteraction.Ignore)
                    && hit.collider != controller
                    && Mathf.Abs(hit.normal.y) < wallMaxNormalY
                    && hit.distance < closest)
                {
                    closest = hit.distance;
                    normal = Flat(hit.normal).normalized;
                }
            }
            return closest < float.MaxValue;
        }

        bool CanStand()
        {
            // A standing-height capsule with a slightly smaller radius, its bottom raised 0.1 so
            // the floor does not count; any collider other than the character's own blocks
            // standing.
            float radius = controller.radius * 0.95f;
            Vector3 bottom = transform.position + Vector3.up * (controller.radius + 0.1f);
            Vector3 top = transform.position + Vector3.up * (standingHeight - controller.radius);
            int count = Physics.OverlapCapsuleNonAlloc(bottom, top, radius, overlapBuffer, collisionMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                if (overlapBuffer[i] != controller) return false;
            }
            return true;
        }

        void SetHeight(float h)
        {
            if (controller == null) return;
            // Keeps the height above the capsule's diameter; the centre at half height keeps the
            // feet at the transform position.
            h = Mathf.Max(h, controller.radius * 2f + 0.01f);
            controller.height = h;
            controller.center = new Vector3(0f, h * 0.5f, 0f);
        }

        // ------------------------------------------------------------------ геометрия ввода (стиль ULTRAKILL)

        /// <summary>
        /// Горизонтальный вектор «вперёд героя» — forward объекта, сплющенный в горизонталь.
        /// </summary>
        Vector3 FlatForward
        {
            get
            {
                Vector3 f = Flat(transform.forward);
                return f.sqrMagnitude > 0.0001f ? f.normalized : Vector3.forward;
            }
        }

        Vector3 WishDirection(Vector2 move)
        {
            // Combines strafe and forward along the flattened facing axes and limits length to 1,
            // so input (1,1) of length 1.414 becomes 1 and diagonals are not faster.
            return Vector3.ClampMagnitude(Flat(transform.right).normalized * move.x + FlatForward * move.y, 1f);
        }

        /// <summary>
        /// Drops the vertical component without normalizing; callers normalize where needed.
        /// </summary>
        static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
    }
}
