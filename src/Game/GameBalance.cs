/*
 * Sets the player's movement and combat tuning from fixed values in code, overwriting whatever the
 * ZhdanMovement and ZhdanCombat components had from the Inspector.
 */
using UnityEngine;
using Lanlerix.Movement;
using Lanlerix.Combat;

namespace Lanlerix.Game
{
    public static class GameBalance
    {
        // Значения управления и боя задаются здесь и перекрывают Инспектор
        public static void Apply(GameObject player)
        {
            // Either component may be missing; each block is skipped on null, so Apply works on an
            // object that has only one of them.
            ZhdanMovement m = player.GetComponent<ZhdanMovement>();
            if (m != null)
            {
                m.runSpeed = 7.5f;
                m.groundAcceleration = 55f;
                m.groundDeceleration = 50f;
                m.groundOverspeedDeceleration = 30f;
                m.airAcceleration = 28f;
                m.airOverspeedDecay = 3f;
                m.jumpSpeed = 12f;
                // Stamina is counted in whole charges, refilled at 0.45 per second, so one charge
                // takes about 2.2 s.
                m.staminaCharges = 2;
                m.staminaRegenPerSecond = 0.45f;
                m.dashSpeed = 26f;
                m.dashDuration = 0.2f;
                m.dashExitSpeed = 8f;
                m.dashJumpSpeed = 18f;
                m.slideMinSpeed = 10f;
                m.slideStartBoost = 2f;
                m.slideMaxSpeed = 18f;
                m.slideFriction = 7f;
                m.slideStopSpeed = 4f;
                m.slamBounceBaseSpeed = 13f;
                m.slamBounceSpeedPerMeter = 0.25f;
                m.slamBounceMaxSpeed = 20f;
                m.maxWallJumps = 1;
                m.wallJumpUpSpeed = 11f;
                m.wallJumpAwaySpeed = 8f;
            }
            ZhdanCombat c = player.GetComponent<ZhdanCombat>();
            if (c != null)
            {
                // Fuel comes per kill and per point of damage; at 0.04 per point, 300 damage gives
                // the same 12 as one kill.
                c.fuelPerKill = 12f;
                c.fuelPerDamage = 0.04f;
            }
        }
    }
}
