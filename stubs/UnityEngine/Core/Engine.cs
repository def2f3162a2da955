// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        internal static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            unscaledTime += dt;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Application
    {
        public static bool isPlaying => true;

        public static bool CanStreamedLevelBeLoaded(string levelName) => Runtime.BuildIndex(levelName) >= 0;

        /// <summary>Ends the host's run after this frame.</summary>
        public static void Quit() => Runtime.quit = true;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        public static int width { get; } = 1920;
        public static int height { get; } = 1080;
    }

    public static class Resources
    {
        /// <summary>Only the built-in meshes exist, as blank placeholders.</summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
            => typeof(T) == typeof(Mesh) ? (T)(Object)new Mesh { name = path } : null;
    }

    /// <summary>
    /// The host's driver, in place of the Unity player: it registers the scenes of the build,
    /// loads one, steps frames, sets the devices and reads what the last frame drew.
    /// </summary>
    public static class EngineHost
    {
        /// <summary>One drawn label or texture of the last frame, in GUI space (y down).</summary>
        public struct Shape
        {
            public Rect rect;
            public string text;
            public Color color;
        }

        /// <summary>Adds a scene to the build, after those already added; build runs each time it loads.</summary>
        public static void AddScene(string name, Action build) => Runtime.scenes.Add((name, build));

        /// <summary>Loads a scene at once, replacing the current one.</summary>
        public static void Load(string name) => Runtime.LoadNow(name);

        /// <summary>Runs one frame of dt seconds; a requested scene load happens at its end.</summary>
        public static void Step(float dt = 1f / 60f) => Runtime.Step(dt);

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested => Runtime.quit;

        /// <summary>Exceptions thrown by scripts and logged, as Unity's console shows them.</summary>
        public static int Errors => Runtime.Errors;

        /// <summary>Empties the world and the build, restarts time and input, and forgets loaded PlayerPrefs.</summary>
        public static void Reset()
        {
            Runtime.Reset();
            Time.Reset();
            InputSystem.InputState.Reset();
            PlayerPrefs.Forget();
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            AudioListener.volume = 1f;
            AudioListener.pause = false;
        }

        /// <summary>The file that PlayerPrefs load on first read and write on Save.</summary>
        public static string PrefsPath
        {
            get => PlayerPrefs.path;
            set { PlayerPrefs.Forget(); PlayerPrefs.path = value; }
        }

        /// <summary>Which devices are plugged in; an absent one reads as null through .current.</summary>
        public static void SetDevices(bool keyboard, bool mouse, bool gamepad) => InputSystem.InputState.SetDevices(keyboard, mouse, gamepad);

        public static void SetKey(InputSystem.Key key, bool down) => InputSystem.InputState.SetKey(key, down);

        public static void SetMouseButton(InputSystem.LowLevel.MouseButton button, bool down) => InputSystem.InputState.SetMouseButton(button, down);

        /// <summary>Moves the pointer by delta pixels this frame (screen space, y up).</summary>
        public static void MoveMouse(Vector2 delta) => InputSystem.InputState.MoveMouse(delta);

        /// <summary>Puts the pointer at a point in GUI space (y down from the top).</summary>
        public static void SetMousePosition(Vector2 guiPosition) => InputSystem.InputState.SetMousePosition(new Vector2(guiPosition.x, Screen.height - guiPosition.y));

        public static void SetGamepadButton(InputSystem.LowLevel.GamepadButton button, bool down) => InputSystem.InputState.SetPadButton(button, down);

        public static void SetGamepadStick(bool left, Vector2 value) => InputSystem.InputState.SetStick(left, value);

        /// <summary>Labels and textures drawn by the last frame's Repaint, in drawing order.</summary>
        public static System.Collections.Generic.IReadOnlyList<Shape> Drawn => GUI.drawn;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>Names the sceneLoaded handler's second argument; every load here replaces the scene.</summary>
    public enum LoadSceneMode { }

    public struct Scene
    {
        public string name { get; }
        public int buildIndex { get; }
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => Runtime.ActiveScene();

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => Runtime.RequestLoad(sceneName);

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex >= 0 && sceneBuildIndex < Runtime.scenes.Count) Runtime.RequestLoad(Runtime.scenes[sceneBuildIndex].name);
        }

        internal static void RaiseLoaded(Scene s) => sceneLoaded?.Invoke(s, default);
    }
}
