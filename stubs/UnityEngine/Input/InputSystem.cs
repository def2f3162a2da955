// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine.InputSystem.LowLevel
{
    public enum GamepadButton
    {
        DpadUp, DpadDown, DpadLeft, DpadRight, North, East, South, West,
        LeftStick, RightStick, LeftShoulder, RightShoulder, Start, Select, LeftTrigger, RightTrigger,
    }

    public enum MouseButton { Left, Right, Back }
}

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>Pressed state of this frame against the last one.</summary>
    public class ButtonControl
    {
        readonly bool[] current, previous;
        readonly int index;

        internal ButtonControl(bool[] current, bool[] previous, int index)
        {
            this.current = current;
            this.previous = previous;
            this.index = index;
        }

        public bool isPressed => current[index];
        public bool wasPressedThisFrame => current[index] && !previous[index];
    }

    public sealed class KeyControl : ButtonControl
    {
        internal KeyControl(bool[] current, bool[] previous, int index) : base(current, previous, index) { }
    }

    public class Vector2Control
    {
        readonly Func<Vector2> read;
        internal Vector2Control(Func<Vector2> read) { this.read = read; }
        public Vector2 ReadValue() => read();
    }

    public sealed class StickControl : Vector2Control
    {
        internal StickControl(Func<Vector2> read) : base(read) { }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;
    using UnityEngine.InputSystem.LowLevel;

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash,
        LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, Delete,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public sealed class Keyboard
    {
        readonly KeyControl[] keys;

        internal Keyboard(bool[] current, bool[] previous)
        {
            keys = new KeyControl[current.Length];
            for (int i = 0; i < keys.Length; i++) keys[i] = new KeyControl(current, previous, i);
        }

        public static Keyboard current => InputState.keyboardPresent ? InputState.keyboard : null;

        public KeyControl this[Key key] => keys[(int)key];

        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl eKey => this[Key.E];
        public KeyControl gKey => this[Key.G];
        public KeyControl rKey => this[Key.R];
        public KeyControl f1Key => this[Key.F1];
    }

    public sealed class Mouse
    {
        readonly ButtonControl[] buttons;

        internal Mouse(bool[] current, bool[] previous)
        {
            buttons = new ButtonControl[current.Length];
            for (int i = 0; i < buttons.Length; i++) buttons[i] = new ButtonControl(current, previous, i);
            delta = new Vector2Control(() => InputState.mouseDelta);
        }

        public static Mouse current => InputState.mousePresent ? InputState.mouse : null;

        /// <summary>Pixels moved this frame.</summary>
        public Vector2Control delta { get; }
        public ButtonControl leftButton => buttons[(int)MouseButton.Left];
        public ButtonControl rightButton => buttons[(int)MouseButton.Right];
        public ButtonControl backButton => buttons[(int)MouseButton.Back];
    }

    public sealed class Gamepad
    {
        readonly ButtonControl[] buttons;

        internal Gamepad(bool[] current, bool[] previous)
        {
            buttons = new ButtonControl[current.Length];
            for (int i = 0; i < buttons.Length; i++) buttons[i] = new ButtonControl(current, previous, i);
            leftStick = new StickControl(() => InputState.leftStick);
            rightStick = new StickControl(() => InputState.rightStick);
        }

        public static Gamepad current => InputState.gamepadPresent ? InputState.gamepad : null;

        public ButtonControl this[GamepadButton button] => buttons[(int)button];
        public StickControl leftStick { get; }
        public StickControl rightStick { get; }
    }

    /// <summary>
    /// Device state set by the host. Each frame the wanted state becomes current and the old
    /// current becomes previous, so presses last exactly the frames they are held.
    /// </summary>
    internal static class InputState
    {
        static readonly int KeyCount = Enum.GetValues(typeof(Key)).Length, ButtonCount = Enum.GetValues(typeof(MouseButton)).Length;
        static readonly bool[] keysWanted = new bool[KeyCount], keysNow = new bool[KeyCount], keysBefore = new bool[KeyCount];
        static readonly bool[] mouseWanted = new bool[ButtonCount], mouseNow = new bool[ButtonCount], mouseBefore = new bool[ButtonCount];
        static readonly bool[] padWanted = new bool[16], padNow = new bool[16], padBefore = new bool[16];
        static Vector2 pendingDelta;

        internal static readonly Keyboard keyboard = new Keyboard(keysNow, keysBefore);
        internal static readonly Mouse mouse = new Mouse(mouseNow, mouseBefore);
        internal static readonly Gamepad gamepad = new Gamepad(padNow, padBefore);
        internal static bool keyboardPresent = true, mousePresent = true, gamepadPresent;
        internal static Vector2 mouseDelta, mousePosition, leftStick, rightStick;

        internal static void BeginFrame()
        {
            Shift(keysWanted, keysNow, keysBefore);
            Shift(mouseWanted, mouseNow, mouseBefore);
            Shift(padWanted, padNow, padBefore);
            mouseDelta = pendingDelta;
            pendingDelta = Vector2.zero;
        }

        static void Shift(bool[] wanted, bool[] now, bool[] before)
        {
            Array.Copy(now, before, now.Length);
            Array.Copy(wanted, now, now.Length);
        }

        internal static void Reset()
        {
            foreach (var a in new[] { keysWanted, keysNow, keysBefore, mouseWanted, mouseNow, mouseBefore, padWanted, padNow, padBefore })
                Array.Clear(a, 0, a.Length);
            pendingDelta = mouseDelta = leftStick = rightStick = Vector2.zero;
            mousePosition = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
            keyboardPresent = mousePresent = true;
            gamepadPresent = false;
        }

        internal static void SetDevices(bool kb, bool ms, bool pad)
        {
            keyboardPresent = kb;
            mousePresent = ms;
            gamepadPresent = pad;
        }

        internal static void SetKey(Key key, bool down) => keysWanted[(int)key] = down;
        internal static void SetMouseButton(MouseButton b, bool down) => mouseWanted[(int)b] = down;
        internal static void SetPadButton(GamepadButton b, bool down) => padWanted[(int)b] = down;

        internal static void MoveMouse(Vector2 delta)
        {
            pendingDelta += delta;
            mousePosition += delta;
        }

        internal static void SetMousePosition(Vector2 p) => mousePosition = p;

        internal static void SetStick(bool left, Vector2 v)
        {
            if (left) leftStick = v;
            else rightStick = v;
        }

        /// <summary>The pointer in GUI space, y down from the top.</summary>
        internal static Vector2 GuiMouse => new Vector2(mousePosition.x, Screen.height - mousePosition.y);
        internal static bool LeftNow => mouseNow[0];
        internal static bool LeftBefore => mouseBefore[0];
    }
}
