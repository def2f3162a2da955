using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Example;
using Lanlerix.Game;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lanlerix.Tests
{
    /// <summary>
    /// One run of the game for a test: its own PlayerPrefs file, the example's scene builders,
    /// and frames and devices driven through the stand-in's host driver.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public const float Frame = 1f / 60f;
        readonly string prefs = Path.Combine(Path.GetTempPath(), $"lanlerix-test-{Guid.NewGuid():N}.json");

        readonly string[] build;
        int errors;

        public Game(params string[] build)
        {
            this.build = build.Length > 0 ? build : Scenes.Build;
            Restart();
            UnityEngine.Random.InitState(7);
        }

        /// <summary>As a new process: the world, time, input and the game's statics start over; the prefs file stays.</summary>
        public void Restart()
        {
            // A script exception before the restart still fails the test.
            errors += EngineHost.Errors;
            EngineHost.Reset();
            EngineHost.PrefsPath = prefs;
            // A gamepad is plugged in, as in the example.
            EngineHost.SetDevices(true, true, true);
            typeof(GameProgress).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(GameSettings).GetField("loaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            GameProgress.NextAfterlife = GameProgress.Afterlife.Limbo;
            Lanlerix.Enemies.PlayerTarget.Reset();
            Scenes.Register(build);
        }

        public void Dispose()
        {
            errors += EngineHost.Errors;
            EngineHost.Reset();
            File.Delete(prefs);
            Assert.Equal(0, errors);
        }

        public void Load(string scene) => EngineHost.Load(scene);

        public void Run(float seconds)
        {
            for (int i = Mathf.Max(1, Mathf.RoundToInt(seconds / Frame)); i > 0; i--) EngineHost.Step(Frame);
        }

        public void Press(Key key)
        {
            EngineHost.SetKey(key, true);
            EngineHost.Step(Frame);
            EngineHost.SetKey(key, false);
            EngineHost.Step(Frame);
        }

        public void Hold(Key key, float seconds)
        {
            EngineHost.SetKey(key, true);
            Run(seconds);
            EngineHost.SetKey(key, false);
        }

        public void Click(string text)
        {
            var label = EngineHost.Drawn.Last(s => s.text != null && s.text.Contains(text));
            EngineHost.SetMousePosition(label.rect.center);
            EngineHost.SetMouseButton(MouseButton.Left, true);
            EngineHost.Step(Frame);
            EngineHost.SetMouseButton(MouseButton.Left, false);
            EngineHost.Step(Frame);
        }

        public void HoldMouse(MouseButton button, float seconds)
        {
            EngineHost.SetMouseButton(button, true);
            Run(seconds);
            EngineHost.SetMouseButton(button, false);
            EngineHost.Step(Frame);
        }

        public void Look(float dx, float dy)
        {
            EngineHost.MoveMouse(new Vector2(dx, dy));
            EngineHost.Step(Frame);
        }

        /// <summary>The village with the intro already seen, so the battle begins at once from the given wave.</summary>
        public GameObject Battle(int wave = 0)
        {
            GameProgress.Current.introSeen = true;
            GameProgress.Current.wave = wave;
            Load(GameFlow.VillageScene);
            EngineHost.Step(Frame);
            return Find<Lanlerix.Movement.ZhdanMovement>().gameObject;
        }

        /// <summary>Kills each enemy through its own TakeHit once it has had a frame, until the wave is cleared.</summary>
        public void ClearWave()
        {
            var started = new Enemy[0];
            for (int i = 0; i < 1200 && WaveDirector.Instance.CurrentPhase != WaveDirector.Phase.Break; i++)
            {
                foreach (var e in started) e.TakeHit(new HitInfo { damage = 1000f });
                started = Enemy.All.ToArray();
                EngineHost.Step(Frame);
            }
            EngineHost.Step(Frame);
        }

        public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        public bool Shows(string text) => EngineHost.Drawn.Any(s => s.text != null && s.text.Contains(text));

        public static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();
    }
}
