/*
 * Drives a non-hostile townsperson that can be hit. Update runs one state per frame. The calm
 * states (Idle, Walk, Act) hand off to each other through EnterCalm, NextLeg and WalkTo. Fear and
 * hits interrupt them with Cower, Flee, Hit, Down and GetUp. Each branch picks a horizontal walk
 * velocity, and Simulate then applies it together with knockback, gravity, wall checks and ground
 * snapping. TakeHit is the only entry point from outside: it changes health, velocity and state,
 * and Update resolves them afterwards.
 */
using Lanlerix.Combat;
using UnityEngine;

namespace Lanlerix.Animation
{
    /// <summary>
    /// Городской житель: заставит города не быть мёртвыми декорациями.
    /// Не враг: простой автомат настроения — ходит или стоит → пугается,
    /// если Ждан бьёт рядом → после удара пятится или бежит прочь →
    /// приходит в себя. Физика своя, лёгкая.
    /// </summary>
    [RequireComponent(typeof(CapsuleCollider))]
    public class VillagerNpc : MonoBehaviour, IDamageable
    {
        /// <summary>
        /// Guard and Patrol are the two roles left out of Fearful, so they never cower or flee.
        /// Patrol is also not in NextLeg's stationary list, so it walks the waypoints like a
        /// Wanderer.
        /// </summary>
        public enum Role
        {
            [Tooltip("ходит между точками")] Wanderer,
            [Tooltip("стоит и разговаривает")] Talker,
            [Tooltip("молится на месте")] Prayer,
            [Tooltip("стоит на посту, не убегает")] Guard,
            [Tooltip("ходит дозором между точками, не убегает")] Patrol,
            [Tooltip("просто стоит")] Stander,
        }

        /// <summary>
        /// Wanderer and Patrol use the waypoints or a random wander. Talker, Prayer, Guard and
        /// Stander stay at their spawn point and loop an activity clip.
        /// </summary>
        public Role role;
        [Tooltip("Точки маршрута (мир). Пусто — бродит вокруг места появления")]
        public Vector3[] waypoints = new Vector3[0];
        [Tooltip("Радиус прогулки без точек, м")] public float wanderRadius = 6f;

        [Header("Движение")]
        public float walkSpeed = 1.3f;
        public float runSpeed = 4.2f;
        public float turnSpeed = 240f;
        public float idleTimeMin = 2f;
        public float idleTimeMax = 6f;
        public float gravity = 25f;
        /// <summary>
        /// Applied as exp(-groundFriction*dt) each grounded frame. At 6/s and dt 0.02 a knockback
        /// keeps about 89% of its speed per frame.
        /// </summary>
        [Tooltip("Гашение скорости отлёта на земле, 1/с")] public float groundFriction = 6f;

        [Header("Бой")]
        public float maxHealth = 60f;
        /// <summary>
        /// Clamped to at least 0.1 when dividing, so a zero mass does not produce an infinite
        /// knockback.
        /// </summary>
        [Tooltip("Масса: отлёт от удара делится на неё")] public float mass = 1f;
        public float hitStunTime = 0.35f;
        public float downTime = 4.5f;
        public float fleeTime = 3.5f;
        /// <summary>
        /// Compared squared against the distance to the hero, and only while the hero's
        /// CurrentAttack is not None.
        /// </summary>
        [Tooltip("Жители пугаются, если Ждан бьёт ближе этого, м")] public float fearRadius = 4f;

        public Animator animator;

        float health;
        bool grounded = true;
        State state;
        float timer;
        Vector3 velocity;
        int waypoint;
        /// <summary>
        /// Walk destination set by WalkTo. Flee does not use it; it steers toward a point computed
        /// each frame.
        /// </summary>
        Vector3 target;
        /// <summary>
        /// Spawn position. Stationary roles return here and wanderers circle it. A fall below -50
        /// teleports the villager back here.
        /// </summary>
        Vector3 home;
        /// <summary>
        /// Spawn facing. Act states turn back toward it after being knocked or turned toward the
        /// hero.
        /// </summary>
        Quaternion actRotation;
        /// <summary>
        /// Last clip requested through Play. It is kept even without an animator, so AnimState
        /// still reports the logical clip.
        /// </summary>
        string anim;
        Transform hero;
        ZhdanCombat heroCombat;
        CapsuleCollider capsule;
        /// <summary>
        /// One buffer shared by every villager and by both Blocked and Simulate. Each caller reads
        /// its results immediately, before the next cast overwrites them.
        /// </summary>
        static readonly RaycastHit[] hits = new RaycastHit[12];

        /// <summary>Сколько в нём крови.</summary>
        public float Health => health;

        /// <summary>Жив ли (IDamageable).</summary>
        public bool IsAlive => health > 0f;

        /// <summary>Какой клип играет (для тестов и HUD).</summary>
        public string AnimState => anim;

        bool Fearful => role == Role.Wanderer || role == Role.Talker
            || role == Role.Prayer || role == Role.Stander;

        void Awake()
        {
            health = maxHealth;
            home = transform.position;
            actRotation = transform.rotation;
            capsule = GetComponent<CapsuleCollider>();
            if (animator == null) animator = GetComponentInChildren<Animator>();
        }

        void Start()
        {
            // The first ZhdanCombat found becomes the hero. If there is none, Scared stays false,
            // Flee stands still and FaceHero does nothing.
            heroCombat = FindAnyObjectByType<ZhdanCombat>();
            if (heroCombat != null) hero = heroCombat.transform;
            // Mathf.Max keeps the range non-empty when there are no waypoints, so the index is 0.
            waypoint = Random.Range(0, Mathf.Max(1, waypoints.Length));
            // A random 0–2 s first wait keeps villagers spawned together out of step.
            // Non-wandering roles ignore it and pick their own activity time.
            EnterCalm(Random.Range(0f, 2f));
        }

        /// <summary>
        /// Удар (IDamageable). Отлёт делится на массу. Без здоровья житель
        /// падает, потом встаёт с полным здоровьем.
        /// </summary>
        public HitResult TakeHit(in HitInfo hit)
        {
            // While Down or GetUp, health is 0, so further hits are ignored until GetUp restores
            // full health.
            if (!IsAlive) return new HitResult();
            // Damage is capped at the remaining health. With 20 health and a 35 damage hit, 20 is
            // dealt and reported.
            float dealt = Mathf.Min(health, hit.damage);
            health -= dealt;

            velocity += hit.knockback / Mathf.Max(0.1f, mass);
            // Only a noticeable upward push lifts the villager off the ground, which disables
            // ground friction until Simulate finds the floor again.
            if (velocity.y > 0.5f) grounded = false;

            // Turns to face opposite the hit direction, flattened. A nearly vertical hit leaves
            // the rotation unchanged.
            Vector3 toward = -hit.direction;
            toward.y = 0f;
            if (toward.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.LookRotation(toward.normalized);

            if (health <= 0f)
            {
                state = State.Down;
                timer = downTime;
                // No restart, so a Death already playing is not restarted. The villager stays down
                // for downTime, then GetUp follows.
                Play("Death", 0.08f, restart: false);
                return new HitResult { damageDealt = dealt, killed = true };
            }

            state = State.Hit;
            timer = hitStunTime;
            // Restarted on every hit so repeated blows each replay the flinch. The stun time
            // resets as well.
            Play("Hit", 0.05f, restart: true);
            return new HitResult { damageDealt = dealt, killed = false };
        }

        void Update()
        {
            // Timer counts down in every state. Each branch only reacts once it reaches zero.
            float dt = Time.deltaTime;
            timer -= dt;
            Vector3 walk = Vector3.zero;

            switch (state)
            {
                case State.Idle:
                case State.Act:
                    // Fear is checked before the timer, so a nearby attack interrupts any activity
                    // at once.
                    if (Scared()) EnterCower();
                    else
                    {
                        if (state == State.Act)
                            transform.rotation = Quaternion.RotateTowards(
                                transform.rotation, actRotation, turnSpeed * dt);
                        // Idle and Act both end through NextLeg, which chooses between walking and
                        // another round of EnterCalm.
                        if (timer <= 0f) NextLeg();
                    }
                    break;

                case State.Walk:
                    if (Scared()) EnterCower();
                    else
                    {
                        // Steer may itself call EnterCalm when a wall blocks the path. The state
                        // then leaves Walk this frame.
                        walk = Steer(target, walkSpeed, dt);
                        // A leg ends within 0.4 m of the target, or when the time budget from
                        // WalkTo runs out, so an unreachable point cannot trap the villager.
                        if (Flat(target - transform.position).magnitude < 0.4f
                            || timer <= 0f)
                            EnterCalm(Random.Range(idleTimeMin, idleTimeMax));
                    }
                    break;

                case State.Flee:
                    // With no hero the villager stands in Flee until the timer ends.
                    if (hero != null)
                    {
                        // The run point is 4 m directly away from the hero and is recomputed each
                        // frame. If the hero stands on the villager, it runs forward instead.
                        Vector3 away = Flat(transform.position - hero.position);
                        if (away.sqrMagnitude < 0.01f) away = transform.forward;
                        walk = Steer(transform.position + away.normalized * 4f,
                                     runSpeed, dt);
                    }
                    if (timer <= 0f)
                        EnterCalm(Random.Range(idleTimeMin, idleTimeMax));
                    break;

                case State.Cower:
                    if (timer <= 0f) EnterCalm(1f);
                    break;

                case State.Hit:
                    if (timer <= 0f)
                    {
                        // Fearful roles run after the stun. Guard and Patrol turn to the hero and
                        // settle after 1–2.5 s.
                        if (Fearful) { state = State.Flee; timer = fleeTime;
                                       Play("Run", restart: false); }
                        else { FaceHero(); EnterCalm(Random.Range(1f, 2.5f)); }
                    }
                    break;

                case State.Down:
                    // GetUp lasts a fixed 1.25 s.
                    if (timer <= 0f) { state = State.GetUp; timer = 1.25f;
                                       Play("GetUp", 0.05f, restart: true); }
                    break;

                case State.GetUp:
                    // Health is only refilled here, so IsAlive stays false for the whole downTime
                    // plus 1.25 s.
                    if (timer <= 0f) { health = maxHealth; EnterCalm(Random.Range(0.5f, 1.5f)); }
                    break;
            }

            // Runs in every state, so knockback, gravity and landing still apply while cowering,
            // stunned or down.
            Simulate(walk, dt);
        }

        bool Scared()
        {
            if (!Fearful || heroCombat == null
                || heroCombat.CurrentAttack == AttackKind.None) return false;
            // The distance is three-dimensional, so a hero attacking on a floor above or below can
            // still frighten villagers within the radius.
            Vector3 d = hero.position - transform.position;
            return d.sqrMagnitude < fearRadius * fearRadius;
        }

        void EnterCower()
        {
            state = State.Cower;
            // Random duration so a crowd does not recover in unison. Cower returns to calm after
            // it with a 1 s wait.
            timer = Random.Range(1.5f, 2.5f);
            FaceHero();
            Play("Cower", restart: false);
        }

        /// <summary>
        /// The wait argument only matters for Wanderer and Patrol. The other roles enter Act with
        /// their own random duration and clip.
        /// </summary>
        void EnterCalm(float wait)
        {
            switch (role)
            {
                case Role.Talker:
                    state = State.Act; timer = Random.Range(5f, 10f);
                    Play("Talk", restart: false);
                    break;
                case Role.Prayer:
                    state = State.Act; timer = Random.Range(6f, 12f);
                    Play("Pray", restart: false);
                    break;
                case Role.Guard:
                case Role.Stander:
                    state = State.Act; timer = Random.Range(4f, 8f);
                    Play("Idle", restart: false);
                    break;
                default:
                    state = State.Idle; timer = wait;
                    Play("Idle", restart: false);
                    break;
            }
        }

        /// <summary>Куда идти дальше, когда пауза кончилась.</summary>
        void NextLeg()
        {
            // Same set as the Act roles in EnterCalm. After an Act round they either walk home or
            // start another Act round.
            if (role == Role.Talker || role == Role.Prayer
                || role == Role.Guard || role == Role.Stander)
            {
                // Стоячие роли возвращаются на своё место, если их сдвинуло.
                if (Flat(home - transform.position).magnitude > 0.6f) WalkTo(home);
                else EnterCalm(0f);
                return;
            }
            if (waypoints != null && waypoints.Length > 0)
            {
                waypoint = (waypoint + 1) % waypoints.Length;
                WalkTo(waypoints[waypoint]);
                return;
            }
            // Random point within wanderRadius of home on the horizontal plane. Its height is
            // taken from home and ignored by movement, which is flat.
            Vector2 ofs = Random.insideUnitCircle * wanderRadius;
            WalkTo(home + new Vector3(ofs.x, 0f, ofs.y));
        }

        void WalkTo(Vector3 p)
        {
            target = p;
            state = State.Walk;
            // Time budget is the flat distance divided by walk speed, plus 3 s. For 6 m at 1.3 m/s
            // that gives about 4.6 + 3 = 7.6 s.
            timer = Flat(p - transform.position).magnitude / Mathf.Max(0.1f, walkSpeed) + 3f;
            Play("Walk", restart: false);
        }

        void FaceHero()
        {
            if (hero == null) return;
            Vector3 d = Flat(hero.position - transform.position);
            if (d.sqrMagnitude > 0.01f)
                transform.rotation = Quaternion.LookRotation(d.normalized);
        }

        /// <summary>Курс к точке; стена на курсе — стоит и ждёт, а не ползёт.</summary>
        Vector3 Steer(Vector3 to, float speed, float dt)
        {
            Vector3 d = Flat(to - transform.position);
            // Already at the target: no movement and no turning.
            if (d.sqrMagnitude < 0.0001f) return Vector3.zero;
            Quaternion want = Quaternion.LookRotation(d.normalized);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, want,
                                                          turnSpeed * dt);
            // Checks along the current facing, not the wanted direction, so a villager still
            // turning may be stopped by a wall it is about to turn away from.
            if (Blocked(transform.forward, 0.7f))
            {
                // Only a walking villager gives up its leg. A fleeing one just stops for this
                // frame and tries again next frame.
                if (state == State.Walk) EnterCalm(Random.Range(0.5f, 1.5f));
                return Vector3.zero;
            }
            return transform.forward * speed;
        }

        void Simulate(Vector3 walk, float dt)
        {
            if (grounded)
            {
                // Экспоненциально и для любого шага: Mathf.Lerp(vel, 0, dt*k)
                // при dt > 1/k даёт скачок скорости в обратную сторону.
                float f = Mathf.Exp(-groundFriction * dt);
                velocity.x *= f;
                velocity.z *= f;
            }
            // Gravity accumulates even when grounded. The floor snap below zeroes it each frame
            // the villager stands.
            velocity.y -= gravity * dt;

            Vector3 pos = transform.position;
            // Walk speed and horizontal knockback move together. Vertical motion is added
            // separately so wall blocking never cancels falling.
            Vector3 moveV = (walk + new Vector3(velocity.x, 0f, velocity.z)) * dt;
            // Стена по ходу: стоим, иначе вжимается в геометрию.
            if (moveV.sqrMagnitude > 1e-8f
                && Blocked(moveV.normalized, moveV.magnitude + 0.05f))
            {
                moveV = Vector3.zero;
                // Knockback into a wall is discarded instead of being kept for later frames.
                velocity.x = velocity.z = 0f;
            }
            Vector3 np = pos + moveV + Vector3.up * (velocity.y * dt);

            float floor = float.NegativeInfinity;
            // Луч пола пускается чуть выше ног: попадания у самой головы не считаются полом.
            Vector3 origin = new Vector3(np.x, Mathf.Max(np.y, pos.y) + 1.2f, np.z);
            int n = Physics.RaycastNonAlloc(origin, Vector3.down, hits, 4f, ~0,
                                             QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                // The villager's own colliders and those of other villagers are never treated as
                // floor, so villagers do not stand on each other.
                if (hits[i].collider.transform.IsChildOf(transform)
                    || hits[i].collider.GetComponentInParent<VillagerNpc>() != null)
                    continue;
                if (hits[i].point.y > origin.y - 0.5f) continue; // над головой: потолок/рамка двери
                floor = Mathf.Max(floor, hits[i].point.y);
            }
            // Snaps to the highest floor hit only while not rising, so an upward knockback is not
            // cancelled on its first frame.
            if (floor > float.NegativeInfinity && np.y <= floor + 0.02f && velocity.y <= 0f)
            {
                np.y = floor;
                velocity.y = 0f;
                grounded = true;
            }
            else grounded = floor > float.NegativeInfinity && (np.y - floor) < 0.05f;

            // Safety net for falling through the world. The villager is reset to home with all
            // motion cleared.
            if (np.y < -50f) { np = home; velocity = Vector3.zero; }
            transform.position = np;
        }

        /// <summary>Есть ли перед жителем стена (луч по корпусу, пол мимо).</summary>
        bool Blocked(Vector3 dir, float dist)
        {
            // A zero distance means no movement, so nothing can block.
            if (dist <= 0f) return false;
            // A 0.3 m sphere at 1 m height, so low steps and the floor under the feet are not seen
            // as walls.
            int n = Physics.SphereCastNonAlloc(transform.position + Vector3.up * 1.0f,
                0.3f, dir, hits, dist, ~0, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < n; i++)
            {
                if (hits[i].collider.transform.IsChildOf(transform)) continue;
                // Hits with zero distance are colliders already overlapping the sphere at its
                // start. They are skipped so the villager is not frozen inside geometry it
                // touches.
                if (hits[i].distance <= 0f) continue;
                return true;
            }
            return false;
        }

        void Play(string clip, float fade = 0.2f, bool restart = false)
        {
            // Without a playable controller only the name is recorded, so the state logic still
            // runs in tests.
            if (animator == null || animator.runtimeAnimatorController == null)
            {
                anim = clip;
                return;
            }
            // Without restart, asking for the clip already playing does nothing. Per-frame calls
            // such as Run in Flee do not restart the fade.
            if (!restart && anim == clip) return;
            anim = clip;
            animator.CrossFadeInFixedTime(clip, fade, 0);
        }

        static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            if (waypoints == null) return;
            for (int i = 0; i < waypoints.Length; i++)
            {
                Gizmos.DrawSphere(waypoints[i], 0.2f);
                // The modulo draws the closing segment back to the first point, matching the
                // cyclic order NextLeg uses.
                Gizmos.DrawLine(waypoints[i], waypoints[(i + 1) % waypoints.Length]);
            }
        }

        /// <summary>
        /// Idle and Act are calm. Walk and Flee move. Cower, Hit, Down and GetUp are timed
        /// reactions that return to calm through EnterCalm.
        /// </summary>
        enum State { Idle, Walk, Act, Flee, Cower, Hit, Down, GetUp }
    }
}
