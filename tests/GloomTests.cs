/*
 * Checks that the gloom filter's intensity flips between 1 and 0, both from the G key in battle
 * and from the filter button in the pause settings, with the help line and the button label
 * following the state.
 */
using Lanlerix.Style;
using UnityEngine.InputSystem;
using Xunit;

namespace Lanlerix.Tests
{
    public class GloomTests
    {
        [Fact]
        public void GTogglesTheFilterAndTheHelpLineShowsIt()
        {
            using var game = new Game();
            game.Battle();
            var gloom = Game.Find<MangaGloom>();
            Assert.True(game.Shows("G — мрак (вкл)"));

            game.Press(Key.G);
            Assert.Equal(0f, gloom.intensity);
            Assert.True(game.Shows("G — мрак (выкл)"));

            game.Press(Key.G);
            Assert.Equal(1f, gloom.intensity);
            Assert.True(game.Shows("G — мрак (вкл)"));
        }

        [Fact]
        public void SettingsButtonSwitchesTheFilterOffAndOn()
        {
            using var game = new Game();
            game.Battle();
            var gloom = Game.Find<MangaGloom>();
            game.Press(Key.Escape);
            // Escape opens the pause menu, which leads to the filter button. The button's label
            // names the current state, so each click looks up the other label.
            game.Click("Настройки");

            game.Click("Манга-фильтр: вкл");
            Assert.Equal(0f, gloom.intensity);
            game.Click("Манга-фильтр: выкл");
            Assert.Equal(1f, gloom.intensity);
            Assert.True(game.Shows("Манга-фильтр: вкл"));
        }
    }
}
