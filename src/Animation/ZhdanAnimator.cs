using Lanlerix.Combat;
using Lanlerix.Movement;
using UnityEngine;

namespace Lanlerix.Animation
{
    /// <summary>
    /// Мост между логикой движения и боя и Animator.
    ///
    /// Два слоя, чтобы удар шёл вместе с бегом и прыжком: нижний — состояние
    /// движения и полёт, верхний (маска рук и торса) — удар, который играется
    /// поверх локомоушена. Темп бега подгоняется по горизонтальной скорости,
    /// кадр удара — по фазе удара.
    /// </summary>
    [DefaultExecutionOrder(40)]
    public class ZhdanAnimator : MonoBehaviour
    {
        /// <summary>
        /// Empty fields are filled in Awake from parents or children.
        /// </summary>
        public ZhdanMovement movement;
        public ZhdanCombat combat;
        public Animator animator;

        /// <summary>Состояние нижнего слоя: локомоушен и полёт.</summary>
        public const string Locomotion = "Locomotion";
        public const string Air = "Air";
        public const string Slide = "Slide";
        public const string Dash = "Dash";
        public const string Slam = "Slam";

        /// <summary>Индекс слоя ударов в контроллере (Upper Mask).</summary>
        public const int UpperLayer = 1;

        /// <summary>Скорость, на которую рассчитан клип бега, м/с.</summary>
        [Tooltip("Скорость, на которую рассчитан клип бега, м/с. Быстрее — клип ускоряется")]
        public float runClipSpeed = 9f;

        [Tooltip("Плавность перехода между состояниями нижнего слоя, с")]
        public float crossFade = 0.12f;

        [Tooltip("Как быстро включается и гаснет слой ударов, 1/с")]
        public float upperBlendSpeed = 12f;

        static readonly int SpeedId = Animator.StringToHash("Speed");
        static readonly int VSpeedId = Animator.StringToHash("VSpeed");
        static readonly int LocoRateId = Animator.StringToHash("LocoRate");

        string baseState;
        string upperState;
        float upperWeight;

        void Awake()
        {
            if (movement == null) movement = GetComponentInParent<ZhdanMovement>();
            if (combat == null) combat = GetComponentInParent<ZhdanCombat>();
            if (animator == null) animator = GetComponentInChildren<Animator>();
        }

        void Update()
        {
            if (animator == null || movement == null || animator.runtimeAnimatorController == null)
                return;
            float dt = Time.deltaTime;

            // Priority is Slam, then Dash, Slide, Air and Locomotion last.
            string wanted = Locomotion;
            if (movement.IsSlamming) wanted = Slam;
            else if (movement.IsDashing) wanted = Dash;
            else if (movement.IsSliding) wanted = Slide;
            else if (!movement.IsGrounded) wanted = Air;

            float horizontal = movement.HorizontalSpeed;
            animator.SetFloat(SpeedId, horizontal);
            animator.SetFloat(VSpeedId, movement.Velocity.y);

            // Быстрее записанной скорости клип ускоряется, медленнее — не замедляется.
            animator.SetFloat(LocoRateId,
                Mathf.Max(1f, horizontal / Mathf.Max(0.1f, runClipSpeed)));

            if (wanted != baseState)
            {
                // The first state starts with no fade, since there is nothing to blend from.
                animator.CrossFadeInFixedTime(wanted, baseState == null ? 0f : crossFade, 0);
                baseState = wanted;
            }

            string attackState = null;
            float phaseTime = 0f;
            if (combat != null)
            {
                attackState = StateFor(combat.CurrentAttack);
                if (attackState != null)
                    phaseTime = NormalizedTime(combat.CurrentAttack, combat.Phase,
                                               combat.PhaseProgress, combat.Charge01);
            }

            if (attackState != null)
            {
                // Setting normalized time every frame ties the clip to combat phase instead of its
                // own playback speed.
                animator.Play(attackState, UpperLayer, phaseTime);
                upperState = attackState;
            }
            else if (upperState != null && upperWeight > 0f)
            {
                // Удар кончился: верхний слой остаётся в последнем кадре,
                // гаснет только его вес — проступает локомоушен нижнего слоя.
                animator.Play(upperState, UpperLayer, 1f);
            }

            float target = attackState != null ? 1f : 0f;
            // At 12 per second the layer goes from 0 to full weight in about 0.083 s.
            upperWeight = Mathf.MoveTowards(upperWeight, target, upperBlendSpeed * dt);
            // A controller without the upper layer gets no weight call.
            if (animator.layerCount > UpperLayer)
                animator.SetLayerWeight(UpperLayer, upperWeight);
        }

        /// <summary>Какое состояние верхнего слоя проигрывается для удара. Null — удар не идёт.</summary>
        public static string StateFor(AttackKind kind)
        {
            switch (kind)
            {
                case AttackKind.Light1: return "Jab_L";
                case AttackKind.Light2: return "Jab_R";
                case AttackKind.Light3: return "Hook_R";
                case AttackKind.Heavy: return "Heavy";
                case AttackKind.DashStrike: return "DashStrike";
                case AttackKind.Uppercut: return "Uppercut";
                // None and SlamWave give null, so no upper-layer clip plays.
                default: return null;
            }
        }

        /// <summary>
        /// Доля клипа удара, проигранная к этому моменту. Клип собран так:
        /// 0.00–0.30 замах, 0.30–0.50 удар, 0.50–1.00 возврат.
        /// </summary>
        public static float NormalizedTime(AttackKind kind, AttackPhase phase,
                                           float progress, float charge)
        {
            switch (phase)
            {
                case AttackPhase.Charging:
                    // Charge 0..1 scrubs through the windup only: charge 0.5 gives 0.15.
                    return 0.3f * charge;
                case AttackPhase.Windup:
                    // Тяжёлый держит конец замаха.
                    if (kind == AttackKind.Heavy)
                        return 0.3f;
                    return 0.3f * progress;
                case AttackPhase.Active:
                    // Active progress 0.5 gives 0.4, the middle of the strike.
                    return 0.3f + 0.2f * progress;
                case AttackPhase.Recovery:
                    return 0.5f + 0.5f * progress;
                default:
                    // Idle, or any phase not listed, shows the last frame.
                    return 1f;
            }
        }
    }
}
