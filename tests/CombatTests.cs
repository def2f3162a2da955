/*
 * Exercises ZhdanCombat directly by calling Tick with hand-built CombatInput values at a fixed 10
 * ms step, and reads the hit recorded on the scene's TrainingDummy. ZhdanMovement.Simulate puts
 * the hero into dash, slide and slam states so attacks tied to movement can be checked. Tests
 * cover the light combo, heavy charge damage and slowdown, movement attacks, reach and line of
 * sight, fuel gain and hitstop.
 */
using Lanlerix.Combat;
using Lanlerix.Movement;
using UnityEngine;
using Xunit;

namespace Lanlerix.Tests
{
    public class CombatTests
    {
        /// <summary>
        /// Fixed step so durations map to tick counts: 0.4 s is 40 ticks.
        /// </summary>
        const float Dt = 0.01f;

        /// <summary>
        /// Sends the given input on the first tick and default input afterwards. For 0.4 s that is
        /// one tick plus the loop's 0.01..0.39, 40 in all; for 0.01 s the loop never runs. The
        /// 0.001 margin keeps float drift from adding an extra tick.
        /// </summary>
        static void Tick(ZhdanCombat combat, float seconds, CombatInput first = default)
        {
            combat.Tick(first, Dt);
            for (float t = Dt; t < seconds - 0.001f; t += Dt) combat.Tick(default, Dt);
        }

        /// <summary>
        /// One frame of a fresh press that is also held.
        /// </summary>
        static readonly CombatInput Press = new CombatInput { attackPressed = true, attackHeld = true };

        [Fact]
        public void TheComboGoesLeftRightSwingKeepsABufferedPressBrieflyAndResetsAfterAPause()
        {
            using var game = new Game();
            var combat = game.Battle().GetComponent<ZhdanCombat>();

            // After a pause longer than comboResetTime, the next press starts over at Light1.
            Tick(combat, 0.01f, Press);
            Assert.Equal(AttackKind.Light1, combat.CurrentAttack);
            Tick(combat, 0.4f + combat.comboResetTime);
            Tick(combat, 0.01f, Press);
            Assert.Equal(AttackKind.Light1, combat.CurrentAttack);

            // 0.4 s after a press the swing is over (None), but a press inside the reset window
            // still goes on to Light2. A press made during Light2 comes out as Light3 0.3 s later.
            Tick(combat, 0.4f);
            Assert.Equal(AttackKind.None, combat.CurrentAttack);
            Tick(combat, 0.01f, Press);
            Assert.Equal(AttackKind.Light2, combat.CurrentAttack);
            Tick(combat, 0.3f, Press);
            Assert.Equal(AttackKind.Light3, combat.CurrentAttack);

            // A press during Light3 starts no fourth swing, and 0.3 s later the hero is idle.
            Tick(combat, 0.3f, Press);
            Assert.Equal(AttackKind.Light3, combat.CurrentAttack);
            Tick(combat, 0.3f);
            Assert.Equal(AttackKind.None, combat.CurrentAttack);
        }

        [Fact]
        public void TheHeavyBlowScalesItsDamageWithTheChargeAndSlowsTheRunWhileCharging()
        {
            using var game = new Game();
            var combat = game.Battle().GetComponent<ZhdanCombat>();
            var move = combat.GetComponent<ZhdanMovement>();
            var dummy = Game.Find<TrainingDummy>();
            var hold = new CombatInput { heavyHeld = true };

            // Each row holds heavy, checks charge and the slowed run, then releases for 1 s.
            // Damage is linear from 25 to 60, so at charge 0.5 it is 25 + 0.5·35 = 42.5; 0.05 s
            // still reads as 0 and 2 s tops out at 1.
            foreach (var (seconds, charge, damage) in new[] { (0.05f, 0f, 25f), (0.5f, 0.5f, 42.5f), (2f, 1f, 60f) })
            {
                // heavyHeld alone, with no press flag, keeps the blow charging.
                for (float t = 0f; t < seconds - 0.001f; t += Dt) combat.Tick(hold, Dt);
                Assert.Equal(AttackPhase.Charging, combat.Phase);
                Assert.Equal(charge, combat.Charge01, 0.02);
                Assert.Equal(combat.chargeMoveSpeedMultiplier, move.speedMultiplier);
                // Releasing lets the blow land and sets the speed multiplier back to 1.
                Tick(combat, 1f);
                Assert.Equal(1f, move.speedMultiplier);
                Assert.Equal(AttackKind.Heavy, dummy.LastHit.kind);
                Assert.Equal(damage, dummy.LastHit.damage, 2);
            }
        }

        [Fact]
        public void APressWhileDashingRamsWhileSlidingUppercutsAndASlamLandingHitsAround()
        {
            using var game = new Game();
            var combat = game.Battle().GetComponent<ZhdanCombat>();
            var move = combat.GetComponent<ZhdanMovement>();
            var dummy = Game.Find<TrainingDummy>();

            // A dash begun one frame earlier turns the press into DashStrike, which gives the hero
            // upward and negative-z velocity.
            move.Simulate(new MovementInput { dashPressed = true }, Game.Frame);
            Tick(combat, 0.01f, Press);
            Assert.Equal(AttackKind.DashStrike, combat.CurrentAttack);
            Assert.Equal(AttackKind.DashStrike, dummy.LastHit.kind);
            Assert.True(move.Velocity.y > 0f && move.Velocity.z < 0f);
            Tick(combat, 0.5f);

            // One empty movement step after the teleport comes before the slide input. The press
            // during the slide becomes an Uppercut that ends the slide and lifts the hero.
            move.Teleport(Vector3.zero, 0f);
            move.Simulate(new MovementInput(), Game.Frame);
            move.Simulate(new MovementInput { slidePressed = true, slideHeld = true }, Game.Frame);
            Assert.True(move.IsSliding);
            Tick(combat, 0.1f, Press);
            Assert.Equal(AttackKind.Uppercut, dummy.LastHit.kind);
            Assert.True(move.Velocity.y > 0f && !move.IsSliding);
            Tick(combat, 0.5f);

            // From 3 m up, a slide press in the air and nine empty frames end in a slam landing.
            // Its wave deals slamWaveDamage plus slamWaveDamagePerMeter for each of the 3 m
            // fallen.
            move.Teleport(new Vector3(0f, 3f, 4.4f), 0f);
            var slam = new MovementInput { slidePressed = true };
            // The comma step resets slam to default, so only the first frame carries the press.
            for (int i = 0; i < 10; i++, slam = default) move.Simulate(slam, Game.Frame);
            Assert.Equal(AttackKind.SlamWave, dummy.LastHit.kind);
            Assert.Equal(combat.slamWaveDamage + 3f * combat.slamWaveDamagePerMeter, dummy.LastHit.damage, 0.3);
        }

        [Fact]
        public void AHitNeedsReachAndLineOfSight()
        {
            using var game = new Game();
            var combat = game.Battle().GetComponent<ZhdanCombat>();
            var move = combat.GetComponent<ZhdanMovement>();
            var dummy = Game.Find<TrainingDummy>();

            // From z -0.8 the swing does not reach the dummy.
            move.Teleport(new Vector3(0f, 0f, -0.8f), 0f);
            Tick(combat, 0.5f, Press);
            Assert.Equal(0, dummy.HitCount);

            // 2.2 m apart at this spot the hit is blocked; from 57.8 facing 180°, 1.7 m away on
            // the other side, it lands.
            dummy.transform.position = new Vector3(0f, 0f, 56.1f);
            move.Teleport(new Vector3(0f, 0f, 53.9f), 0f);
            Tick(combat, 0.5f, Press);
            Assert.Equal(0, dummy.HitCount);

            move.Teleport(new Vector3(0f, 0f, 57.8f), 180f);
            Tick(combat, 0.5f, Press);
            Assert.Equal(1, dummy.HitCount);
        }

        [Fact]
        public void HitsGiveFuelPerDamageAndPerKillNothingOnTheDeadAndAShortHitstop()
        {
            using var game = new Game();
            var combat = game.Battle().GetComponent<ZhdanCombat>();
            var fuel = combat.GetComponent<ZhdanFuel>();
            var dummy = Game.Find<TrainingDummy>();
            // Gains are measured from a known 50.
            fuel.Set(50f);

            Tick(combat, 0.1f, Press);
            // One light hit adds light1.damage times fuelPerDamage.
            Assert.Equal(50f + combat.light1.damage * combat.fuelPerDamage, fuel.Fuel, 3);

            // The dummy is left with 4 health, so the next hit deals only 4. Fuel gains
            // 4·fuelPerDamage plus fuelPerKill rather than light1.damage worth.
            dummy.TakeHit(new HitInfo { damage = dummy.Health - 4f });
            fuel.Set(50f);
            Tick(combat, 0.5f);
            Tick(combat, 0.1f, Press);
            Assert.False(dummy.IsAlive);
            Assert.Equal(50f + 4f * combat.fuelPerDamage + combat.fuelPerKill, fuel.Fuel, 3);

            // Hitting the dead dummy adds no fuel and leaves Series unchanged.
            int series = combat.Series;
            Tick(combat, 0.5f, Press);
            Assert.Equal(50f + 4f * combat.fuelPerDamage + combat.fuelPerKill, fuel.Fuel, 3);
            Assert.Equal(series, combat.Series);

            // timeScale stays at hitstopTimeScale for at least one more frame and is back to 1
            // within 0.2 s.
            Assert.Equal(combat.hitstopTimeScale, Time.timeScale);
            EngineHost.Step(Game.Frame);
            Assert.Equal(combat.hitstopTimeScale, Time.timeScale);
            game.Run(0.2f);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
