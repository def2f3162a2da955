/*
 * Steps the execution cutscene frame by frame and checks the order its captions first appear,
 * camera cuts between them, the pyre's particles and light, when the ropes vanish, and the
 * hand-off to the village with introSeen set. Two shorter tests cover the Esc skip and the bound
 * pose aiming each forearm at the knot.
 */
using System.Collections.Generic;
using System.Linq;
using Lanlerix.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Lanlerix.Tests
{
    public class CutsceneTests
    {
        /// <summary>
        /// Caption fragments in the order they must first appear; the final comparison needs every
        /// one, in exactly this order.
        /// </summary>
        static readonly string[] Lines =
        {
            "Зима", "— Вор", "Ждана привязали", "Поп Никодим", "Царь", "Палач Корней", "И поднёс", "Ждан горел",
            "Он был голоден", "Огонь съел", "Ждан сгорел.", "Теперь они одно", "Погаснет огонь", "Теперь горит деревня",
        };

        [Fact]
        public void ExecutionPlaysItsLinesIgnitesThePyreBurnsTheRopesAndLoadsTheVillage()
        {
            using var game = new Game();
            game.Load(GameFlow.ExecutionScene);
            var cut = Game.Find<ExecutionCutscene>();
            var cam = cut.cam.transform;
            var firstFrame = new Dictionary<string, int>();
            var camAt = new List<Vector3>();
            bool ropesWhole = true, litBeforeTorch = false, burning = false;
            float lightAfter = 0f;
            int frame = 0;
            // Runs until the scene changes, capped at 100·60 frames.
            while (Game.Scene == GameFlow.ExecutionScene && frame < 100 * 60)
            {
                EngineHost.Step(Game.Frame);
                frame++;
                foreach (var line in Lines)
                    if (!firstFrame.ContainsKey(line) && game.Shows(line))
                    {
                        firstFrame[line] = frame;
                        // Camera position is sampled at each of the first ten new captions; every
                        // pair of neighbours must be over 1 m apart.
                        if (camAt.Count < 10) camAt.Add(cam.position);
                        // At the torch caption the pyre must still be dark, with no fire playing
                        // and zero light.
                        if (line == "И поднёс") litBeforeTorch = cut.pyreFire.isPlaying || cut.pyreLight.intensity > 0f;
                        if (line == "Огонь съел") ropesWhole = cut.ropes.activeSelf;
                    }
                // On the burning caption's first frame all three pyre systems play, and the light
                // is stored to be checked against 5.
                if (firstFrame.ContainsKey("Ждан горел") && !burning)
                {
                    burning = true;
                    Assert.True(cut.pyreFire.isPlaying && cut.pyreEmbers.isPlaying && cut.pyreSmoke.isPlaying);
                    lightAfter = cut.pyreLight.intensity;
                }
                // Ropes are still on at the earlier fire caption and must be off on every frame
                // from the burned caption on.
                if (firstFrame.ContainsKey("Ждан сгорел.")) Assert.False(cut.ropes.activeSelf);
            }

            Assert.Equal(Lines, firstFrame.OrderBy(kv => kv.Value).Select(kv => kv.Key));
            for (int i = 1; i < camAt.Count; i++) Assert.True((camAt[i] - camAt[i - 1]).magnitude > 1f);
            Assert.False(litBeforeTorch);
            Assert.True(lightAfter > 5f);
            Assert.True(ropesWhole);
            Assert.Equal(GameFlow.VillageScene, Game.Scene);
            Assert.True(GameProgress.Current.introSeen);
        }

        [Fact]
        public void EscSkipsToTheVillageWithTheIntroSeen()
        {
            using var game = new Game();
            game.Load(GameFlow.ExecutionScene);
            game.Run(1f);
            game.Press(Key.Escape);
            Assert.Equal(GameFlow.VillageScene, Game.Scene);
            Assert.True(GameProgress.Current.introSeen);
            // introSeen survives Restart.
            game.Restart();
            Assert.True(GameProgress.Current.introSeen);
        }

        [Fact]
        public void BoundPoseAimsEachForearmAtTheKnot()
        {
            using var game = new Game();
            game.Load(GameFlow.ExecutionScene);
            game.Run(0.1f);
            var pose = Game.Find<BoundPose>();
            foreach (var (fore, hand, side) in new[] { (pose.foreL, pose.handL, -1f), (pose.foreR, pose.handR, 1f) })
            {
                // The wrist target is 5 cm along the anchor's right axis, negative for the left
                // arm. Each forearm must point within 1° of it.
                var wrist = pose.anchor.position + pose.anchor.right * side * 0.05f;
                Assert.True(Vector3.Angle(hand.position - fore.position, wrist - fore.position) < 1f);
            }
        }
    }
}
