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
            Assert.Equal(3, GameProgress.Current.bestWave);
            Assert.Equal(new[] { "wrath" }, GameProgress.Current.upgrades);
            Assert.True(GameProgress.CanContinue);

            PlayerPrefs.SetString("lanlerix.progress", "{\"wave\": 4, oops");
            PlayerPrefs.Save();
            game.Restart();
            Assert.Equal(0, GameProgress.Current.wave);
            Assert.Empty(GameProgress.Current.upgrades);
            Assert.False(GameProgress.CanContinue);
        }
    }
}
