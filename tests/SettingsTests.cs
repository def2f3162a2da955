/*
 * Sets the volumes, mouse sensitivity and gloom filter by clicking drawn sliders and buttons, then
 * restarts to check that the values come back from prefs. Also checks that GameSettings.Load reads
 * prefs only on its first call after Game.Restart clears its loaded flag.
 */
using System.Linq;
using Lanlerix.Audio;
using Lanlerix.Game;
using Lanlerix.Movement;
using Lanlerix.Style;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

namespace Lanlerix.Tests
{
    public class SettingsTests
    {
        // The label takes the left 45% of the slider's row and the bar the right 53%.
        static void Slide(string label, float t)
        {
            var r = EngineHost.Drawn.Last(s => s.text == label).rect;
            // The label's width gives the whole row. A 180-wide label means a 400-wide row, so t =
            // 0.25 clicks at r.x + 400 × (0.47 + 0.1325), about 241 px in, past the 2% gap between
            // label and bar.
            float row = r.width / 0.45f;
            EngineHost.SetMousePosition(new Vector2(r.x + row * (0.47f + 0.53f * t), r.center.y));
            EngineHost.SetMouseButton(MouseButton.Left, true);
            EngineHost.Step(Game.Frame);
            EngineHost.SetMouseButton(MouseButton.Left, false);
            EngineHost.Step(Game.Frame);
        }

        [Fact]
        public void MenuSlidersSetTheVolumesAndDoneSavesThem()
        {
            using var game = new Game();
            game.Load(MainMenu.SceneName);
            game.Run(1.5f);
            game.Click("Настройки");
            Assert.False(game.Shows("Новая игра"));
            Slide("Громкость", 0.25f);
            Slide("Музыка", 0.5f);
            Assert.Equal(0.25f, AudioListener.volume, 2);
            Assert.Equal(0.5f, LanlerixMusic.VolumeScale, 2);

            // The done button leaves settings for the main menu buttons and saves the volumes.
            game.Click("Готово");
            Assert.True(game.Shows("Новая игра"));

            game.Restart();
            // The music scale is static and outlives Restart. It is set back to 1 so that only the
            // reload from prefs can bring back 0.5.
            LanlerixMusic.VolumeScale = 1f;
            game.Load(MainMenu.SceneName);
            EngineHost.Step(Game.Frame);
            Assert.Equal(0.25f, AudioListener.volume, 2);
            Assert.Equal(0.5f, LanlerixMusic.VolumeScale, 2);
        }

        [Fact]
        public void PauseSettingsSetMouseAndFilterAndEscSavesThem()
        {
            using var game = new Game();
            var player = game.Battle();
            game.Press(Key.Escape);
            game.Click("Настройки");
            Slide("Мышь", 0.5f);
            game.Click("Манга-фильтр: вкл");
            Assert.Equal(0.16f, player.GetComponent<ZhdanInput>().mouseSensitivity, 3);
            Assert.Equal(0f, Game.Find<MangaGloom>().intensity);

            // Escape leaves settings for the pause screen and saves the settings, as the values
            // read back after Restart show.
            game.Press(Key.Escape);
            Assert.True(game.Shows("ПАУЗА"));

            game.Restart();
            player = game.Battle();
            Assert.Equal(0.16f, player.GetComponent<ZhdanInput>().mouseSensitivity, 3);
            Assert.Equal(0f, Game.Find<MangaGloom>().intensity);
        }

        [Fact]
        public void LoadReadsPlayerPrefsOnlyOnce()
        {
            using var game = new Game();
            PlayerPrefs.SetFloat("lanlerix.volume", 0.3f);
            PlayerPrefs.SetInt("lanlerix.gloom", 0);
            GameSettings.Load();
            Assert.Equal(0.3f, GameSettings.Volume);
            Assert.False(GameSettings.Gloom);
            Assert.Equal(1f, GameSettings.Music);

            // Load has already run, so this second call ignores the new 0.9 in prefs. Apply then
            // pushes the in-memory 0.6 to the listener.
            GameSettings.Volume = 0.6f;
            PlayerPrefs.SetFloat("lanlerix.volume", 0.9f);
            GameSettings.Load();
            GameSettings.Apply();
            Assert.Equal(0.6f, GameSettings.Volume);
            Assert.Equal(0.6f, AudioListener.volume);
        }
    }
}
