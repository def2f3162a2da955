/*
 * Loads the main menu scene and checks, after stepped frames, what it draws and how its objects
 * move. This covers the title fade and camera orbit, the click lock before the title is half
 * visible, the New game, Continue and Exit buttons, the stats line and the torch lights.
 */
using System.Linq;
using Lanlerix.Game;
using UnityEngine;
using Xunit;

namespace Lanlerix.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Last picks the latest match if the title label is drawn more than once.
        /// </summary>
        static float TitleAlpha() => EngineHost.Drawn.Last(s => s.text == "ЖДАН").color.a;

        [Fact]
        public void TitleFadesInWhileTheCameraOrbitsTheHero()
        {
            using var game = new Game();
            game.Load(MainMenu.SceneName);
            EngineHost.Step(Game.Frame);
            var menu = Game.Find<MainMenu>();
            var start = menu.cam.transform.position;
            Assert.Equal(0f, TitleAlpha());

            game.Run(2f);
            Assert.Equal(1f, TitleAlpha(), 3);
            var now = menu.cam.transform.position;
            // Over 2 s the camera has moved, yet its horizontal distance from the focus, with
            // height set aside, still equals the orbit radius.
            Assert.True((now - start).magnitude > 0.1f);
            var flat = now - menu.focus.position;
            flat.y = 0f;
            Assert.Equal(menu.radius, flat.magnitude, 1);
        }

        [Fact]
        public void ClickBeforeTheTitleIsHalfVisibleDoesNothing()
        {
            using var game = new Game();
            GameProgress.Current.wave = 3;
            game.Load(MainMenu.SceneName);
            EngineHost.Step(Game.Frame);
            // One frame after loading, the title is still invisible, so the click neither changes
            // the scene nor resets the saved wave.
            game.Click("Новая игра");
            game.Run(1.5f);
            Assert.Equal(MainMenu.SceneName, Game.Scene);
            Assert.Equal(3, GameProgress.Current.wave);
        }

        [Theory]
        [InlineData(true, "Execution")]
        [InlineData(false, "VillageTest")]
        public void NewGameResetsProgressAndStartsTheFirstStoryScene(bool withExecution, string next)
        {
            // The default build has the execution scene follow a new game. With a build that lacks
            // it, New game goes straight to the village.
            using var game = withExecution ? new Game() : new Game("MainMenu", "VillageTest", "Afterlife");
            var p = GameProgress.Current;
            p.wave = 2;
            p.introSeen = true;
            game.Load(MainMenu.SceneName);
            game.Run(1.5f);
            game.Click("Новая игра");
            // Progress is reset at the click itself, while the scene change only shows after the
            // following second.
            Assert.Equal(0, GameProgress.Current.wave);
            Assert.False(GameProgress.Current.introSeen);
            game.Run(1f);
            Assert.Equal(next, Game.Scene);
        }

        [Fact]
        public void ContinueShowsOnlyWithProgressAndGoesToTheVillage()
        {
            using var game = new Game();
            game.Load(MainMenu.SceneName);
            game.Run(1.5f);
            Assert.False(game.Shows("Продолжить"));

            GameProgress.Current.introSeen = true;
            GameProgress.Current.wave = 2;
            EngineHost.Step(Game.Frame);
            // The button shows the wave one-based, so saved wave 2 reads as wave 3.
            Assert.True(game.Shows("Продолжить · волна 3"));
            game.Click("Продолжить");
            game.Run(1f);
            Assert.Equal("VillageTest", Game.Scene);
            Assert.Equal(2, GameProgress.Current.wave);
        }

        [Fact]
        public void ExitSavesTheProgressAndQuits()
        {
            using var game = new Game();
            GameProgress.Current.wave = 4;
            game.Load(MainMenu.SceneName);
            game.Run(1.5f);
            game.Click("Выход");
            Assert.True(EngineHost.QuitRequested);

            // Restart keeps the prefs file, so reading back wave 4 proves that Exit saved it.
            game.Restart();
            Assert.Equal(4, GameProgress.Current.wave);
        }

        [Fact]
        public void StatsLineShowsOnlyAfterADeathOrABestWave()
        {
            using var game = new Game();
            game.Load(MainMenu.SceneName);
            game.Run(1.5f);
            Assert.False(game.Shows("лучшее"));

            var p = GameProgress.Current;
            p.deaths = 1;
            EngineHost.Step(Game.Frame);
            // With no best wave and wave 0 the line still reads wave 1. Below, best wave 2 and
            // current wave 4 read as wave 5, so the larger of the two is shown plus one.
            Assert.True(game.Shows("лучшее: волна 1 · смертей: 1"));

            p.deaths = 0;
            p.bestWave = 2;
            p.wave = 4;
            EngineHost.Step(Game.Frame);
            Assert.True(game.Shows("лучшее: волна 5 · смертей: 0"));
        }

        [Fact]
        public void TorchesFlickerWithinTheirRangeAndOutOfStep()
        {
            using var game = new Game();
            game.Load(MainMenu.SceneName);
            var torches = Object.FindObjectsByType<TorchFlicker>(FindObjectsInactive.Exclude)
                .Select(t => t.GetComponent<Light>()).ToArray();
            Assert.Equal(2, torches.Length);
            var seen = torches.Select(_ => new System.Collections.Generic.List<float>()).ToArray();
            // 300 frames are 5 s. Over that time each torch must keep its range within 1% of 8 and
            // its intensity between 4.5 and 7.5, swing by more than 0.3, and differ from the other
            // torch's sequence.
            for (int f = 0; f < 300; f++)
            {
                EngineHost.Step(Game.Frame);
                for (int i = 0; i < torches.Length; i++)
                {
                    seen[i].Add(torches[i].intensity);
                    Assert.InRange(torches[i].range, 8f * 0.99f, 8f * 1.01f);
                }
            }
            foreach (var s in seen)
            {
                Assert.All(s, v => Assert.InRange(v, 4.5f, 7.5f));
                Assert.True(s.Max() - s.Min() > 0.3f);
            }
            Assert.NotEqual(seen[0], seen[1]);
        }
    }
}
