/*
 * Turns the hero's movement, combat and fuel events into cues on the shared sound service. Missing
 * references are looked up on the same object in Awake, and OnEnable and OnDisable add and remove
 * the same listeners. Update places footsteps by horizontal distance travelled and sets the volume
 * and pitch of a looping fire sound from fuel and attack charge. Hits and kills play at the hit
 * point. Movement, attack and hurt cues play flat.
 */
using UnityEngine;
using UnityEngine.Events;
using Lanlerix.Combat;
using Lanlerix.Movement;

namespace Lanlerix.Audio
{
    /// <summary>
    /// Everything that is Zhdan's voice: footsteps, jumps, landings, the swing and the hit.
    /// Cues come from movement, combat and fuel events; Update only paces footsteps and the fire.
    /// </summary>
    [DefaultExecutionOrder(90)]
    public class ZhdanSfx : MonoBehaviour
    {
        public ZhdanMovement movement;
        public ZhdanCombat combat;
        public ZhdanFuel fuel;

        [Header("Шаги")]
        [Tooltip("Шаг каждые N метров пути по земле")] public float stepDistance = 1.9f;
        public float stepVolume = 0.55f;

        [Header("Огонь")]
        public AudioClip fireLoop;
        [Tooltip("Громкость треска при пустом и полном топливе")]
        public Vector2 fireVolume = new Vector2(0.08f, 0.35f);

        [Header("Урон")]
        [Tooltip("Потеря топлива меньше этого — без звука боли")]
        public float hurtThreshold = 1.5f;

        AudioSource fireSource;
        float stepAcc;
        Vector3 lastPos;
        float lastFuel = -1f;

        void Awake()
        {
            // Awake runs before OnEnable, so these fallbacks are set before the listeners are
            // added.
            if (movement == null) movement = GetComponent<ZhdanMovement>();
            if (combat == null) combat = GetComponent<ZhdanCombat>();
            if (fuel == null) fuel = GetComponent<ZhdanFuel>();
        }

        void OnEnable()
        {
            if (movement != null)
            {
                movement.onJump.AddListener(OnJump);
                // A wall jump uses the same cue as a normal jump.
                movement.onWallJump.AddListener(OnJump);
                movement.onDash.AddListener(OnDash);
                movement.onSlideStart.AddListener(OnSlide);
                movement.onSlamStart.AddListener(OnSlamStart);
                movement.onSlamLand.AddListener(OnSlamLand);
                movement.onLand.AddListener(OnLand);
            }
            if (combat != null)
            {
                combat.onAttackStart.AddListener(OnAttack);
                combat.onHit.AddListener(OnHit);
                combat.onKill.AddListener(OnKill);
            }
            if (fuel != null) fuel.onChanged.AddListener(OnFuel);
        }

        void OnDisable()
        {
            if (movement != null)
            {
                movement.onJump.RemoveListener(OnJump);
                movement.onWallJump.RemoveListener(OnJump);
                movement.onDash.RemoveListener(OnDash);
                movement.onSlideStart.RemoveListener(OnSlide);
                movement.onSlamStart.RemoveListener(OnSlamStart);
                movement.onSlamLand.RemoveListener(OnSlamLand);
                movement.onLand.RemoveListener(OnLand);
            }
            if (combat != null)
            {
                combat.onAttackStart.RemoveListener(OnAttack);
                combat.onHit.RemoveListener(OnHit);
                combat.onKill.RemoveListener(OnKill);
            }
            if (fuel != null) fuel.onChanged.RemoveListener(OnFuel);
        }

        void Start()
        {
            // lastFuel stays at -1 until this runs, so OnFuel makes no hurt cue for changes that
            // arrive earlier.
            lastPos = transform.position;
            if (fuel != null) lastFuel = fuel.Fuel;
            // Without a fireLoop clip there is no fire source, and Update skips the fire block.
            if (fireLoop != null)
            {
                fireSource = gameObject.AddComponent<AudioSource>();
                fireSource.clip = fireLoop;
                fireSource.loop = true;
                fireSource.spatialBlend = 0f; // it is his own fire — it does not pan
                fireSource.volume = 0f;
                fireSource.Play();
            }
        }

        void Update()
        {
            // Footsteps by distance, not by clock — slow walking does not rattle off steps.
            Vector3 pos = transform.position;
            Vector3 step = pos - lastPos;
            // Only horizontal travel counts, so falling or climbing adds nothing to the step
            // distance.
            step.y = 0f;
            lastPos = pos;
            if (movement != null && movement.IsGrounded && !movement.IsSliding &&
                !movement.IsDashing && step.magnitude < 2f) // ignore teleport-sized jumps
            {
                stepAcc += step.magnitude;
                if (stepAcc >= stepDistance)
                {
                    // The overshoot past stepDistance is discarded rather than carried over.
                    stepAcc = 0f;
                    float speed = movement.HorizontalSpeed;
                    // Speed sets loudness: 4.5 or slower gives 0.5 × 0.55 = 0.275, and 9 gives the
                    // full 0.55, with 1.1 as the cap.
                    LanlerixSfx.Play2D("footstep_snow", stepVolume *
                                       Mathf.Clamp(speed / 9f, 0.5f, 1.1f));
                }
            }
            else stepAcc = stepDistance * 0.6f;

            // Fire whispers; it crackles harder while charging up the punch.
            if (fireSource != null)
            {
                // With no fuel component the fire burns as if full.
                float lit = fuel != null ? fuel.Fuel01 : 1f;
                // At half fuel with the default range, the target is 0.08 + 0.27 × 0.5 = 0.215. A
                // full charge while charging adds 0.15 more.
                float v = Mathf.Lerp(fireVolume.x, fireVolume.y, lit);
                if (combat != null && combat.Phase == AttackPhase.Charging)
                    v += 0.15f * combat.Charge01;
                // Volume moves at most 0.8 per second in unscaled time, so sudden fuel changes
                // fade in or out instead of jumping.
                fireSource.volume = Mathf.MoveTowards(fireSource.volume, v,
                                                      Time.unscaledDeltaTime * 0.8f);
                // Pitch runs from 0.9 when empty to 1.15 when full.
                fireSource.pitch = 0.9f + 0.25f * lit;
            }
        }

        void OnJump() { LanlerixSfx.Play2D("cloth", 0.7f); }
        void OnSlide() { LanlerixSfx.Play2D("footstep_snow", 0.9f, 0.7f); }
        void OnSlamStart() { LanlerixSfx.Play2D("swing", 0.8f, 0.6f); }
        void OnDash() { LanlerixSfx.Play2D("swing", 0.9f, 0.55f); LanlerixSfx.Play2D("fire_burst", 0.45f, 1.3f); }

        void OnLand(float impactSpeed)
        {
            // An impact speed of 12 gives 12/18 + 0.3 ≈ 0.97. From 18 up, the 1.3 request is cut
            // to 1 by the service's clamp.
            if (impactSpeed < 6f) { LanlerixSfx.Play2D("footstep_snow", stepVolume); return; }
            LanlerixSfx.Play2D("land", Mathf.Clamp01(impactSpeed / 18f) + 0.3f);
        }

        void OnSlamLand(float height)
        {
            // Thud plus the flare itself.
            float k = Mathf.Clamp01(height / 12f);
            LanlerixSfx.Play2D("explosion", 0.7f + 0.3f * k, 0.9f - 0.15f * k);
            LanlerixSfx.Play2D("punch_heavy", 0.9f, 0.7f);
            LanlerixSfx.Play2D("fire_burst", 0.8f, 0.8f);
        }

        void OnAttack(AttackKind kind)
        {
            // SlamWave has no case here, so it makes no swing sound.
            switch (kind)
            {
                case AttackKind.Light1:
                case AttackKind.Light2: LanlerixSfx.Play2D("swing", 0.6f, 1.15f); break;
                case AttackKind.Light3: LanlerixSfx.Play2D("swing", 0.8f, 0.95f); break;
                case AttackKind.Heavy:
                    LanlerixSfx.Play2D("swing", 1f, 0.75f);
                    LanlerixSfx.Play2D("fire_burst", 0.4f, 1.1f);
                    break;
                case AttackKind.Uppercut:
                    LanlerixSfx.Play2D("swing", 0.9f, 0.85f);
                    LanlerixSfx.Play2D("fire_burst", 0.5f, 1.2f);
                    break;
                case AttackKind.DashStrike: LanlerixSfx.Play2D("swing", 1f, 0.7f); break;
            }
        }

        void OnHit(AttackKind kind)
        {
            // Hit cues are positioned in the world, unlike the flat movement cues.
            Vector3 at = combat != null ? combat.LastHitPoint : transform.position;
            switch (kind)
            {
                case AttackKind.Light1:
                case AttackKind.Light2: LanlerixSfx.Play("punch_light", at, 0.9f); break;
                case AttackKind.Light3: LanlerixSfx.Play("punch_heavy", at, 0.7f, 1.15f); break;
                case AttackKind.Heavy:
                    // Release strength is Charge01.
                    float charge = combat != null ? combat.Charge01 : 1f;
                    LanlerixSfx.Play("punch_heavy", at, 0.9f + 0.1f * charge, 1.05f - 0.25f * charge);
                    // A full charge gives a punch at volume 1 and pitch 0.8, plus an explosion at
                    // 0.5. At a charge of 0.6 or less there is no explosion.
                    if (charge > 0.6f) LanlerixSfx.Play("explosion", at, 0.5f * charge, 1.2f);
                    break;
                case AttackKind.DashStrike:
                case AttackKind.Uppercut:
                    LanlerixSfx.Play("punch_heavy", at, 1f, 0.9f);
                    LanlerixSfx.Play("fire_burst", at, 0.6f);
                    break;
                case AttackKind.SlamWave: LanlerixSfx.Play("punch_light", at, 0.8f, 0.8f); break;
            }
        }

        void OnKill()
        {
            Vector3 at = combat != null ? combat.LastHitPoint : transform.position;
            LanlerixSfx.Play("fire_burst", at, 0.9f, 0.85f);
        }

        void OnFuel(float value)
        {
            // Only drops of at least hurtThreshold make a sound. Gains and small drops just update
            // lastFuel.
            if (lastFuel >= 0f && lastFuel - value >= hurtThreshold)
            {
                // A drop of 10 gives 0.4, so the hurt cue plays at 0.82. Drops of 25 or more play
                // it at full volume.
                float hit = Mathf.Clamp01((lastFuel - value) / 25f);
                LanlerixSfx.Play2D("hurt_hit", 0.7f + 0.3f * hit, 0.9f);
            }
            lastFuel = value;
        }
    }
}
