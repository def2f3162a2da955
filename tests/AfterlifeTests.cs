/*
 * Drives the afterlife scene through the Game wrapper and checks what it shows and where it leads.
 * Each test first sets GameProgress fields, then loads the scene. It then feeds key presses, mouse
 * clicks and timed runs, and checks the text Game.Shows reports, the scene Game.Scene names, and
 * the progress left afterwards. Next is the shared step that advances the talk. WatchEnding steps
 * frame by frame and records the order in which ending lines first appear.
 */
using System.Collections.Generic;
using Lanlerix.Game;
using Lanlerix.Movement;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class AfterlifeTests
    {
        /// <summary>
        /// The last line of the limbo talk; tests wait for it before pressing an answer key, and
        /// use its absence to find where the talk stands.
        /// </summary>
        const string Question = "Будешь ещё убивать?";

        /// <summary>
        /// One advance of the talk: a Space press, then half a second so the next line has time to
        /// appear before anything is checked.
        /// </summary>
        static void Next(Game game)
        {
            game.Press(Key.Space);
            game.Run(0.5f);
        }

        // Steps until the end card shows and returns the given lines in the order they first appeared.
        static List<string> WatchEnding(Game game, params string[] lines)
        {
            var seen = new List<string>();
            // Stops after 3600 frames, so an end card that never shows ends the loop instead of
            // hanging the test.
            for (int f = 0; f < 60 * 60 && !game.Shows("КОНЕЦ"); f++)
            {
                EngineHost.Step(Game.Frame);
                // Every line is checked on every frame but added only on its first sighting, so
                // the list keeps first-appearance order without duplicates.
                foreach (var line in lines)
                    if (!seen.Contains(line) && game.Shows(line)) seen.Add(line);
            }
            return seen;
        }

        [Fact]
        public void WalkingToLimboStartsTheTalkAndAnswerOneReturnsToTheVillage()
        {
            using var game = new Game();
            game.Load(GameFlow.AfterlifeScene);
            game.Run(0.5f);
            Assert.True(game.Shows("Иди к Лимбу"));
            game.Hold(Key.W, 0.5f);
            // After half a second of holding W, the speed must already be 7.5 to one decimal
            // place.
            Assert.Equal(7.5f, Game.Find<ZhdanMovement>().HorizontalSpeed, 1);
            // Further walking and waiting must bring the walker to Limbo: the prompt is gone and
            // the talk's first line shows.
            game.Hold(Key.W, 2.5f);
            game.Run(1.5f);
            Assert.False(game.Shows("Иди к Лимбу"));
            Assert.True(game.Shows("Здесь нет ни снега"));

            // Four advances from the first line reach the question.
            for (int i = 0; i < 4; i++) Next(game);
            game.Run(1f);
            Assert.True(game.Shows(Question));
            game.Press(Key.Digit1);
            // Answer 1 must have changed the scene to the village within 1.6 seconds.
            game.Run(1.6f);
            Assert.Equal(GameFlow.VillageScene, Game.Scene);
        }

        [Fact]
        public void EStartsTheTalkClicksAdvanceItAndAnswerTwoEndsInHeavenThenTheMenu()
        {
            using var game = new Game();
            // A nonzero wave, so the final check that it reads 0 shows that answer 2 resets
            // progress.
            GameProgress.Current.wave = 3;
            game.Load(GameFlow.AfterlifeScene);
            game.Run(0.5f);
            game.Press(Key.E);
            // Each one-frame left click does what a Space advance does, so four clicks reach the
            // question here as four Next calls do in the walking test.
            for (int i = 0; i < 4; i++)
            {
                game.Run(0.5f);
                game.HoldMouse(MouseButton.Left, Game.Frame);
            }
            game.Run(1f);
            Assert.True(game.Shows(Question));
            game.Press(Key.Digit2);

            var seen = WatchEnding(game, "Ждан опустил руки", "Снег над деревней", "Он не стал мстить");
            Assert.Equal(new[] { "Ждан опустил руки", "Снег над деревней", "Он не стал мстить" }, seen);
            // The closing line must show 1.1 seconds after the end card appears.
            game.Run(1.1f);
            Assert.True(game.Shows("Ждан в раю"));
            Next(game);
            game.Run(1.5f);
            Assert.Equal(MainMenu.SceneName, Game.Scene);
            Assert.Equal(0, GameProgress.Current.wave);
        }

        [Fact]
        public void VictoryPlaysTheHellEndingAndItsCardWaitsASecondBeforeResetting()
        {
            using var game = new Game();
            var p = GameProgress.Current;
            p.wave = 4;
            p.kills = 12;
            p.deaths = 1;
            // Wave, kills and deaths are saved before the scene loads; the hell ending reads them
            // back in its kills and deaths line.
            GameProgress.Save();
            // Setting the next afterlife to Hell makes the scene play that ending as soon as it
            // loads, with no talk.
            GameProgress.NextAfterlife = GameProgress.Afterlife.Hell;
            game.Load(GameFlow.AfterlifeScene);
            var life = Game.Find<Afterlife>();

            var seen = WatchEnding(game, "Палач Корней упал", "Деревни больше нет", "Убито: 12. Смертей: 1", "Огонь, который не гаснет");
            Assert.Equal(new[] { "Палач Корней упал", "Деревни больше нет", "Убито: 12. Смертей: 1", "Огонь, который не гаснет" }, seen);
            Assert.True(life.hellFire.gameObject.activeSelf && life.hellFire.isPlaying);
            Assert.True(game.Shows("Ждан в аду"));

            // This advance comes within a second of the card, so the scene stays and the wave is
            // still 4.
            Next(game);
            game.Run(1.5f);
            Assert.Equal(GameFlow.AfterlifeScene, Game.Scene);
            Assert.Equal(4, GameProgress.Current.wave);

            // This second advance comes well over a second after the card, so it leads to the
            // menu.
            Next(game);
            game.Run(1.5f);
            Assert.Equal(MainMenu.SceneName, Game.Scene);
            Assert.Equal(0, GameProgress.Current.wave);
            // The wave resets to 0, but the best wave keeps the 4 reached.
            Assert.Equal(4, GameProgress.Current.bestWave);
        }

        [Theory]
        [InlineData(1, "Здесь нет ни снега", 5)]
        [InlineData(2, "Опять ты", 3)]
        [InlineData(5, "Это 5-я смерть", 3)]
        public void LimboLinesDependOnDeaths(int deaths, string first, int count)
        {
            using var game = new Game();
            GameProgress.Current.deaths = deaths;
            game.Load(GameFlow.AfterlifeScene);
            game.Run(0.5f);
            game.Press(Key.E);
            game.Run(1.5f);
            Assert.True(game.Shows(first));
            for (int i = 0; i < count - 2; i++) Next(game);
            game.Run(1f);
            Assert.False(game.Shows(Question));
            Next(game);
            game.Run(1f);
            Assert.True(game.Shows(Question));
        }
    }
}
