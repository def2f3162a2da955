/*
 * Positions the two visible fists each frame from the movement and combat state, with no animation
 * clips. A target pose is built from the rest positions, then layered with run bob, slide tuck,
 * dash pull-back, a per-attack offset scaled by the strike's extension, and a drop during the slam
 * flash. The current positions then ease toward that pose. It reads the combat component's Phase,
 * PhaseProgress, CurrentAttack, Charge01 and SlamFlash, so it only follows that state and never
 * changes it.
 */
using Lanlerix.Movement;
using UnityEngine;

namespace Lanlerix.Combat
{
    /// <summary>
    /// Видимые кулаки Ждана: без анимации выражают вес, замах и попадание.
    ///
    /// Позы — локально к камере: кулак тянется в свою точку, а поверх этого
    /// накладывается то, что идёт само: покачивание при беге, просадка в слайде, выброс на ударе.
    /// Поэтому кулаки при смене позы не «телепортируются», а догоняют.
    /// </summary>
    [DefaultExecutionOrder(60)]
    public class ZhdanFistsView : MonoBehaviour
    {
        public ZhdanCombat combat;
        public ZhdanMovement movement;
        public Transform leftFist;
        public Transform rightFist;

        [Header("Позы (локально к камере, м)")]
        public Vector3 leftRest = new Vector3(-0.32f, -0.3f, 0.5f);

        public Vector3 rightRest = new Vector3(0.32f, -0.3f, 0.5f);

        [Tooltip("Насколько далеко выбрасывается кулак")]
        public float punchReach = 0.45f;

        public float followSpeed = 28f;

        [Tooltip("Покачивание при беге")]
        public float bobAmount = 0.025f;

        /// <summary>
        /// lPos and rPos carry the eased positions between frames. Awake seeds them with the rest
        /// poses.
        /// </summary>
        float bobPhase;
        Vector3 lPos, rPos;

        void Awake()
        {
            if (combat == null) combat = GetComponentInParent<ZhdanCombat>();
            if (movement == null) movement = GetComponentInParent<ZhdanMovement>();
            lPos = leftRest;
            rPos = rightRest;
        }

        void LateUpdate()
        {
            if (combat == null || movement == null) return;
            float dt = Time.deltaTime;

            Vector3 l = leftRest, r = rightRest;
            float spd = movement.HorizontalSpeed;
            if (movement.IsGrounded && !movement.IsSliding && spd > 1f)
            {
                // The bob advances 0.9 radians per meter run. The fists move in opposite
                // directions, and the phase keeps its value while standing.
                bobPhase += spd * dt * 0.9f;
                float b = Mathf.Sin(bobPhase) * bobAmount;
                l.y += b;
                r.y -= b;
            }

            if (movement.IsSliding)
            {
                // в слайде руки прижаты
                l += new Vector3(-0.05f, -0.06f, -0.05f);
                r += new Vector3(0.05f, -0.06f, -0.05f);
            }

            // в дэше без тарана руки отведены назад
            if (movement.IsDashing && combat.CurrentAttack != AttackKind.DashStrike)
            {
                l.z -= 0.1f;
                r.z -= 0.1f;
            }

            // Every attack offset below is multiplied by this extension, so it follows windup,
            // active and recovery.
            float ext = Extension(combat.Phase, combat.PhaseProgress);
            var reach = Vector3.forward * punchReach;
            switch (combat.CurrentAttack)
            {
                case AttackKind.Light1:
                    l += reach * ext + Vector3.right * 0.22f * ext;
                    break;
                case AttackKind.Light2:
                    r += reach * ext + Vector3.left * 0.22f * ext;
                    break;
                case AttackKind.Light3:
                    // размашистый — правая идёт дугой, левая отводится
                    r += new Vector3(-0.4f * ext, 0.08f * ext, 0.35f * ext);
                    l.z -= 0.08f * ext;
                    break;
                case AttackKind.Heavy:
                    if (combat.Phase == AttackPhase.Charging)
                    {
                        // замах: кулак отводится назад, на полном заряде дрожит
                        float ch = combat.Charge01;
                        r += new Vector3(0.05f * ch, -0.05f * ch, -0.28f * ch);
                        // At full charge, the fist jitters up to 6 mm each frame.
                        if (ch >= 1f) r += Random.insideUnitSphere * 0.006f;
                    }
                    else
                    {
                        r += new Vector3(-0.25f * ext, 0.05f * ext, 0.65f * ext);
                    }

                    break;
                case AttackKind.DashStrike:
                    // таран: обе руки вперёд
                    l += reach * 1.1f * ext + Vector3.right * 0.18f * ext;
                    r += reach * 1.1f * ext + Vector3.left * 0.18f * ext;
                    break;
                case AttackKind.Uppercut:
                    // The −0.15 baseline dips further during windup, then rises: at extension 1,
                    // the fist is 0.45 m above rest.
                    r += new Vector3(-0.12f * ext, -0.15f + 0.6f * ext, 0.25f * ext);
                    break;
            }

            if (combat.SlamFlash > 0f)
            {
                // удар оземь: руки бьют вниз
                l.y -= 0.3f;
                r.y -= 0.3f;
            }

            // Exponential smoothing that does not depend on frame rate: at 60 fps, t = 1 −
            // e^(−28/60) ≈ 0.37 of the gap per frame.
            float t = 1f - Mathf.Exp(-followSpeed * dt);
            lPos = Vector3.Lerp(lPos, l, t);
            rPos = Vector3.Lerp(rPos, r, t);
            if (leftFist != null) leftFist.localPosition = lPos;
            if (rightFist != null) rightFist.localPosition = rPos;
        }

        /// <summary>0 — сложены, 1 — кулак вперёд; на замахе чуть назад.</summary>
        static float Extension(AttackPhase phase, float p)
        {
            switch (phase)
            {
                // Windup pulls back to −0.2. The active phase starts at 0.6 and reaches 1.
                // Recovery eases back as 1 − p², so halfway through it is still 0.75. Idle and
                // Charging give 0.
                case AttackPhase.Windup: return -0.2f * p;
                case AttackPhase.Active: return Mathf.Lerp(0.6f, 1f, p);
                case AttackPhase.Recovery: return 1f - p * p;
                default: return 0f;
            }
        }
    }
}
