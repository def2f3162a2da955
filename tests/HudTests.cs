/*
 * Drives a battle and reads what the HUD drew in the last frame from EngineHost.Drawn. Labels are
 * matched by text, and bars and flashes by their rectangles.
 */
using System.Linq;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class HudTests
    {
        [Fact]
        public void CombatHudShowsFuelMoveSeriesChargeAndHelpAndF1HidesIt()
        {
            using var game = new Game();
            // Draining 12.5 from the full 100 leaves 87.5, which the HUD shows rounded as 88.
            game.Battle().GetComponent<ZhdanFuel>().Drain(12.5f);
            Game.Find<TrainingDummy>().anchored = true;
            game.Run(0.1f);
            Assert.Contains(EngineHost.Drawn, s => s.text == "88");
            Assert.True(game.Shows("G — мрак"));

            // A one-frame left hold and release throws one light attack. A second one 0.3 s later
            // counts as a series of two.
            game.HoldMouse(MouseButton.Left, Game.Frame);
            Assert.Contains(EngineHost.Drawn, s => s.text == "Джеб левой");
            game.Run(0.3f);
            game.HoldMouse(MouseButton.Left, Game.Frame);
            game.Run(0.2f);
            Assert.True(game.Shows("серия ×2"));

            game.Run(2.5f);
            // While the right button is held, the charge bar at (900, 566) widens: its width after
            // 0.3 s lies at least a pixel below its width after 0.6 s. The bar is gone once the
            // button is released.
            EngineHost.SetMouseButton(MouseButton.Right, true);
            game.Run(0.3f);
            var bar = EngineHost.Drawn.Where(s => s.rect.x == 900f && s.rect.y == 566f).ToList();
            game.Run(0.3f);
            var fuller = EngineHost.Drawn.Single(s => s.rect.x == 900f && s.rect.y == 566f);
            Assert.InRange(Assert.Single(bar).rect.width, 1f, fuller.rect.width - 1f);
            EngineHost.SetMouseButton(MouseButton.Right, false);
            game.Run(0.1f);
            Assert.DoesNotContain(EngineHost.Drawn, s => s.rect.x == 900f && s.rect.y == 566f);

            // F1 hides the help line and the combat labels together.
            game.Press(Key.F1);
            Assert.False(game.Shows("G — мрак"));
            Assert.False(game.Shows("ОГОНЬ"));
        }

        [Fact]
        public void GameHudShowsTheWaveLineBannersHurtFlashAndDodge()
        {
            using var game = new Game();
            game.Battle();
            game.Run(4.2f);
            Assert.True(game.Shows("ВОЛНА 1/6"));
            Assert.True(game.Shows("Мужики с вилами"));
            Assert.True(game.Shows("волна 1 · врагов 5"));

            // A plain hit gives a mostly red full-screen flash, and a water hit 0.6 s later gives
            // a bluish one. Neither is still drawn after another 0.6 s.
            PlayerTarget.Damage(10f, false, Vector3.forward, 0f);
            game.Run(Game.Frame);
            var flash = Assert.Single(EngineHost.Drawn, s => s.rect == new Rect(0f, 0f, Screen.width, Screen.height));
            Assert.True(flash.color.r > 0.6f && flash.color.b < 0.15f && flash.color.a > 0.5f);
            game.Run(0.6f);
            PlayerTarget.Damage(10f, true, Vector3.forward, 0f);
            game.Run(Game.Frame);
            flash = Assert.Single(EngineHost.Drawn, s => s.rect == new Rect(0f, 0f, Screen.width, Screen.height));
            Assert.True(flash.color.b > 0.6f && flash.color.r < 0.4f);
            game.Run(0.6f);
            Assert.DoesNotContain(EngineHost.Drawn, s => s.rect == new Rect(0f, 0f, Screen.width, Screen.height));

            // The dodge label is still drawn 0.6 s after the dodged hit and is gone 0.2 s later.
            game.Press(Key.LeftShift);
            PlayerTarget.Damage(10f, false, Vector3.forward, 0f);
            game.Run(0.6f);
            Assert.True(game.Shows("уклонился!"));
            game.Run(0.2f);
            Assert.False(game.Shows("уклонился!"));

            // Clearing the wave shows the banner with the fuel reward, and half a second later the
            // break countdown.
            game.ClearWave();
            Assert.True(game.Shows("ВОЛНА 1 ОТБИТА"));
            Assert.True(game.Shows("+15 топлива"));
            game.Run(0.5f);
            Assert.True(game.Shows("передышка 5 с"));
        }
    }
}
