/*
 * Checks GameProgress persistence through the test's own prefs file. Save writes the file, and
 * Game.Restart clears the static state so that the next Current reads the file back. Reset and
 * CanContinue are then checked field by field.
 */
using Lanlerix.Game;
using UnityEngine;
using Xunit;

namespace Lanlerix.Tests
{
    public class ProgressTests
    {
        [Fact]
        public void SavedProgressComesBackFromTheFileAndCorruptJsonGivesFreshProgress()
        {
            using var game = new Game();
            var p = GameProgress.Current;
            p.wave = 3;
            p.deaths = 2;
            p.introSeen = true;
            p.upgrades.Add("wrath");
            GameProgress.Save();

            game.Restart();
            Assert.Equal(3, GameProgress.Current.wave);
            Assert.Equal(2, GameProgress.Current.deaths);
            // bestWave was never set here, yet it reads 3, because Save raises it to the saved
            // wave.
            Assert.Equal(3, GameProgress.Current.bestWave);
            Assert.Equal(new[] { "wrath" }, GameProgress.Current.upgrades);
            Assert.True(GameProgress.CanContinue);

            // Malformed JSON under the progress key makes the next load start fresh progress
            // instead of failing.
            PlayerPrefs.SetString("lanlerix.progress", "{\"wave\": 4, oops");
            PlayerPrefs.Save();
            game.Restart();
            Assert.Equal(0, GameProgress.Current.wave);
            Assert.Empty(GameProgress.Current.upgrades);
            Assert.False(GameProgress.CanContinue);
        }

        [Fact]
        public void ResetKeepsOnlyTheBestWaveAndTheTutorialAndIsSaved()
        {
            using var game = new Game();
            var p = GameProgress.Current;
            p.wave = 5;
            p.deaths = 2;
            p.kills = 30;
            p.time = 90f;
            p.introSeen = true;
            p.tutorialDone = true;
            p.upgrades.Add("wrath");
            GameProgress.Save();

            // Reset keeps bestWave, already raised to 5 by the Save above, and tutorialDone, and
            // clears the other fields. The reload after Restart shows that the result was stored.
            GameProgress.Reset();
            game.Restart();
            p = GameProgress.Current;
            Assert.Equal(5, p.bestWave);
            Assert.True(p.tutorialDone);
            Assert.False(p.introSeen);
            Assert.Equal((0, 0, 0, 0f), (p.wave, p.deaths, p.kills, p.time));
            Assert.Empty(p.upgrades);
        }

        [Fact]
        public void BestWaveIsRefreshedOnEverySaveAndNeverDecreases()
        {
            using var game = new Game();
            var p = GameProgress.Current;
            p.wave = 3;
            GameProgress.Save();
            Assert.Equal(3, p.bestWave);
            // Saving a lower wave leaves bestWave at 3, and only a higher wave raises it.
            p.wave = 1;
            GameProgress.Save();
            Assert.Equal(3, p.bestWave);
            p.wave = 6;
            GameProgress.Save();
            Assert.Equal(6, p.bestWave);
        }

        [Fact]
        public void ContinueNeedsTheIntroSeenAndAWaveADeathOrAnUpgrade()
        {
            using var game = new Game();
            var p = GameProgress.Current;
            p.wave = 2;
            // CanContinue needs introSeen plus at least one of a nonzero wave, a death or an
            // upgrade.
            Assert.False(GameProgress.CanContinue);
            p.introSeen = true;
            Assert.True(GameProgress.CanContinue);
            p.wave = 0;
            Assert.False(GameProgress.CanContinue);
            p.deaths = 1;
            Assert.True(GameProgress.CanContinue);
            p.deaths = 0;
            p.upgrades.Add("wrath");
            Assert.True(GameProgress.CanContinue);
        }
    }
}
