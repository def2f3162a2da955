// Lanlerix. Общий интерфейс (монохром, красный, огонь)

using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Lanlerix.Game
{
    /// <summary>
    /// Shared IMGUI helpers: a screen scale factor, cached styles, the palette, widgets and input
    /// checks. Styles read GUI.skin, so the drawing helpers belong inside OnGUI.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// The scale factor compares screen height with 1080, clamped to 0.6–2. For example, 720
        /// gives 0.667, 2160 gives 2, and 480 is raised to 0.6.
        /// </summary>
        public static float S => Mathf.Clamp(Screen.height / 1080f, 0.6f, 2f);

        /// <summary>
        /// Text and Title hand back these same shared instances after changing them. A caller must
        /// use the result, or copy it, before the next call changes size, colour or alignment.
        /// </summary>
        static GUIStyle text, title, huge, button, small;
        /// <summary>
        /// The label that last played the hover sound. Buttons with the same label share this
        /// entry.
        /// </summary>
        static string hovered;

        public static readonly Color Paper = new Color32(242, 240, 234, 255);
        public static readonly Color Ink = new Color32(11, 11, 11, 255);
        public static readonly Color Gray = new Color32(110, 110, 110, 255);
        public static readonly Color Fire = new Color32(255, 122, 24, 255);
        public static readonly Color FireCore = new Color32(255, 209, 102, 255);
        public static readonly Color Blood = new Color32(163, 18, 28, 255);

        static void Init()
        {
            // Styles are built once, on first use.
            if (text != null) return;
            text = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperLeft, wordWrap = true, richText = true };
            title = new GUIStyle(text) { fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            huge = new GUIStyle(title);
            small = new GUIStyle(text);
            button = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontStyle = FontStyle.Bold };
        }

        public static GUIStyle Text(float size, Color c, TextAnchor a = TextAnchor.UpperLeft)
        {
            Init(); text.fontSize = Mathf.RoundToInt(size * S);
            text.normal.textColor = c; text.alignment = a; return text;
        }

        public static GUIStyle Title(float size, Color c)
        {
            Init(); title.fontSize = Mathf.RoundToInt(size * S);
            // Alignment is always reset to centred, so callers that want another alignment take a
            // copy.
            title.normal.textColor = c; title.alignment = TextAnchor.MiddleCenter; return title;
        }

        public static void Fill(Rect r, Color c)
        {
            var prev = GUI.color; GUI.color = c;
            // Tints the white texture with c, then restores the caller's GUI.color.
            GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = prev;
        }

        public static void Frame(Rect r, Color c, float w = 3f)
        {
            // Thickness is scaled by S. All four bars lie inside r, and they overlap at the
            // corners.
            w *= S;
            Fill(new Rect(r.x, r.y, r.width, w), c);
            Fill(new Rect(r.x, r.yMax - w, r.width, w), c);
            Fill(new Rect(r.x, r.y, w, r.height), c);
            Fill(new Rect(r.xMax - w, r.y, w, r.height), c);
        }

        public static void Panel(Rect r, float alpha = 0.95f)
        {
            Fill(r, new Color(Paper.r, Paper.g, Paper.b, alpha));
            Frame(r, Ink, 3f);
        }

        public static bool Button(Rect r, string label, bool dark = false, bool enabled = true)
        {
            Init();
            // Hover is tested against the current event's mouse position. A disabled button never
            // counts as hovered.
            bool over = enabled && r.Contains(Event.current.mousePosition);
            var bg = dark
                ? (over ? Blood : new Color(0.08f, 0.08f, 0.08f, 0.9f))
                : (over ? Ink : Paper);
            var fg = !enabled ? Gray : dark ? Paper : (over ? Paper : Ink);
            Fill(r, bg);
            Frame(r, dark ? (over ? Fire : Gray) : Ink, 3f);
            if (over) Fill(new Rect(r.x, r.yMax - 4 * S, r.width, 4 * S), Blood);
            button.fontSize = Mathf.RoundToInt(24 * S); button.normal.textColor = fg;
            GUI.Label(r, label, button);
            // щелчок слышен при наведении: по нему понятно, какой пункт выбран
            if (over && Event.current.type == EventType.Repaint && hovered != label)
            {
                hovered = label;
                Lanlerix.Audio.LanlerixSfx.Play2D("cloth", 0.35f, 1.5f);
            }
            else if (!over && hovered == label && Event.current.type == EventType.Repaint) hovered = null;
            // An invisible GUI.Button over the drawn rectangle takes the click. A disabled button
            // never reports one.
            bool clicked = enabled && GUI.Button(r, GUIContent.none, GUIStyle.none);
            if (clicked) Lanlerix.Audio.LanlerixSfx.Play2D("punch_light", 0.5f, 0.75f);
            return clicked;
        }

        public static float Slider(Rect r, string label, float value, float min, float max)
        {
            // The label takes the left 45% of the row and the bar the right 53%.
            GUI.Label(new Rect(r.x, r.y, r.width * 0.45f, r.height), label, Text(22, Ink, TextAnchor.MiddleLeft));
            var bar = new Rect(r.x + r.width * 0.47f, r.y + r.height * 0.5f - 6 * S, r.width * 0.53f, 12 * S);
            Fill(bar, Gray);
            // InverseLerp clamps to 0..1, so the fill never goes past the bar.
            float t = Mathf.InverseLerp(min, max, value);
            Fill(new Rect(bar.x, bar.y, bar.width * t, bar.height), Fire);
            Frame(bar, Ink, 2f);
            var ev = Event.current;
            var hit = new Rect(bar.x, r.y, bar.width, r.height);
            // A press or drag over the full row height above the bar sets the value and consumes
            // the event. With min 0, max 1 and the pointer a quarter of the way along, the value
            // is 0.25. Drags outside the row are ignored.
            if ((ev.type == EventType.MouseDown || ev.type == EventType.MouseDrag) && hit.Contains(ev.mousePosition))
            {
                value = Mathf.Lerp(min, max, Mathf.Clamp01((ev.mousePosition.x - bar.x) / bar.width));
                ev.Use();
            }
            return value;
        }

        public static void Shade(Color c, float a) => Fill(new Rect(0, 0, Screen.width, Screen.height), new Color(c.r, c.g, c.b, a));

        /// <summary>
        /// Maps short names to keys. Unknown names, or no keyboard, give false. The state is per
        /// frame, so repeated calls within one frame return the same answer.
        /// </summary>
        public static bool Pressed(string key)
        {
            var kb = Keyboard.current;
            if (kb == null) return false;
            switch (key)
            {
                case "esc": return kb.escapeKey.wasPressedThisFrame;
                case "next": return kb.spaceKey.wasPressedThisFrame || kb.enterKey.wasPressedThisFrame;
                case "1": return kb.digit1Key.wasPressedThisFrame;
                case "2": return kb.digit2Key.wasPressedThisFrame;
                case "3": return kb.digit3Key.wasPressedThisFrame;
                case "e": return kb.eKey.wasPressedThisFrame;
            }
            return false;
        }

        /// <summary>
        /// True only on the frame the left button goes down; false when there is no mouse.
        /// </summary>
        public static bool Clicked()
        {
            var m = Mouse.current;
            return m != null && m.leftButton.wasPressedThisFrame;
        }
    }
}
