/*
 * Drives one enemy through a per-frame state machine: Update counts every timer down, runs the
 * branch for the current state and then moves the body with its own gravity, friction and raycast
 * ground check in Simulate. Chase and Hold call Think, which picks either movement through Steer
 * and Separation or an attack through BeginWindup. WindupTick aims and draws the telegraph,
 * Release applies the strike, shot, throw or charge, and the Recover state returns to Chase. Hits
 * come in through TakeHit, and burning comes in through Ignite and BurnTick; both can lead to Die,
 * which removes the enemy from the static All list, raises Died and may damage neighbours. Melee
 * attackers must hold a slot from WaveDirector, and every path out of an attack gives the slot
 * back.
 */
using System;
using System.Collections.Generic;
using Lanlerix.Audio;
using Lanlerix.Combat;
using UnityEngine;

namespace Lanlerix.Enemies
{
    /// <summary>
    /// Враг. Поведение:
    ///   Spawn → Chase → Windup → Strike/Shoot/Throw → Recover → Chase
    /// Дальние держатся в коридоре, ближним выдаётся токен атаки.
    /// </summary>
    [RequireComponent(typeof(CapsuleCollider))]
    public class Enemy : MonoBehaviour, IDamageable
    {
        [Header("Тело")]
        public EnemyKind kind;
        /// <summary>
        /// Copied into health in Awake, so changing it later does not heal or cap a live enemy.
        /// </summary>
        public float maxHealth = 80f;
        /// <summary>
        /// Divides incoming knockback in TakeHit; values below 0.2 are treated as 0.2.
        /// </summary>
        public float mass = 1.5f;
        /// <summary>
        /// Stun length after a hit that breaks poise; Stun also waits for the body to be grounded
        /// before returning to Chase.
        /// </summary>
        public float hitStun = 0.45f;
        public Animator animator;

        [Header("Движение")]
        public float walkSpeed = 1.8f;
        public float runSpeed = 4.6f;
        public float turnSpeed = 480f;
        public float gravity = 25f;
        public float groundFriction = 7f;
        /// <summary>
        /// Strafe side, +1 or -1, chosen at random in Awake; it also sets which side Steer tries
        /// first when blocked.
        /// </summary>
        float strafeSign = 1f;
        bool grounded = true;
        /// <summary>
        /// Starts 10 s in the past so SinceHit reads at least 10 before the first hit.
        /// </summary>
        float lastHitTime = -10f;

        [Header("Атака")]
        public string attackClip = "Chop";
        [Tooltip("Доля клипа, на которой удар (конец замаха)")]
        public float clipStrikeAt = 0.4f;
        public float attackRange = 2.6f;
        [Tooltip("Дальние: держатся в этом коридоре, м")]
        public Vector2 keepDistance = new Vector2(7f, 16f);
        public float windup = 0.6f;
        public float recovery = 0.6f;
        /// <summary>
        /// Random range for the delay between attacks, drawn after Recover and when an attack is
        /// cancelled.
        /// </summary>
        public Vector2 cooldown = new Vector2(1.2f, 2.2f);
        public float damage = 12f;
        public float knockback = 6f;
        [Tooltip("Рывок вперёд в момент удара, м/с")]
        public float lunge = 4f;
        [Tooltip("Удар слабее этого не прерывает атаку (палач). 0 — прерывает любой")]
        public float poise;
        [Tooltip("Ширина удара, м")]
        public float hitWidth = 1.2f;

        [Header("Палач: таран")]
        public float chargeSpeed = 13f;
        public float chargeTime = 1.1f;
        public float chargeDamage = 22f;
        /// <summary>
        /// Executioner charges only when the player is farther than this and closer than 22 m.
        /// </summary>
        public float chargeMinDistance = 8f;

        [Header("Снаряды")]
        public float projectileSpeed = 38f;
        /// <summary>
        /// Time the thrown bucket takes to reach its target; Throw solves the launch velocity from
        /// it, and the lead aim uses 60% of it.
        /// </summary>
        public float bucketFlightTime = 0.9f;
        public float splashRadius = 1.8f;

        [Header("Поджог")]
        [Tooltip("Сколько горит после поджога, с")]
        public float burnTime = 3.5f;
        [Tooltip("Урон огнём в секунду")]
        public float burnDps = 9f;

        [Header("Материалы (ставит EnemySetup)")]
        public Material burnMaterial;
        public Material telegraphMaterial;
        public Material arrowMaterial;
        public Material waterMaterial;

        public static event Action<Enemy> Died;
        /// <summary>
        /// Registry of live enemies: added in OnEnable and removed in OnDisable and in Die.
        /// Separation and KillBlast read it.
        /// </summary>
        public static readonly List<Enemy> All = new List<Enemy>();

        public float Health => health;
        public bool IsAlive => health > 0f;
        public bool IsMelee => kind is EnemyKind.Spearman or EnemyKind.Pitchfork or EnemyKind.Executioner;
        public string StateName => state.ToString();
        /// <summary>
        /// Seconds since the last TakeHit; burn damage does not update it.
        /// </summary>
        public float SinceHit => Time.time - lastHitTime;
        public bool Burning => burnTimer > 0f;

        // --- внутреннее ---
        enum State { Spawn, Chase, Hold, Windup, Strike, Charge, Recover, Stun, Dead }
        /// <summary>
        /// Current hit points; BurnTick sets it to exactly 0 on a fire kill.
        /// </summary>
        float health;
        State state;
        /// <summary>
        /// Shared countdown whose meaning depends on state: spawn delay, windup, strike, charge,
        /// recovery, stun or the death sequence.
        /// </summary>
        float timer;
        float cooldownTimer;
        float repathTimer;
        /// <summary>
        /// Counts down in every state; Think allows a charge only when it is at or below zero.
        /// </summary>
        float chargeCooldown;
        /// <summary>
        /// True while this enemy holds a melee slot from WaveDirector; TryToken and ReleaseToken
        /// keep it in step with the slot count.
        /// </summary>
        bool hasToken;
        bool charging;

        /// <summary>
        /// Knockback and vertical velocity; walking is added on top in Simulate and is not stored
        /// here.
        /// </summary>
        Vector3 velocity;
        /// <summary>
        /// World point the current attack aims at, refreshed during the first part of the windup
        /// and then held.
        /// </summary>
        Vector3 aimPoint;
        /// <summary>
        /// Forward direction frozen at Release; Strike and Charge move along it.
        /// </summary>
        Vector3 lungeDir;
        [Tooltip("Яркость света от горящего врага")]
        public float burnLightIntensity = 9f;
        float burnTimer;
        ParticleSystem burnFx;
        Light burnLight;
        float burnSeed;
        /// <summary>
        /// Name of the last clip requested through Play, used to skip repeated cross-fades.
        /// </summary>
        string anim;
        Telegraph telegraph;
        CapsuleCollider capsule;
        bool smash;
        Vector3 avoidDir;
        float avoidTimer;
        float stuckCheck;
        /// <summary>
        /// Distance at the previous Unstick check; 999 stands for none, so the first check never
        /// counts as stuck.
        /// </summary>
        float stuckDist = 999f;
        /// <summary>
        /// Whole seconds in a row in which the enemy made no progress toward the player.
        /// </summary>
        float stuckTime;
        /// <summary>
        /// Clip lengths by clip name, read from the animator controller in Awake.
        /// </summary>
        readonly Dictionary<string, float> clipLength = new Dictionary<string, float>();
        EnemyDeath death;

        /// <summary>
        /// Radius of the executioner ground smash around SmashCenter, used by both the telegraph
        /// circle and the damage check.
        /// </summary>
        const float SmashRadius = 3.2f;
        /// <summary>
        /// Shared hit buffer for all enemies. Each cast finishes reading it before the next cast
        /// starts, so reuse is fine on the main thread; hits past 12 are dropped.
        /// </summary>
        static readonly RaycastHit[] rayHits = new RaycastHit[12];

        void Awake()
        {
            health = maxHealth;
            capsule = GetComponent<CapsuleCollider>();
            if (animator == null) animator = GetComponentInChildren<Animator>();
            if (animator != null && animator.runtimeAnimatorController != null)
                foreach (var c in animator.runtimeAnimatorController.animationClips) clipLength[c.name] = c.length;
            telegraph = Telegraph.Create(transform, telegraphMaterial);
            // A random side per enemy keeps a crowd from all circling the same way.
            strafeSign = UnityEngine.Random.value < 0.5f ? -1f : 1f;
        }

        void OnEnable() => All.Add(this);
        void OnDisable()
        {
            All.Remove(this);
            ReleaseToken();
        }

        void Start()
        {
            PlayerTarget.Find();
            state = State.Spawn;
            // Spawn delay and the first attack cooldown are randomized so a group that spawns
            // together does not move or attack in step.
            timer = UnityEngine.Random.Range(0.3f, 0.8f);
            cooldownTimer = UnityEngine.Random.Range(0.5f, 1.5f);
            // First charge can happen no sooner than 3 s after spawn.
            chargeCooldown = 3f;
            Play("Idle", 0.2f);
        }

        // --- урон ---

        public HitResult TakeHit(in HitInfo hit)
        {
            if (!IsAlive) return default;
            // Damage dealt is capped at the remaining health; for example, 30 damage against 12
            // health reports 12 dealt.
            float dealt = Mathf.Min(health, hit.damage);
            health -= dealt;
            lastHitTime = Time.time;
            // A hit breaks the attack when poise is off, when the hit reaches the poise value or
            // when it is an uppercut; otherwise the enemy keeps attacking.
            bool breaks = poise <= 0f || hit.damage >= poise || hit.kind == AttackKind.Uppercut;
            // Knockback is divided by mass and cut to a quarter on an unbroken hit: 6 knockback on
            // mass 1.5 adds 4 m/s, or 1 m/s if poise holds.
            velocity += hit.knockback / Mathf.Max(0.2f, mass) * (breaks ? 1f : 0.25f);
            // Any real upward push leaves the ground, so Stun lasts until the body lands again.
            if (velocity.y > 0.5f) grounded = false;

            if (health <= 0f)
            {
                // A killing hit returns before the ignite rules, so a kill never starts burning
                // here.
                Die(hit);
                return new HitResult { damageDealt = dealt, killed = true };
            }

            // поджог: рывок, апперкот, волна, сильный тяжёлый удар
            if (hit.kind is AttackKind.DashStrike or AttackKind.Uppercut or AttackKind.SlamWave
                || (hit.kind == AttackKind.Heavy && hit.damage >= 35f)
                || PlayerTarget.igniteAll)
                Ignite(burnTime);

            if (breaks)
            {
                // CancelAttack must run while state still names the interrupted attack, so that it
                // restarts the cooldown.
                CancelAttack();
                state = State.Stun;
                timer = hitStun;
                // The enemy turns to face against the hit direction, which is toward where the hit
                // came from.
                var away = -hit.direction;
                away.y = 0;
                if (away.sqrMagnitude > 0.01f) transform.rotation = Quaternion.LookRotation(away.normalized);
                Play("Hit", 0.05f, restart: true);
                if (UnityEngine.Random.value < 0.45f)
                    LanlerixSfx.Play("grunt", transform.position + Vector3.up * 1.5f, 0.8f, kind == EnemyKind.Executioner ? 0.75f : 1f);
            }
            else
            {
                LanlerixSfx.Play("metal_clank", transform.position + Vector3.up * 1.2f, 0.5f, 0.8f);
            }
            return new HitResult { damageDealt = dealt, killed = false };
        }

        /// <summary>Поджечь: пламя горит N секунд и жжёт огнём.</summary>
        public void Ignite(float seconds)
        {
            if (!IsAlive) return;
            // The ignite sound plays only when the enemy was not already burning; re-igniting only
            // extends the timer.
            if (burnTimer <= 0f) LanlerixSfx.Play("fire_burst", transform.position + Vector3.up, 0.6f, 1.2f);
            // Takes the longer of the remaining and the new burn time, so a short ignite never
            // shortens a longer one.
            burnTimer = Mathf.Max(burnTimer, seconds);
            // The flame object is created on first need; it stays null when burnMaterial is
            // missing, and the rest of the burn code checks for null.
            if (burnFx == null) burnFx = MakeBurnFx();
            if (burnFx != null && !burnFx.isPlaying) burnFx.Play();
        }

        void BurnLight(float dt)
        {
            if (burnLight == null) return;
            // While flames emit, the target brightness flickers between 75% and 125% of
            // burnLightIntensity, using Perlin noise with a per-enemy seed so burning enemies do
            // not flicker together.
            float target = burnFx != null && burnFx.isEmitting
                ? burnLightIntensity * (0.75f + 0.5f * Mathf.PerlinNoise(Time.time * 9f, burnSeed))
                : 0f;
            // вплотную к камере — свет приглушается
            var cam = Camera.main;
            if (cam != null)
            {
                float d = Vector3.Distance(cam.transform.position, burnLight.transform.position);
                // Scale rises from 0.2 at 1 m or closer to full brightness at 4 m or farther; at
                // 2.5 m it is 0.6.
                target *= Mathf.Lerp(0.2f, 1f, Mathf.Clamp01((d - 1f) / 3f));
            }
            // Brightness moves toward the target at 10 units per second, so at 9 it fades fully in
            // or out in about 0.9 s.
            burnLight.intensity = Mathf.MoveTowards(burnLight.intensity, target, dt * 10f);
            burnLight.enabled = burnLight.intensity > 0.01f;
        }

        void BurnTick(float dt)
        {
            // The burn timer keeps running after death so the flames still go out on time, but
            // damage stops once the enemy is dead.
            if (burnTimer <= 0f) return;
            burnTimer -= dt;
            if (burnTimer <= 0f && burnFx != null) burnFx.Stop(true);
            if (!IsAlive) return;
            health -= burnDps * dt;
            if (health <= 0f)
            {
                health = 0f;
                // A fire kill adds fuel to the player before Die runs.
                if (PlayerTarget.Fuel != null) PlayerTarget.Fuel.Add(PlayerTarget.fuelPerBurnKill);
                Die(new HitInfo { kind = AttackKind.Fire });
            }
        }

        /// <summary>Пламя: яркое, оранжевое, разлетается, слабеет к концу.</summary>
        ParticleSystem MakeBurnFx()
        {
            // Without a material no flame and no light are made, so BurnLight does nothing for
            // this enemy.
            if (burnMaterial == null) return null;
            var go = new GameObject("Burn");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.up * 0.9f;
            var ps = go.AddComponent<ParticleSystem>();
            // A newly added particle system may start playing at once; stopping and clearing it
            // keeps it idle until Ignite or the death code calls Play.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.4f, 0.8f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 1.5f);
            main.startSize = new ParticleSystem.MinMaxCurve(0.5f, 0.9f);
            main.startColor = new ParticleSystem.MinMaxGradient(new Color32(255, 209, 102, 255), new Color32(255, 122, 24, 255));
            main.gravityModifier = -0.6f;                      // огонь идёт вверх
            // World space lets flames trail behind a moving enemy instead of sticking to the body.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.maxParticles = 80;
            var em = ps.emission;
            em.rateOverTime = 40f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(0.5f, 1.4f, 0.4f);
            // лист 16x4
            var tsa = ps.textureSheetAnimation;
            tsa.enabled = true;
            tsa.numTilesX = 16;
            tsa.numTilesY = 4;
            // гаснет к концу жизни
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var grad = new Gradient();
            grad.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.15f), new GradientAlphaKey(1f, 0.7f), new GradientAlphaKey(0f, 1f) });
            col.color = grad;
            var rend = go.GetComponent<ParticleSystemRenderer>();
            rend.sharedMaterial = burnMaterial;
            rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            // точечный свет от огня, без теней
            burnSeed = UnityEngine.Random.value * 100f;
            burnLight = go.AddComponent<Light>();
            burnLight.type = LightType.Point;
            burnLight.color = new Color(1f, 0.7f, 0.45f);
            burnLight.range = 7f;
            burnLight.intensity = 0f;
            burnLight.shadows = LightShadows.None;
            burnLight.enabled = false;
            return ps;
        }

        /// <summary>Смерть врага — ударная волна по соседям (если урон волны задан).</summary>
        void KillBlast()
        {
            // A value of zero or less turns the blast off.
            var dmg = PlayerTarget.killBlastDamage;
            if (dmg <= 0f) return;
            var center = transform.position + Vector3.up;
            if (PlayerTarget.Fx != null) PlayerTarget.Fx.Impact(center, Vector3.up, 1.4f);
            LanlerixSfx.Play("explosion", center, 0.7f, 1.1f);
            // Iterates over a copy because a neighbour killed here runs Die, which removes it from
            // All and can set off its own blast.
            foreach (var e in All.ToArray())
            {
                if (e == this || !e.IsAlive) continue;
                var to = e.transform.position - transform.position;
                // Only neighbours within 3 m, measured in 3D, are hit.
                if (to.sqrMagnitude > 3f * 3f) continue;
                var dir = to.sqrMagnitude > 0.01f ? to.normalized : Vector3.forward;
                // The blast is a SlamWave hit, so under TakeHit's rules every survivor it reaches
                // is also set on fire.
                e.TakeHit(new HitInfo { damage = dmg, point = e.transform.position + Vector3.up, direction = dir,
                    knockback = dir * 8f + Vector3.up * 4f, kind = AttackKind.SlamWave, attacker = gameObject });
            }
        }

        void Die(in HitInfo hit)
        {
            // Guards against a second death, for example from a burn tick and a blast in the same
            // frame.
            if (state == State.Dead) return;
            // Cancel runs before the state change so an interrupted attack releases its token and
            // hides its telegraph.
            CancelAttack();
            state = State.Dead;
            // The body lies still for 4 s; Update then sinks it for 2.5 s and destroys it 6.5 s
            // after death, about 1.5 m down.
            timer = 4f;
            Play("Death", 0.06f);
            capsule.enabled = false;
            // The flame object is made even when the enemy is not burning, because it is handed to
            // EnemyDeath along with the burning flag.
            if (burnFx == null) burnFx = MakeBurnFx();
            death = EnemyDeath.Begin(this, hit, Burning, burnFx, arrowMaterial);
            LanlerixSfx.Play("death", transform.position + Vector3.up * 1.5f, 1f,
                kind == EnemyKind.Executioner ? 0.7f : UnityEngine.Random.Range(0.92f, 1.08f));
            // Removed before Died is raised, so listeners that read All no longer count this
            // enemy.
            All.Remove(this);
            Died?.Invoke(this);
            // The blast runs last, after this enemy has left All, so it cannot hit itself or be
            // counted as a live neighbour.
            KillBlast();
        }

        // --- мозг ---

        void Update()
        {
            float dt = Time.deltaTime;
            // All countdowns run every frame in every state and are allowed to go negative; each
            // state reads only the ones it needs.
            timer -= dt;
            cooldownTimer -= dt;
            chargeCooldown -= dt;
            repathTimer -= dt;
            Vector3 walk = Vector3.zero;
            BurnTick(dt);
            BurnLight(dt);
            // After death, flames that are no longer burning stop 2 s into the death sequence.
            if (state == State.Dead && burnFx != null && burnTimer <= 0f && timer < 2f)
                burnFx.Stop(true);    // остаток жара — последние 2 с

            bool playerOk = PlayerTarget.Alive;
            // Distance is measured flat; height difference is ignored when choosing range and
            // attacks.
            var toPlayer = Flat(PlayerTarget.Position - transform.position);
            var dist = toPlayer.magnitude;

            switch (state)
            {
                case State.Spawn:
                    if (timer <= 0f) state = State.Chase;
                    break;

                case State.Chase:
                case State.Hold:
                    if (!playerOk) Play("Idle", 0.2f);
                    else
                    {
                        walk = Think(toPlayer, dist, dt);
                        Unstick(dist, dt);
                    }
                    break;

                case State.Windup:
                    WindupTick(toPlayer, dt);
                    break;

                case State.Strike:
                    // The lunge pushes forward only while the strike timer runs: 0.15 s for melee
                    // and 0.1 s for ranged.
                    if (lunge > 0f && timer > 0f) walk = lungeDir * lunge;
                    if (timer <= 0f) { state = State.Recover; timer = recovery; }
                    break;

                case State.Charge:
                    walk = lungeDir * chargeSpeed;
                    ChargeTick();
                    // The charge ends on its timer, on a wall within 0.8 m, or through ChargeTick
                    // on contact with the player.
                    if (timer <= 0f || Blocked(lungeDir, 0.8f)) EndCharge();
                    break;

                case State.Recover:
                    if (death == null)
                    {
                        if (timer <= 0f)
                        {
                            ReleaseToken();
                            cooldownTimer = UnityEngine.Random.Range(cooldown.x, cooldown.y);
                            state = State.Chase;
                        }
                    }
                    break;

                case State.Stun:
                    // Stun waits for landing as well as for the timer, so an enemy knocked into
                    // the air stays helpless until it lands.
                    if (timer <= 0f && grounded) state = State.Chase;
                    break;

                case State.Dead:
                    if (timer <= 0f)
                    {
                        transform.position += Vector3.down * dt * 0.6f; // уходит в землю
                        if (timer < -2.5f) Destroy(gameObject);
                    }
                    break;
            }

            // Dead bodies skip physics; the death branch moves them itself.
            if (state != State.Dead) Simulate(walk, dt);
        }

        /// <summary>Не приближается к игроку — обойти сбоку, а если долго — переставить.</summary>
        void Unstick(float dist, float dt)
        {
            stuckCheck -= dt;
            // Runs its check once per second, not every frame.
            if (stuckCheck > 0f) return;
            stuckCheck = 1f;
            // A second counts as stuck when the enemy is still beyond attack range plus 1.5 m,
            // when it is melee or outside the ranged band, and when it closed less than 0.5 m.
            // With range 2.6, moving from 10.2 m to 10 m counts as stuck.
            if (dist > attackRange + 1.5f && (IsMelee || dist > keepDistance.y) && dist > stuckDist - 0.5f) stuckTime++;
            else stuckTime = 0f;
            stuckDist = dist;
            // After 2 stuck seconds the enemy walks 60–120° to one side for 1.5 s; Steer follows
            // avoidDir while avoidTimer runs.
            if (stuckTime >= 2f && avoidTimer <= 0f)
            {
                // не вверх, а в бок: кружит мимо помехи и снова подходит
                var dir = Flat(PlayerTarget.Position - transform.position).normalized;
                avoidDir = Quaternion.Euler(0f, UnityEngine.Random.Range(60f, 120f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f), 0f) * dir;
                avoidTimer = 1.5f;
            }
            // After 5 stuck seconds the enemy asks WaveDirector to relocate it; the counters reset
            // only when that succeeds.
            if (stuckTime >= 5f && WaveDirector.Instance != null && WaveDirector.Instance.Relocate(this))
            {
                stuckTime = 0f;
                stuckDist = 999f;
            }
        }

        Vector3 Think(Vector3 toPlayer, float dist, float dt)
        {
            // When the enemy stands on the player, it falls back to its own forward so the
            // direction is never zero.
            var toDir = dist > 0.01f ? toPlayer / dist : transform.forward;

            // палач таранит, если игрок далеко, но в зоне видимости
            if (kind == EnemyKind.Executioner && dist > chargeMinDistance && dist < 22f
                && chargeCooldown <= 0f && SeesPlayer())
            {
                BeginWindup(charge: true);
                return Vector3.zero;
            }

            if (IsMelee)
            {
                // A melee attack needs range, an expired cooldown and a slot; TryToken keeps a
                // slot already held, so a waiting enemy does not take a second one.
                if (dist <= attackRange && cooldownTimer <= 0f && TryToken())
                {
                    BeginWindup(charge: false);
                    return Vector3.zero;
                }
                // всё место атак и так занято — выйти из толпы и покружить
                if (!hasToken && dist < 5f && WaveDirector.MeleeSlotsFull)
                {
                    state = State.Hold;
                    Play("Walk", 0.2f);
                    // Circles sideways while a radial term pulls toward about 3.8 m: at 5 m it
                    // adds 0.72 toward the player, at 3 m it adds 0.48 away. Steer normalizes the
                    // sum.
                    var strafeHold = Vector3.Cross(Vector3.up, toDir) * strafeSign + toDir * (dist - 3.8f) * 0.6f;
                    // The chance per frame is dt·0.3, which flips direction about once every 3 s
                    // on average.
                    if (UnityEngine.Random.value < dt * 0.3f) strafeSign = -strafeSign;
                    return Steer(strafeHold, walkSpeed * 1.2f, dt, toDir);
                }
                state = State.Chase;
                Play("Run", 0.2f);
                return Steer(toDir, runSpeed, dt) + Separation();
            }

            // дальние: выстрел/бросок с дистанции
            bool sees = SeesPlayer();
            // The fire window is wider than the band: with the default band it runs from 4.2 m to
            // 20 m, so a ranged enemy may shoot while still moving into place.
            if (cooldownTimer <= 0f && sees && dist > keepDistance.x * 0.6f && dist < keepDistance.y + 4f)
            {
                BeginWindup(charge: false);
                return Vector3.zero;
            }
            if (dist > keepDistance.y || !sees)
            {
                Play("Run", 0.2f);
                return Steer(toDir, runSpeed * 0.9f, dt) + Separation();
            }
            if (dist < keepDistance.x)
            {
                Play("Walk", 0.2f);
                // Backs away at 1.6× walk speed while still facing the player.
                return Steer(-toDir, walkSpeed * 1.6f, dt, toDir) + Separation();
            }
            Play("Walk", 0.2f);
            var strafe = Vector3.Cross(Vector3.up, toDir) * strafeSign;
            if (UnityEngine.Random.value < dt * 0.4f) strafeSign = -strafeSign;
            return Steer(strafe, walkSpeed, dt, toDir) + Separation();
        }

        void BeginWindup(bool charge)
        {
            charging = charge;
            smash = kind == EnemyKind.Executioner && !charge;
            state = State.Windup;
            // A charge always winds up for 0.7 s and plays the hit clip; other attacks use the
            // windup field and the attack clip stretched to fit it.
            var wind = charge ? 0.7f : windup;
            timer = wind;
            if (charge) Play("Hit", 0.1f, restart: true);
            else PlayAttack(attackClip, wind);

            aimPoint = PlayerTarget.Chest;
            // The bucket aims at where the player will be in 60% of the flight time, using only
            // horizontal velocity.
            if (kind == EnemyKind.Bucket) aimPoint = LeadPoint(bucketFlightTime * 0.6f);

            LanlerixSfx.Play("cloth", transform.position + Vector3.up, 0.6f, 1f);
        }

        void WindupTick(Vector3 toPlayer, float dt)
        {
            var wind = charging ? 0.7f : windup;
            // Progress runs from 0 at the start of the windup to 1 at its end; WindupTick must use
            // the same windup length as BeginWindup or the telegraph would not fill on time.
            var progress = 1f - Mathf.Clamp01(timer / wind);
            // целиться до самого конца замаха
            if (progress <= (kind == EnemyKind.Archer ? 0.8f : 0.7f))
            {
                if (toPlayer.sqrMagnitude > 0.01f)
                    transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(toPlayer.normalized), turnSpeed * dt);
                aimPoint = kind == EnemyKind.Bucket ? LeadPoint(bucketFlightTime * 0.6f) : PlayerTarget.Chest;
            }

            var forward = transform.forward;
            var origin = transform.position;
            switch (kind)
            {
                case EnemyKind.Spearman:
                case EnemyKind.Pitchfork:
                    // Strip length matches the melee reach including lunge: with the default
                    // values it runs from 0.4 m to 2.6 + 4·0.15 = 3.2 m ahead.
                    telegraph.Strip(origin + forward * 0.4f, origin + forward * (attackRange + lunge * 0.15f), hitWidth, progress);
                    break;
                case EnemyKind.Executioner:
                    if (charging)
                        telegraph.Strip(origin, origin + forward * chargeSpeed * chargeTime, 1.6f, progress);
                    else
                        telegraph.Circle(SmashCenter(), SmashRadius, progress);
                    break;
                case EnemyKind.Archer:
                    // The archer strip runs flat to the aim point at the archer's own height.
                    telegraph.Strip(origin + forward * 0.5f, new Vector3(aimPoint.x, origin.y, aimPoint.z), 0.25f, progress);
                    break;
                case EnemyKind.Bucket:
                    telegraph.Circle(Ground(aimPoint), splashRadius, progress);
                    break;
            }

            // Release fires on the frame the windup ends, using the facing and aim locked above.
            if (timer <= 0f) Release();
        }

        Vector3 SmashCenter() => transform.position + transform.forward * 1.9f;

        void Release()
        {
            telegraph.Hide();
            var forward = transform.forward;

            if (charging)
            {
                state = State.Charge;
                timer = chargeTime;
                // The charge direction is frozen here; the executioner does not turn while
                // charging.
                lungeDir = forward;
                Play("Run", 0.05f);
                LanlerixSfx.Play("swing", transform.position + Vector3.up, 1f, 0.5f);
                return;
            }

            state = State.Strike;
            // Short active window for the strike, during which Update applies the lunge.
            timer = 0.15f;
            lungeDir = forward;

            switch (kind)
            {
                case EnemyKind.Spearman:
                case EnemyKind.Pitchfork:
                    LanlerixSfx.Play("swing", transform.position + Vector3.up * 1.4f, 0.9f, kind == EnemyKind.Pitchfork ? 1.2f : 0.9f);
                    MeleeHit(transform.position + forward * (attackRange * 0.55f), attackRange * 0.6f + 0.3f);
                    break;

                case EnemyKind.Executioner:
                    var center = SmashCenter();
                    LanlerixSfx.Play("explosion", center, 1f, 0.7f);
                    LanlerixSfx.Play("punch_heavy", center, 1f, 0.6f);
                    if (PlayerTarget.Find() && PlayerTarget.CameraFx != null)
                    {
                        // Shake falls off in a straight line from full strength at the smash
                        // centre to none at 15 m.
                        var near = 1f - Mathf.Clamp01((PlayerTarget.Position - center).magnitude / 15f);
                        PlayerTarget.CameraFx.AddShake(0.25f * near);
                    }
                    // The smash hits only a grounded player inside the flat radius, so jumping
                    // over it avoids damage.
                    if (Flat(PlayerTarget.Position - center).magnitude < SmashRadius && PlayerTarget.Movement.IsGrounded)
                        PlayerTarget.Damage(damage, false, transform.position, knockback, 7f);
                    break;

                case EnemyKind.Archer:
                    Shoot();
                    break;

                case EnemyKind.Bucket:
                    Throw();
                    break;
            }

            // Ranged attacks shorten the strike state to 0.1 s before Recover.
            if (!IsMelee) timer = 0.1f; // выстрел/бросок короткий
        }

        void MeleeHit(Vector3 center, float reach)
        {
            var target = PlayerTarget.Position;
            // простая проверка в полоске перед врагом
            var toTarget = Flat(target - transform.position);
            // Works in the enemy's local frame, where z is forward and x is sideways.
            var local = transform.InverseTransformDirection(toTarget);
            // Hit box with the defaults: from 0.3 m behind to 3.6 m ahead, 1.0 m to each side and
            // within 1.6 m of height.
            bool hit = local.z > -0.3f && local.z < (attackRange + lunge * 0.15f + 0.4f)
                       && Mathf.Abs(local.x) < hitWidth * 0.5f + 0.4f
                       && Mathf.Abs(target.y - transform.position.y) < 1.6f;
            // The hit sound plays only when Damage reports that the hit landed.
            if (hit && PlayerTarget.Damage(damage, false, transform.position, knockback, 2f))
                LanlerixSfx.Play(kind == EnemyKind.Spearman ? "blade" : "hurt_hit", target + Vector3.up, 0.8f);
        }

        void ChargeTick()
        {
            var toTarget = PlayerTarget.Position - transform.position;
            // Contact is within 1.4 m flat and 1.6 m vertical.
            if (Flat(toTarget).magnitude < 1.4f && Mathf.Abs(toTarget.y) < 1.6f)
            {
                // Passes a point one metre behind the enemy along the charge as the source
                // position.
                if (PlayerTarget.Damage(chargeDamage, false, transform.position - lungeDir, 16f, 5f))
                    LanlerixSfx.Play("punch_heavy", PlayerTarget.Chest, 1f, 0.7f);
                // The charge ends on contact whether or not the damage landed, so one charge hits
                // at most once.
                EndCharge();
            }
        }

        void EndCharge()
        {
            charging = false;
            state = State.Recover;
            // Recovery after a charge is a fixed 1.1 s, longer than the default recovery, and the
            // next charge waits 5–8 s.
            timer = 1.1f;
            chargeCooldown = UnityEngine.Random.Range(5f, 8f);
            Play("Idle", 0.1f);
            LanlerixSfx.Play("land", transform.position, 1f, 0.7f);
        }

        void Shoot()
        {
            // Launch point is near head height and half a metre in front of the archer.
            var origin = transform.position + Vector3.up * 1.45f + transform.forward * 0.5f;
            var dir = (aimPoint - origin).normalized;

            var go = GameObject.CreatePrimitive(PrimitiveType.Cube);
            go.name = "Arrow";
            // The primitive's collider is removed; the projectile gets its own radius value below
            // instead.
            Destroy(go.GetComponent<Collider>());
            go.transform.localScale = new Vector3(0.035f, 0.035f, 0.8f);
            go.transform.SetPositionAndRotation(origin, Quaternion.LookRotation(dir));
            if (arrowMaterial != null) go.GetComponent<Renderer>().sharedMaterial = arrowMaterial;
            var proj = go.AddComponent<EnemyProjectile>();
            proj.damage = damage;
            // Low gravity keeps the arrow close to a straight line over the ranged band.
            proj.gravity = 1.5f;
            proj.radius = 0.12f;
            proj.knockback = knockback;
            proj.owner = gameObject;
            proj.Launch(dir * projectileSpeed);

            LanlerixSfx.Play("bow_release", origin, 1f, 1f);
            LanlerixSfx.Play("swing", origin, 0.5f, 1.4f);
        }

        void Throw()
        {
            var origin = transform.position + Vector3.up * 1.9f + transform.forward * 0.3f;
            var target = Ground(aimPoint) + Vector3.up * 0.2f;
            float t = bucketFlightTime;
            float grav = 18f;
            // Ballistic solve: with a constant downward acceleration grav, origin + v·t −
            // ½·grav·t² lands on the target at time t. With t 0.9 and grav 18, the upward term
            // adds 8.1 m/s.
            var launchVelocity = (target - origin) / t + Vector3.up * (0.5f * grav * t);

            var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.name = "Water";
            Destroy(go.GetComponent<Collider>());
            go.transform.localScale = Vector3.one * 0.45f;
            go.transform.position = origin;
            if (waterMaterial != null) go.GetComponent<Renderer>().sharedMaterial = waterMaterial;
            var proj = go.AddComponent<EnemyProjectile>();
            proj.damage = damage;
            proj.water = true;
            // The projectile must fall with this same value, or the throw will not land on the
            // target.
            proj.gravity = grav;
            proj.radius = 0.2f;
            proj.splashRadius = splashRadius;
            proj.knockback = knockback;
            proj.owner = gameObject;
            proj.splashMaterial = waterMaterial;
            proj.Launch(launchVelocity);

            LanlerixSfx.Play("swing", origin, 0.8f, 0.8f);
        }

        Vector3 LeadPoint(float t)
        {
            var vel = PlayerTarget.Velocity;
            vel.y = 0;
            return PlayerTarget.Position + vel * t;
        }

        Vector3 Ground(Vector3 p)
        {
            // Casts from 3 m above the point to 7 m below it, ignoring triggers.
            if (Physics.Raycast(p + Vector3.up * 3f, Vector3.down, out var hit, 10f, ~0, QueryTriggerInteraction.Ignore)
                && !PlayerTarget.Is(hit.collider))
                return hit.point;
            // When the ray hits the player or hits nothing, the point is placed at the player's
            // height instead.
            return new Vector3(p.x, PlayerTarget.Position.y, p.z);
        }

        bool SeesPlayer()
        {
            var from = transform.position + Vector3.up * 1.6f;
            var to = PlayerTarget.Chest;
            var dir = to - from;
            // RaycastNonAlloc results are not sorted, so any blocking collider along the segment
            // hides the player, whatever its order.
            int n = Physics.RaycastNonAlloc(from, dir.normalized, rayHits, dir.magnitude, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                var c = rayHits[i].collider;
                if (c.transform.IsChildOf(transform)) continue;
                if (PlayerTarget.Is(c)) continue;
                if (c.GetComponentInParent<Enemy>() != null) continue;
                // Self, the player, other enemies and other damageables do not block sight; only
                // level geometry does.
                if (c.GetComponentInParent<IDamageable>() != null) continue;
                return false;
            }
            return true;
        }

        void CancelAttack()
        {
            telegraph.Hide();
            // The cooldown restarts only when an attack was actually in progress, so a stun while
            // chasing does not delay the next attack.
            if (state is State.Windup or State.Strike or State.Charge)
                cooldownTimer = UnityEngine.Random.Range(cooldown.x, cooldown.y);
            charging = false;
            ReleaseToken();
            // Undoes the speed scaling from PlayAttack.
            if (animator != null) animator.speed = 1f;
        }

        bool TryToken()
        {
            if (hasToken) return true;
            // Stays false when no slot is free; Think then sends the enemy to Hold or Chase.
            hasToken = WaveDirector.TakeMeleeSlot();
            return hasToken;
        }

        void ReleaseToken()
        {
            // Returns a slot only when one is held, so calling this from several paths never
            // returns a slot twice.
            if (!hasToken) return;
            hasToken = false;
            WaveDirector.ReturnMeleeSlot();
        }

        /// <summary>Шаг в сторону dir с обходом или перешагиванием препятствий; поворот к face (или к dir).</summary>
        Vector3 Steer(Vector3 dir, float speed, float dt, Vector3? face = null)
        {
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.0001f) return Vector3.zero;
            dir.Normalize();

            // A running sidestep takes over from the requested direction until its timer runs out.
            if (avoidTimer > 0f)
            {
                avoidTimer -= dt;
                dir = avoidDir;
            }
            else if (grounded && Blocked(dir, 1f) && !Blocked(dir, 1.6f, 2.1f) && !Blocked(Vector3.up, 1.2f))
            {
                // низкое препятствие — перешагнуть, а не упираться
                velocity.y = 7.5f;
                grounded = false;
            }
            else if (grounded && Blocked(dir, 1.2f))
            {
                // упёрлись — искать свободное направление в сторону
                foreach (float off in new[] { 40f, -40f, 75f, -75f, 110f, -110f })
                {
                    // Tries the angles in pairs of rising size, starting on this enemy's strafe
                    // side; if all six are blocked, the step keeps the blocked direction and
                    // Simulate stops it.
                    var d = Quaternion.Euler(0f, off * strafeSign, 0f) * dir;
                    // The chosen gap is kept for 0.6 s so the enemy does not flip between
                    // directions every frame.
                    if (!Blocked(d, 1.4f)) { avoidDir = d; avoidTimer = 0.6f; dir = d; break; }
                }
            }

            // разворот не зависит от обхода — он лишь меняет направление шага
            var lookDir = face ?? dir;
            lookDir.y = 0;
            if (lookDir.sqrMagnitude > 0.0001f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(lookDir.normalized), turnSpeed * dt);
            // Speed is applied to the unit direction, so callers choose the speed and Separation
            // is added afterwards.
            return dir * speed;
        }

        /// <summary>Не стоять вплотную к соседу: расталкивание на 1.3 м.</summary>
        Vector3 Separation()
        {
            Vector3 push = Vector3.zero;
            foreach (var e in All)
            {
                if (e == this) continue;
                var d = Flat(transform.position - e.transform.position);
                float dist = d.magnitude;
                // The push grows as neighbours close in: at 0.5 m apart it is (1.3 − 0.5)·3 = 2.4
                // m/s away. Exact overlaps are skipped because they have no direction.
                if (dist < 1.3f && dist > 0.001f) push += (d / dist) * (1.3f - dist) * 3f;
            }
            return push;
        }

        void Simulate(Vector3 walk, float dt)
        {
            // трение по земле
            if (grounded)
            {
                // Exponential damping does not depend on frame rate: with friction 7, horizontal
                // knockback falls to about 0.1% after one second.
                float k = Mathf.Exp(-groundFriction * dt);
                velocity.x *= k;
                velocity.z *= k;
            }
            velocity.y -= gravity * dt;

            // шаг по горизонтали с ограничением препятствиями
            var step = (walk + new Vector3(velocity.x, 0, velocity.z)) * dt;
            // A blocked step cancels both walking and knockback for the frame, so a body is never
            // pushed into a wall.
            if (step.sqrMagnitude > 1e-8f && Blocked(step.normalized, step.magnitude + 0.05f))
            {
                step = Vector3.zero;
                velocity.x = velocity.z = 0;
            }
            var next = transform.position + step + Vector3.up * (velocity.y * dt);

            // земля: рейкаст сверху вниз; попадания у самого начала луча не считаются полом
            float groundY = float.NegativeInfinity;
            // The ray starts 1.2 m above the higher of the current and next positions and reaches
            // 6 m down, so floors 4.8 m below that height are still found.
            Vector3 from = new Vector3(next.x, Mathf.Max(next.y, transform.position.y) + 1.2f, next.z);
            int n = Physics.RaycastNonAlloc(from, Vector3.down, rayHits, 6f, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                var c = rayHits[i].collider;
                if (c.transform.IsChildOf(transform)) continue;
                if (PlayerTarget.Is(c)) continue;
                if (c.GetComponentInParent<Enemy>() != null) continue;
                if (c.GetComponentInParent<IDamageable>() != null) continue;
                if (rayHits[i].point.y > from.y - 0.5f) continue;
                // The highest floor hit wins, so on stacked surfaces the body stands on the top
                // one.
                groundY = Mathf.Max(groundY, rayHits[i].point.y);
            }

            // The body snaps to the floor only when it is within 2 cm and not moving up, so a jump
            // can leave the ground on the frame it starts.
            if (groundY > float.NegativeInfinity && next.y <= groundY + 0.02f && velocity.y <= 0f)
            {
                next.y = groundY;
                velocity.y = 0;
                grounded = true;
            }
            else grounded = groundY > float.NegativeInfinity && next.y - groundY < 0.05f;

            // A body that falls below −50 dies with an empty hit and is not moved.
            if (next.y < -50f) { Die(default); return; }
            transform.position = next;
        }

        /// <summary>Есть ли препятствие в направлении dir (на высоте пояса).</summary>
        bool Blocked(Vector3 dir, float dist, float height = 1f)
        {
            if (dist <= 0f) return false;
            // Casts a 0.3 m sphere from the given height above the feet.
            int n = Physics.SphereCastNonAlloc(transform.position + Vector3.up * height, 0.3f, dir, rayHits, dist, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                var c = rayHits[i].collider;
                if (c.transform.IsChildOf(transform)) continue;
                if (rayHits[i].distance <= 0f) continue; // пересечение в начале каста не считается
                if (PlayerTarget.Is(c)) continue;
                if (c.GetComponentInParent<Enemy>() != null) continue;
                // The player, enemies and damageables are not treated as walls; only level
                // geometry blocks movement.
                if (c.GetComponentInParent<IDamageable>() != null) continue;
                return true;
            }
            return false;
        }

        void Play(string clip, float fade = 0.2f, bool restart = false)
        {
            if (animator == null || animator.runtimeAnimatorController == null)
            {
                // Without a working animator, only the clip name is recorded, so the repeat check
                // still behaves the same.
                anim = clip;
                return;
            }
            // Repeated requests for the playing clip are ignored unless restart is set, so the
            // per-frame calls from Think do not restart the fade.
            if (!restart && anim == clip) return;
            anim = clip;
            // Resets the speed that PlayAttack may have changed before the cross-fade.
            animator.speed = 1f;
            animator.CrossFadeInFixedTime(clip, fade);
        }

        void PlayAttack(string clip, float windupTime)
        {
            Play(clip, 0.08f, restart: true);
            // клип доходит до удара за windupTime секунд
            if (animator != null && clipLength.TryGetValue(clip, out float len) && windupTime > 0.05f)
                animator.speed = Mathf.Clamp(len * clipStrikeAt / windupTime, 0.3f, 3f);
        }

        static Vector3 Flat(Vector3 v)
        {
            // Drops height so distances and directions are measured on the ground plane.
            v.y = 0;
            return v;
        }
    }
}
