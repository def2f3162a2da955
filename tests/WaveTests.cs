/*
 * Checks the wave director's phase flow, spawning, melee slots, relocation and end screens by
 * running battles through Game and EngineHost. WaveDirector.Instance is read after a battle or
 * scene load, and its static melee-slot methods are called directly. Enemies are killed with
 * 1000-damage hits to push phases forward. Every stepping loop has a frame cap, so a stuck phase
 * ends the loop and fails an assertion rather than hanging.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Example;
using Lanlerix.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Lanlerix.Tests
{
    public class WaveTests
    {
        [Fact]
        public void WaveGoesFromIntroToFightingAndABreakWithSpawnsAtThePointsAndFuelBurningOnlyInTheWave()
        {
            using var game = new Game();
            var fuel = game.Battle().GetComponent<ZhdanFuel>();
            var director = WaveDirector.Instance;
            // Fuel drained to 50 is still exactly 50 after 3.8 s of Intro, so no fuel burns before
            // the fighting starts.
            fuel.Drain(50f);
            game.Run(3.8f);
            Assert.Equal(WaveDirector.Phase.Intro, director.CurrentPhase);
            Assert.Equal(50f, fuel.Fuel);

            var seen = new HashSet<Enemy>();
            float before = 0f;
            // Each enemy is checked at a spawn point on the first frame it is seen and killed on
            // the next; before holds the fuel just prior to the step that ends the wave.
            for (int i = 0; i < 1200 && director.CurrentPhase != WaveDirector.Phase.Break; i++)
            {
                foreach (var e in Enemy.All.ToArray())
                {
                    if (seen.Add(e))
                        Assert.Contains(director.spawnPoints, p => Vector3.Distance(p, e.transform.position) < 0.01f);
                    else
                        e.TakeHit(new HitInfo { damage = 1000f });
                }
                before = fuel.Fuel;
                EngineHost.Step(Game.Frame);
            }
            // The wave is five Pitchfork enemies; fuel on the last fighting frame lies between 50
            // − 1.8·3 = 44.6 and 50 − 1.8·1.5 = 47.3, and entering Break adds exactly 15.
            Assert.Equal(5, seen.Count);
            Assert.All(seen, e => Assert.Equal(EnemyKind.Pitchfork, e.kind));
            Assert.InRange(before, 50f - 1.8f * 3f, 50f - 1.8f * 1.5f);
            Assert.Equal(before + 15f, fuel.Fuel, 3);

            // Fuel stays put through 1.6 s of Break; after Digit1 and 3.5 s the director is
            // Fighting with WaveIndex 1.
            game.Run(1.6f);
            Assert.Equal(before + 15f, fuel.Fuel, 3);
            game.Press(Key.Digit1);
            game.Run(3.5f);
            Assert.Equal(WaveDirector.Phase.Fighting, director.CurrentPhase);
            Assert.Equal(1, director.WaveIndex);
        }

        [Fact]
        public void ExecutionerComesFirstAndKillingItInTheLastWaveWinsAtOnce()
        {
            using var game = new Game();
            // Battle(5) starts in a later wave; up to 600 frames wait for the first spawn, which
            // must be a lone Executioner, and although Remaining is above 1, killing it jumps
            // straight to Victory.
            game.Battle(5);
            var director = WaveDirector.Instance;
            for (int i = 0; i < 600 && !Enemy.All.Any(); i++) EngineHost.Step(Game.Frame);
            var boss = Assert.Single(Enemy.All);
            Assert.Equal(EnemyKind.Executioner, boss.kind);
            game.Run(1f);
            Assert.True(director.Remaining > 1);
            boss.TakeHit(new HitInfo { damage = 1000f });
            Assert.Equal(WaveDirector.Phase.Victory, director.CurrentPhase);
        }

        [Fact]
        public void TheWavesMeleeSlotsLimitHowManyStrikeAtOnce()
        {
            using var game = new Game();
            game.Battle(1);
            PlayerTarget.damageMultiplier = 0f;
            var seen = new HashSet<Enemy>();
            int most = 0;
            bool held = false;
            for (int i = 0; i < 900; i++)
            {
                // Each new enemy is moved 4 units from the origin, rotated 51° further per enemy
                // seen, spreading them round; most tracks how many are in Windup, Strike or
                // Recover at once.
                foreach (var e in Enemy.All.Where(seen.Add))
                    e.transform.position = Quaternion.Euler(0f, seen.Count * 51f, 0f) * new Vector3(0f, 0f, 4f);
                EngineHost.Step(Game.Frame);
                most = Mathf.Max(most, Enemy.All.Count(e => e.StateName is "Windup" or "Strike" or "Recover"));
                held |= Enemy.All.Any(e => e.StateName == "Hold");
            }
            // Seven enemies appear but at most three attack together, and at least one is seen
            // waiting in Hold.
            Assert.Equal(7, seen.Count);
            Assert.Equal(3, most);
            Assert.True(held);
        }

        [Fact]
        public void BeginClampsTheStartWave()
        {
            using var game = new Game();
            game.Battle();
            var director = WaveDirector.Instance;
            // -3 is clamped to index -1 and 99 to WaveCount - 2; 4.1 s later the director is
            // Fighting at WaveCount - 1, one past the index Begin stored.
            director.Begin(-3);
            Assert.Equal(-1, director.WaveIndex);
            director.Begin(99);
            Assert.Equal(director.WaveCount - 2, director.WaveIndex);
            game.Run(4.1f);
            Assert.Equal(director.WaveCount - 1, director.WaveIndex);
            Assert.Equal(WaveDirector.Phase.Fighting, director.CurrentPhase);

            // With no waves, Begin(2) clamps to -1 and the director reaches Victory after 4.1 s.
            director.waves.Clear();
            director.Begin(2);
            Assert.Equal(-1, director.WaveIndex);
            game.Run(4.1f);
            Assert.Equal(WaveDirector.Phase.Victory, director.CurrentPhase);
        }

        [Fact]
        public void MeleeSlotsNeverGoBelowZero()
        {
            using var game = new Game();
            game.Battle();
            // Returning slots when none are taken leaves the count at zero, so exactly two takes
            // succeed before MeleeSlotsFull, and one return frees it again.
            for (int i = 0; i < 3; i++) WaveDirector.ReturnMeleeSlot();
            Assert.True(WaveDirector.TakeMeleeSlot());
            Assert.True(WaveDirector.TakeMeleeSlot());
            Assert.False(WaveDirector.TakeMeleeSlot());
            Assert.True(WaveDirector.MeleeSlotsFull);
            WaveDirector.ReturnMeleeSlot();
            Assert.False(WaveDirector.MeleeSlotsFull);
        }

        [Fact]
        public void RelocateFailsWithoutSpawnPointsAndOtherwiseMovesTheEnemyNearer()
        {
            using var game = new Game();
            game.Battle();
            var director = WaveDirector.Instance;
            // An activated copy of the first template placed at (40, 0, 40).
            var go = Object.Instantiate(director.templates[0].gameObject, new Vector3(40f, 0f, 40f), Quaternion.identity);
            go.SetActive(true);
            var enemy = go.GetComponent<Enemy>();
            var points = director.spawnPoints;

            // With an empty spawnPoints array Relocate returns false and leaves the enemy where it
            // was.
            director.spawnPoints = new Vector3[0];
            Assert.False(director.Relocate(enemy));
            Assert.Equal(new Vector3(40f, 0f, 40f), go.transform.position);

            // With points restored the enemy is moved exactly onto one of them, and that point
            // lies 22 from the origin.
            director.spawnPoints = points;
            Assert.True(director.Relocate(enemy));
            Assert.Contains(points, p => p == go.transform.position);
            Assert.Equal(22f, go.transform.position.magnitude, 2);
        }

        [Fact]
        public void WithoutGameFlowTheHudDrawsTheEndScreensAndRRestarts()
        {
            // Only the wave scene is loaded, so the HUD itself must draw the end screens and
            // handle R.
            using var game = new Game(Scenes.WaveScene);
            game.Load(Scenes.WaveScene);
            game.Run(0.1f);
            var director = WaveDirector.Instance;
            Assert.Equal(WaveDirector.Phase.Intro, director.CurrentPhase);
            // Draining all fuel gives GameOver with timeScale 0, and the HUD shows the game-over
            // text and the R hint.
            Game.Find<ZhdanFuel>().Drain(1000f);
            game.Run(0.1f);
            Assert.Equal(WaveDirector.Phase.GameOver, director.CurrentPhase);
            Assert.Equal(0f, Time.timeScale);
            Assert.True(game.Shows("ОГОНЬ ПОГАС"));
            Assert.True(game.Shows("R — заново"));
            // R reloads the same scene, which creates a new WaveDirector instance.
            game.Press(Key.R);
            Assert.NotSame(director, WaveDirector.Instance);
            Assert.Equal(Scenes.WaveScene, Game.Scene);

            // On the reloaded scene, Begin(5) and killing the first spawned enemy make the HUD
            // show the victory text and its R hint.
            WaveDirector.Instance.Begin(5);
            for (int i = 0; i < 600 && !Enemy.All.Any(); i++) EngineHost.Step(Game.Frame);
            game.Run(Game.Frame);
            Enemy.All[0].TakeHit(new HitInfo { damage = 1000f });
            game.Run(0.1f);
            Assert.True(game.Shows("ДЕРЕВНЯ ОТБИТА"));
            Assert.True(game.Shows("R — ещё раз"));
        }
    }
}
