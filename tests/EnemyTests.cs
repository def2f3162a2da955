/*
 * Spawns single enemies from WaveDirector templates into a battle with the director turned off.
 * Frames are stepped until the player's fuel drops or a cap is reached, checking each kind's
 * movement, telegraph, projectile and damage. Further tests cover splash radius, the Executioner's
 * charge and poise, burning, and how the killing blow's kind moves and hides the body. Spawn turns
 * each enemy toward the origin, and Center is a point 0.9 along the enemy's up axis.
 */
using System.Linq;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using UnityEngine;
using Xunit;

namespace Lanlerix.Tests
{
    public class EnemyTests
    {
        [Fact]
        public void MeleeEnemyChasesTelegraphsItsWindupAndStrikes()
        {
            using var game = new Game();
            var fuel = Village(game);
            var enemy = Spawn(EnemyKind.Spearman, new Vector3(0f, 0f, -9f));
            bool shown = false;
            // Stops on the first fuel loss from a full 100, or after 300 frames.
            for (int i = 0; i < 300 && fuel.Fuel == 100f; i++)
            {
                EngineHost.Step(Game.Frame);
                // On some Windup frame every child LineRenderer must be on together; after the
                // strike all are off.
                if (enemy.StateName == "Windup")
                    shown |= enemy.GetComponentsInChildren<LineRenderer>().All(l => l.enabled);
            }
            Assert.True(shown);
            Assert.InRange(enemy.transform.position.magnitude, 0f, enemy.attackRange);
            Assert.Equal(100f - enemy.damage, fuel.Fuel);
            Assert.All(enemy.GetComponentsInChildren<LineRenderer>(), l => Assert.False(l.enabled));
        }

        [Fact]
        public void ArcherBacksOffAndShootsArrows()
        {
            using var game = new Game();
            var fuel = Village(game);
            var archer = Spawn(EnemyKind.Archer, new Vector3(0f, 0f, -3f));
            bool arrow = false;
            float far = 0f;
            for (int i = 0; i < 360 && fuel.Fuel == 100f; i++)
            {
                EngineHost.Step(Game.Frame);
                // An arrow is a projectile named Arrow that is not water. far tracks the archer's
                // greatest distance from origin, which must pass 4 from a start of 3.
                arrow |= Object.FindObjectsByType<EnemyProjectile>().Any(p => p.gameObject.name == "Arrow" && !p.water);
                far = Mathf.Max(far, archer.transform.position.magnitude);
            }
            Assert.True(arrow);
            Assert.True(far > 4f);
            Assert.Equal(100f - archer.damage, fuel.Fuel);
        }

        [Fact]
        public void BucketThrowsWaterThatSplashesForDoubleDamage()
        {
            using var game = new Game();
            var fuel = Village(game);
            var bucket = Spawn(EnemyKind.Bucket, new Vector3(0f, 0f, -10f));
            bool water = false;
            for (int i = 0; i < 360 && fuel.Fuel == 100f; i++)
            {
                EngineHost.Step(Game.Frame);
                water |= Object.FindObjectsByType<EnemyProjectile>().Any(p => p.water);
            }
            Assert.True(water);
            // A water hit costs twice the bucket's damage and leaves a particle system named
            // Splash.
            Assert.Equal(100f - 2f * bucket.damage, fuel.Fuel);
            Assert.Contains(Object.FindObjectsByType<ParticleSystem>(), p => p.name == "Splash");
        }

        [Fact]
        public void SplashHitsThePlayerOnlyWithinItsRadius()
        {
            using var game = new Game();
            var fuel = Village(game);
            // Dropped straight down at x 2.5, outside the 1.8 splash radius, it costs nothing; at
            // x 1.2 it costs 20, twice the 10 damage.
            Throw(new Vector3(2.5f, 1f, 0f));
            game.Run(0.5f);
            Assert.Equal(100f, fuel.Fuel);
            Throw(new Vector3(1.2f, 1f, 0f));
            game.Run(0.5f);
            Assert.Equal(80f, fuel.Fuel);
        }

        [Fact]
        public void ExecutionerChargesFromAfarAndLightHitsDoNotBreakItsPoise()
        {
            using var game = new Game();
            var fuel = Village(game);
            var boss = Spawn(EnemyKind.Executioner, new Vector3(0f, 0f, -24f));
            // Once Charge begins, the boss covers 1 to 1.6 m in 0.1 s.
            for (int i = 0; i < 600 && boss.StateName != "Charge"; i++) EngineHost.Step(Game.Frame);
            var at = boss.transform.position;
            game.Run(0.1f);
            Assert.InRange(Vector3.Distance(at, boss.transform.position), 1f, 1.6f);
            for (int i = 0; i < 120 && fuel.Fuel == 100f; i++) EngineHost.Step(Game.Frame);
            Assert.Equal(100f - boss.chargeDamage, fuel.Fuel);

            // A light hit during Windup does not interrupt it; a heavy one stuns.
            for (int i = 0; i < 600 && boss.StateName != "Windup"; i++) EngineHost.Step(Game.Frame);
            boss.TakeHit(new HitInfo { damage = 10f, kind = AttackKind.Light1 });
            Assert.Equal("Windup", boss.StateName);
            boss.TakeHit(new HitInfo { damage = 25f, kind = AttackKind.Heavy });
            Assert.Equal("Stun", boss.StateName);
        }

        [Fact]
        public void BurningHurtsOverTimeAndABurnKillGivesFuelAndTurnsToAsh()
        {
            using var game = new Game();
            // PlayerTarget.fuelPerBurnKill is static, so it is fixed here before the battle
            // starts.
            PlayerTarget.fuelPerBurnKill = 25f;   // a perk left from the last run
            var fuel = Village(game);
            var enemy = Spawn(EnemyKind.Spearman, new Vector3(0f, 0f, -30f));
            enemy.Ignite(3.5f);
            game.Run(1f);
            Assert.True(enemy.Burning);
            // After 1 s of burning, health is down by about burnDps.
            Assert.Equal(enemy.maxHealth - enemy.burnDps, enemy.Health, 0);

            fuel.Drain(50f);
            // Half a point of health is left so the burn does the killing within 0.2 s.
            enemy.TakeHit(new HitInfo { damage = enemy.Health - 0.5f, kind = AttackKind.Light1 });
            game.Run(0.2f);
            Assert.False(enemy.IsAlive);
            Assert.Equal(60f, fuel.Fuel);
            game.Run(1.5f);
            // 1.5 s after death every mesh is hidden and the y scale is below 0.1.
            Assert.True(Hidden(enemy));
            Assert.True(enemy.transform.localScale.y < 0.1f);
        }

        [Fact]
        public void DeathStyleFollowsTheKillingBlow()
        {
            using var game = new Game();
            Village(game);
            // Four bodies, each killed by a different blow kind, are measured 0.35 s later. Heavy
            // throws a spearman 2–4 m; uppercut lifts one high with little drift; a light blow
            // moves one 0.5–1.2 m; the boss barely moves; the last two keep their center at 0.9
            // height.
            var launch = Spawn(EnemyKind.Spearman, new Vector3(6f, 0f, -6f));
            var sky = Spawn(EnemyKind.Spearman, new Vector3(-6f, 0f, -6f));
            var drop = Spawn(EnemyKind.Spearman, new Vector3(6f, 0f, 3f));
            var boss = Spawn(EnemyKind.Executioner, new Vector3(-6f, 0f, 3f));
            game.Run(Game.Frame);
            Kill(launch, AttackKind.Heavy);
            Kill(sky, AttackKind.Uppercut);
            Kill(drop, AttackKind.Light1);
            Kill(boss, AttackKind.Heavy);
            game.Run(0.35f);
            Assert.InRange(Moved(launch, 6f, -6f), 2f, 4f);
            Assert.InRange(Moved(sky, -6f, -6f), 0.3f, 1f);
            Assert.True(Center(sky).y > 3.5f && Center(launch).y > 1.5f);
            Assert.InRange(Moved(drop, 6f, 3f), 0.5f, 1.2f);
            Assert.InRange(Moved(boss, -6f, 3f), 0.1f, 0.3f);
            Assert.Equal(0.9f, Center(drop).y, 2);
            Assert.Equal(0.9f, Center(boss).y, 2);
            game.Run(1.2f);
            Assert.True(Hidden(sky));
            // 1.2 s later only the uppercut body has been hidden.
            Assert.False(Hidden(launch) || Hidden(drop) || Hidden(boss));
        }

        static ZhdanFuel Village(Game game)
        {
            var player = game.Battle();
            // Turned off after the battle starts, so the tests spawn enemies themselves.
            WaveDirector.Instance.enabled = false;
            return player.GetComponent<ZhdanFuel>();
        }

        static Enemy Spawn(EnemyKind kind, Vector3 at)
        {
            var template = WaveDirector.Instance.templates.First(t => t.kind == kind);
            // LookRotation(-at) faces the spawn toward the origin; every call here passes a
            // nonzero point.
            var go = Object.Instantiate(template.gameObject, at, Quaternion.LookRotation(-at));
            // The clone copies the template's active state, so it is switched on explicitly.
            go.SetActive(true);
            return go.GetComponent<Enemy>();
        }

        static void Kill(Enemy e, AttackKind hit)
        {
            // Direction keeps only the sign of x, giving ±1 on x for the ±6 spawns; knockback is
            // 10 along it plus 3 up.
            var dir = new Vector3(e.transform.position.x, 0f, 0f).normalized;
            e.TakeHit(new HitInfo { damage = 1000f, kind = hit, direction = dir, knockback = dir * 10f + Vector3.up * 3f });
        }

        static void Throw(Vector3 at)
        {
            // A bare water projectile: 10 damage, 1.8 splash radius, no knockback, launched
            // straight down at 5 m/s.
            var p = new GameObject("Water").AddComponent<EnemyProjectile>();
            p.transform.position = at;
            p.water = true;
            p.damage = 10f;
            p.splashRadius = 1.8f;
            p.knockback = 0f;
            p.Launch(Vector3.down * 5f);
        }

        static Vector3 Center(Enemy e) => e.transform.position + e.transform.up * 0.9f;

        /// <summary>
        /// Horizontal distance of the center from the given spawn x and z.
        /// </summary>
        static float Moved(Enemy e, float x, float z) => new Vector2(Center(e).x - x, Center(e).z - z).magnitude;

        /// <summary>
        /// True when every child MeshRenderer is disabled, and also when there are none.
        /// </summary>
        static bool Hidden(Enemy e) => e.GetComponentsInChildren<MeshRenderer>().All(r => !r.enabled);
    }
}
