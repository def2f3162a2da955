using System;
using Lanlerix.Combat;
using Lanlerix.Movement;
using Lanlerix.Vfx;
using UnityEngine;

namespace Lanlerix.Enemies
{
    /// <summary>
    /// Enemies hit the player through here: health is the flame. Damage from below eats the fuel,
    /// shoves the body, shakes the lens; repeated hits inside the grace window don't stack.
    /// </summary>
    public static class PlayerTarget
    {
        public static ZhdanMovement Movement { get; private set; }
        public static ZhdanFuel Fuel { get; private set; }
        public static ZhdanCameraFx CameraFx { get; private set; }
        public static Transform Transform { get; private set; }
        public static ZhdanFireVfx Fx { get; private set; }

        public static float graceTime = 0.3f;
        public static float damageMultiplier = 1f;       // from perks
        public static bool igniteAll;                    // perk: everything burns bigger
        public static float fuelPerBurnKill = 10f;       // perk: Последний вздох
        public static float killBlastDamage;             // perk: each burn-kill explodes
        static float graceUntil;

        public static event Action<float, bool, Vector3> Hurt;   // amount (after perks), water?, from
        public static event Action<Vector3> Dodged;              // dove clean through an attack

        /// <summary>
        /// Lookups are cached. The search runs again only once Movement is null or destroyed, and
        /// then the grace window resets for the new player.
        /// </summary>
        public static bool Find()
        {
            if (Movement != null)
            {
                return true;
            }
            Movement = UnityEngine.Object.FindAnyObjectByType<ZhdanMovement>();
            if (Movement == null)
            {
                return false;
            }
            Transform = Movement.transform;
            Fuel = Movement.GetComponent<ZhdanFuel>();
            CameraFx = Movement.GetComponentInChildren<ZhdanCameraFx>();
            Fx = Movement.GetComponent<ZhdanFireVfx>();
            graceUntil = 0f;
            return true;
        }

        /// <summary>
        /// Clears perks, cached components and every event subscriber. Listeners must subscribe
        /// again afterwards.
        /// </summary>
        public static void Reset()
        {
            Movement = null;
            Fuel = null;
            CameraFx = null;
            Transform = null;
            Fx = null;
            damageMultiplier = 1f;
            igniteAll = false;
            fuelPerBurnKill = 10f;
            killBlastDamage = 0f;
            Hurt = null;
            Dodged = null;
            graceUntil = 0f;
        }

        /// <summary>
        /// A player without ZhdanFuel counts as alive.
        /// </summary>
        public static bool Alive => Find() && (Fuel == null || !Fuel.IsEmpty);
        /// <summary>
        /// Returns the origin when there is no player.
        /// </summary>
        public static Vector3 Position => Find() ? Transform.position : Vector3.zero;
        public static Vector3 Chest => Position + Vector3.up * 1.2f;
        public static Vector3 Velocity => Find() ? Movement.Velocity : Vector3.zero;

        /// <summary>
        /// Any collider under the player's hierarchy counts, not just the root.
        /// </summary>
        public static bool Is(Collider c) => Find() && c != null && c.transform.IsChildOf(Transform);

        /// <returns>True if the hit landed (player not dodging / not in grace).</returns>
        public static bool Damage(float amount, bool water, Vector3 from, float knockback, float knockUp = 2f)
        {
            if (!Alive)
            {
                return false;
            }
            // Checked before grace, so a dodge always raises Dodged even inside the grace window.
            if (Movement.IsInvulnerable)
            {
                Dodged?.Invoke(from);
                return false;
            }
            if (Time.time < graceUntil)
            {
                return false;
            }
            // Uses scaled Time.time: while paused, the grace window does not run out.
            graceUntil = Time.time + graceTime;
            float dmg = amount * damageMultiplier;
            if (Fuel != null)
            {
                Fuel.Drain(dmg, water);
            }

            Vector3 away = Position - from;
            away.y = 0f;
            // An attacker standing on the player pushes the player straight backwards.
            away = away.sqrMagnitude > 0.001f ? away.normalized : -Transform.forward;
            if (knockback > 0f)
            {
                // knockUp applies only when knockback is positive.
                Movement.AddImpulse(away * knockback + Vector3.up * knockUp);
            }
            if (CameraFx != null)
            {
                // dmg 10 gives a shake of 0.10. It is clamped to 0.05..0.25, so 35 or more damage
                // hits the cap.
                CameraFx.AddShake(Mathf.Clamp(0.04f + dmg * 0.006f, 0.05f, 0.25f));
                // the camera is heavy in this moveset: whiplash, not a spring — kick back the way you were thrown
                Vector3 local = Transform.InverseTransformDirection(away);
                // The sign of the lateral kick follows which side of the player the push goes to.
                CameraFx.Punch(new Vector3(-6f, local.x > 0 ? 5f : -5f, local.x > 0 ? -4f : 4f));
            }
            if (water)
            {
                Audio.LanlerixSfx.Play2D("splash", 1f, 0.9f);
            }
            // Raised last, so listeners see fuel already drained. dmg includes damageMultiplier.
            Hurt?.Invoke(dmg, water, from);
            return true;
        }
    }
}
