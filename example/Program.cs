/*
 * Runs the game as a loop driven by text. Main picks the scene list, registers it with Scenes and
 * loads the first scene, then reads one command per line from standard input until input ends or
 * the game asks to quit. Run maps each command to input changes on EngineHost and to Frames, which
 * advances the engine in fixed 1/60 s steps. Click and Print read the labels in EngineHost.Drawn,
 * so they can press on-screen text by its content and list what the screen shows.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.SceneManagement;

namespace Lanlerix.Example
{
    /// <summary>
    /// Does the engine's part: registers the build's scenes, loads the first, and runs frames of
    /// 1/60 s from commands typed on standard input.
    /// </summary>
    public static class Program
    {
        const float Frame = 1f / 60f;

        public static void Main(string[] args)
        {
            // When LANLERIX_PREFS is set, it chooses the preferences file. Otherwise the file goes
            // under the user's local application data folder.
            EngineHost.PrefsPath = Environment.GetEnvironmentVariable("LANLERIX_PREFS")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Lanlerix", "PlayerPrefs.json");
            // A gamepad at rest changes nothing: ZhdanInput ORs every device together.
            EngineHost.SetDevices(true, true, true);
            // Command-line arguments replace the whole scene list; for example, passing WaveTest
            // registers and loads only that scene.
            var build = args.Length > 0 ? args : Scenes.Build;
            Scenes.Register(build);
            // The handler is subscribed before the first Load, so the first scene's name is
            // printed too.
            SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"scene: {scene.name}");
            EngineHost.Load(build[0]);

            string line;
            while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (!Run(words)) Console.WriteLine($"unknown command: {line.Trim()}");
            }
        }

        static bool Run(string[] w)
        {
            // Numbers are parsed with the invariant culture, so 0.5 reads the same under any
            // system locale. A bad number throws FormatException, which is caught below so the
            // line is reported as unknown.
            float Num(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
            try
            {
                switch (w[0])
                {
                    case "wait" when w.Length == 2:
                        Frames(Num(1));
                        return true;
                    // The when-guard itself calls Set, so the button goes down while the case is
                    // being matched. An unknown name makes Set return false, and the case is
                    // skipped. A press lasts one frame down and then one frame up.
                    case "press" when w.Length == 2 && Set(w[1], true):
                        Frames(Frame);
                        Set(w[1], false);
                        Frames(Frame);
                        return true;
                    case "hold" when w.Length == 3 && Set(w[1], true):
                        Frames(Num(2));
                        Set(w[1], false);
                        return true;
                    case "down" when w.Length == 2:
                        return Set(w[1], true);
                    case "up" when w.Length == 2:
                        return Set(w[1], false);
                    case "stick" when w.Length == 4 && (w[1] == "left" || w[1] == "right"):
                        EngineHost.SetGamepadStick(w[1] == "left", new Vector2(Num(2), Num(3)));
                        return true;
                    case "click" when w.Length >= 2:
                        Click(string.Join(" ", w.Skip(1)));
                        return true;
                    case "look" when w.Length == 3:
                        EngineHost.MoveMouse(new Vector2(Num(1), Num(2)));
                        Frames(Frame);
                        return true;
                    case "screen" when w.Length == 1:
                        Print();
                        return true;
                }
            }
            catch (FormatException) { }
            return false;
        }

        static void Frames(float seconds)
        {
            // Seconds round to whole frames, with at least one step: wait 0.5 gives 30 steps, and
            // wait 0 or 0.005 gives 1 step.
            for (int i = Mathf.Max(1, Mathf.RoundToInt(seconds / Frame)); i > 0 && !EngineHost.QuitRequested; i--)
                EngineHost.Step(Frame);
        }

        /// <summary>A key of the Key enum, LeftButton, RightButton or BackButton of the mouse, or a GamepadButton.</summary>
        static bool Set(string name, bool down)
        {
            switch (name)
            {
                case "LeftButton": EngineHost.SetMouseButton(MouseButton.Left, down); return true;
                case "RightButton": EngineHost.SetMouseButton(MouseButton.Right, down); return true;
                case "BackButton": EngineHost.SetMouseButton(MouseButton.Back, down); return true;
            }
            // IsDefined rejects numeric strings, which TryParse accepts even when no member has
            // that value. Gamepad names are tried before keys, so a name that both enums define,
            // such as A, drives the gamepad.
            if (Enum.TryParse(name, out GamepadButton button) && Enum.IsDefined(typeof(GamepadButton), button))
                EngineHost.SetGamepadButton(button, down);
            else if (Enum.TryParse(name, out Key key) && Enum.IsDefined(typeof(Key), key))
                EngineHost.SetKey(key, down);
            else
                return false;
            return true;
        }

        static void Click(string text)
        {
            // The text matches as a substring, and the last match wins. When nothing matches, the
            // default result has null text, which the next check catches.
            var label = EngineHost.Drawn.LastOrDefault(s => s.text != null && s.text.Contains(text));
            if (label.text == null)
            {
                Console.WriteLine($"not on screen: {text}");
                return;
            }
            EngineHost.SetMousePosition(label.rect.center);
            EngineHost.SetMouseButton(MouseButton.Left, true);
            Frames(Frame);
            EngineHost.SetMouseButton(MouseButton.Left, false);
            Frames(Frame);
        }

        static void Print()
        {
            Console.WriteLine($"[{SceneManager.GetActiveScene().name}]");
            // Only labels with text are printed, ordered by rect y and then x, with line breaks
            // shown as slashes.
            foreach (var s in EngineHost.Drawn.Where(s => !string.IsNullOrEmpty(s.text)).OrderBy(s => s.rect.y).ThenBy(s => s.rect.x))
                Console.WriteLine("  " + s.text.Replace("\n", " / "));
        }
    }
}
