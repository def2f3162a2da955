/*
 * Drives a battle scene frame by frame and checks villager behaviour through each villager's
 * AnimState, Health and position. Each test builds a fresh Game, starts a battle, then looks
 * villagers up by role with a helper that expects exactly one villager per role. The first test
 * watches the idle routines for 960 frames, then provokes the talker with an attack aimed away
 * from it and one aimed at it. The second hits the guard directly with a hand-built HitInfo, and
 * the third downs the prayer and waits out its down time.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlerix.Animation;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class VillagerTests
    {
        /// <summary>
        /// Single throws when a role has zero or several villagers, so every lookup also asserts
        /// that the scene holds exactly one villager of that role.
        /// </summary>
        static VillagerNpc Villager(VillagerNpc.Role role) =>
            Object.FindObjectsByType<VillagerNpc>().Single(v => v.role == role);

        /// <summary>
        /// The direction is the normalized knockback; for Vector3.zero Unity's normalized gives
        /// zero, so those blows carry no direction.
        /// </summary>
        static HitInfo Blow(float damage, Vector3 knockback) =>
            new HitInfo { damage = damage, knockback = knockback, direction = knockback.normalized };

        [Fact]
        public void VillagersWanderPatrolTalkPrayStandAndGuardThenCowerAndFleeWhenTheHeroFightsNear()
        {
            using var game = new Game();
            var hero = game.Battle().GetComponent<ZhdanMovement>();
            PlayerTarget.damageMultiplier = 0f;
            var wanderer = Villager(VillagerNpc.Role.Wanderer);
            var patrol = Villager(VillagerNpc.Role.Patrol);
            var home = wanderer.transform.position;
            bool walked = false;
            var reached = new HashSet<Vector3>();
            // Each pass is one Game.Frame step; walked latches once the wanderer is ever seen in
            // Walk, and the HashSet collapses repeat visits, so reached holds each distinct
            // waypoint the patrol came within 0.45 of.
            for (int i = 0; i < 960; i++)
            {
                EngineHost.Step(Game.Frame);
                walked |= wanderer.AnimState == "Walk";
                reached.UnionWith(patrol.waypoints.Where(p => Vector3.Distance(p, patrol.transform.position) < 0.45f));
            }
            Assert.True(walked);
            Assert.True(Vector3.Distance(home, wanderer.transform.position) > 0.3f);
            // At least two distinct waypoints must be visited, so a patrol that only stays near
            // one point fails.
            Assert.True(reached.Count >= 2);
            Assert.Equal("Talk", Villager(VillagerNpc.Role.Talker).AnimState);
            Assert.Equal("Pray", Villager(VillagerNpc.Role.Prayer).AnimState);
            Assert.Equal("Idle", Villager(VillagerNpc.Role.Guard).AnimState);
            Assert.Equal("Idle", Villager(VillagerNpc.Role.Stander).AnimState);

            var talker = Villager(VillagerNpc.Role.Talker);
            var spot = talker.transform.position;
            // The hero stands 1.5 behind the talker on -z with heading 180, facing away, so the
            // one-frame click cannot land; the talker must cower from the nearby attack alone and
            // keep full health for at least half a second.
            hero.Teleport(spot + new Vector3(0f, 0f, -1.5f), 180f);
            game.HoldMouse(MouseButton.Left, Game.Frame);
            Assert.Equal("Cower", talker.AnimState);
            game.Run(0.5f);
            Assert.Equal("Cower", talker.AnimState);
            Assert.Equal(talker.maxHealth, talker.Health);

            // Turned to heading 0, the hero now faces the talker, and a click after the 2.5 s run
            // lands within 0.1 s, putting it in Hit with reduced health.
            hero.Teleport(spot + new Vector3(0f, 0f, -1.5f), 0f);
            game.Run(2.5f);
            game.HoldMouse(MouseButton.Left, Game.Frame);
            game.Run(0.1f);
            Assert.Equal("Hit", talker.AnimState);
            Assert.True(talker.Health < talker.maxHealth);
            // After 1.5 s more the talker is running and already more than 3.5 from the hero,
            // which started 1.5 away.
            game.Run(1.5f);
            Assert.Equal("Run", talker.AnimState);
            Assert.True(Vector3.Distance(talker.transform.position, hero.transform.position) > 3.5f);
        }

        [Fact]
        public void AGuardDoesNotCowerOrFleeTurnsToTheHeroWhenHitAndReturnsToItsPost()
        {
            using var game = new Game();
            var hero = game.Battle().GetComponent<ZhdanMovement>();
            var guard = Villager(VillagerNpc.Role.Guard);
            var post = guard.transform.position;
            // The guard is 3 units on -x from the hero, and heading 90 turns the hero's forward to
            // +x, away from the guard.
            hero.Teleport(post + new Vector3(3f, 0f, 0f), 90f);
            game.Run(0.5f);

            // Combat is ticked directly with attackPressed for 0.01 s; one frame later the guard
            // is still Idle, so a nearby attack alone does not make it cower.
            hero.GetComponent<ZhdanCombat>().Tick(new CombatInput { attackPressed = true }, 0.01f);
            EngineHost.Step(Game.Frame);
            Assert.Equal("Idle", guard.AnimState);

            // The knockback points along -x, so the blow comes from +x; a forward whose dot with
            // +x exceeds 0.99 means the guard has turned back toward the hero.
            guard.TakeHit(Blow(10f, new Vector3(-8f, 0f, 0f)));
            Assert.Equal("Hit", guard.AnimState);
            Assert.True(Vector3.Dot(guard.transform.forward, Vector3.right) > 0.99f);
            game.Run(0.5f);
            Assert.Equal("Idle", guard.AnimState);
            // Half a second later it is Idle again but more than 0.8 from its post, so the
            // knockback really moved it; within 10 s more it has walked back to within 0.6.
            Assert.True(Vector3.Distance(post, guard.transform.position) > 0.8f);

            game.Run(10f);
            Assert.True(Vector3.Distance(post, guard.transform.position) < 0.6f);
        }

        [Fact]
        public void ADownedVillagerIgnoresHitsAndGetsUpWithFullHealth()
        {
            using var game = new Game();
            game.Battle();
            var prayer = Villager(VillagerNpc.Role.Prayer);

            // A 100-damage blow kills the prayer, and damageDealt must equal maxHealth, the health
            // actually removed.
            var result = prayer.TakeHit(Blow(100f, Vector3.zero));
            Assert.True(result.killed);
            Assert.Equal(prayer.maxHealth, result.damageDealt);
            Assert.Equal("Death", prayer.AnimState);
            // While downed, a further hit returns the default value of TakeHit's result type.
            Assert.Equal(default, prayer.TakeHit(Blow(10f, Vector3.zero)));

            // Just past downTime the villager is in GetUp yet IsAlive is still false; 1.3 s later
            // it has full health and is praying again.
            game.Run(prayer.downTime + 0.1f);
            Assert.Equal("GetUp", prayer.AnimState);
            Assert.False(prayer.IsAlive);
            game.Run(1.3f);
            Assert.Equal(prayer.maxHealth, prayer.Health);
            Assert.Equal("Pray", prayer.AnimState);
        }
    }
}
