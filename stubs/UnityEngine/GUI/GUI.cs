// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, MiddleRight }

    public enum FontStyle { Bold }

    public enum ScaleMode { ScaleToFit }

    public enum EventType { MouseDown, MouseUp, MouseDrag, Repaint, Used }

    public class GUIStyleState
    {
        public Color textColor = Color.black;
    }

    /// <summary>Plain data: nothing is measured or rendered.</summary>
    public class GUIStyle
    {
        public static GUIStyle none => new GUIStyle();

        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap, richText;
        public GUIStyleState normal { get; } = new GUIStyleState();

        internal GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
            normal.textColor = other.normal.textColor;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle { normal = { textColor = Color.white } };
    }

    /// <summary>Only the empty content exists here.</summary>
    public class GUIContent
    {
        public static readonly GUIContent none = new GUIContent();
        GUIContent() { }
    }

    public sealed class Event
    {
        public static Event current { get; internal set; }

        public EventType type { get; internal set; }
        internal Vector2 screenMouse;

        /// <summary>The pointer in the current GUI space: through GUI.matrix and the open groups.</summary>
        public Vector2 mousePosition
        {
            get
            {
                Vector3 p = GUI.matrix.inverse.MultiplyPoint3x4(new Vector3(screenMouse.x, screenMouse.y, 0f));
                return new Vector2(p.x - GUI.groupOffset.x, p.y - GUI.groupOffset.y);
            }
        }

        public void Use() => type = EventType.Used;
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            // Move the pivot to the origin, turn about z, move it back; then what GUI.matrix did before.
            var to = Matrix4x4.TRS(new Vector3(pivotPoint.x, pivotPoint.y, 0f), Quaternion.identity, Vector3.one);
            var turn = Matrix4x4.TRS(Vector3.zero, Quaternion.Euler(0f, 0f, angle), Vector3.one);
            var from = Matrix4x4.TRS(new Vector3(-pivotPoint.x, -pivotPoint.y, 0f), Quaternion.identity, Vector3.one);
            GUI.matrix = Matrix4x4.Multiply(Matrix4x4.Multiply(Matrix4x4.Multiply(to, turn), from), GUI.matrix);
        }
    }

    /// <summary>
    /// Immediate-mode GUI. Each frame runs OnGUI once for a mouse event (lowest depth first, so the
    /// topmost script can Use it) and once for Repaint (highest depth first). Labels and textures
    /// drawn on Repaint are recorded as the frame's screen.
    /// </summary>
    public static class GUI
    {
        public static Color color = Color.white;
        public static int depth;
        public static Matrix4x4 matrix = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();

        internal static Vector2 groupOffset;
        static readonly Stack<Vector2> groups = new Stack<Vector2>();
        static List<EngineHost.Shape> recording = new List<EngineHost.Shape>();
        internal static List<EngineHost.Shape> drawn = new List<EngineHost.Shape>();
        static readonly Dictionary<MonoBehaviour, int> depths = new Dictionary<MonoBehaviour, int>();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current?.type != EventType.Repaint) return;
            var tint = style?.normal.textColor ?? Color.white;
            Record(position, text ?? "", new Color(color.r * tint.r, color.g * tint.g, color.b * tint.b, color.a * tint.a));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            if (Event.current?.type == EventType.Repaint && image != null) Record(position, null, color);
        }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => DrawTexture(position, image);

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            if (Event.current?.type == EventType.Repaint && image != null) Record(position, null, color);
        }

        /// <summary>Takes the press inside its rect and returns true on the release inside it; it draws nothing.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            var e = Event.current;
            if (e == null || (e.type != EventType.MouseDown && e.type != EventType.MouseUp) || !position.Contains(e.mousePosition))
                return false;
            bool released = e.type == EventType.MouseUp;
            e.Use();
            return released;
        }

        public static void BeginGroup(Rect position)
        {
            groups.Push(groupOffset);
            groupOffset += position.position;
        }

        public static void EndGroup()
        {
            if (groups.Count > 0) groupOffset = groups.Pop();
        }

        static void Record(Rect r, string text, Color c)
        {
            r.position += groupOffset;
            Vector3 a = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin));
            Vector3 d = matrix.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax)), e = matrix.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax));
            float x0 = Mathf.Min(a.x, b.x, d.x, e.x), x1 = Mathf.Max(a.x, b.x, d.x, e.x);
            float y0 = Mathf.Min(a.y, b.y, d.y, e.y), y1 = Mathf.Max(a.y, b.y, d.y, e.y);
            recording.Add(new EngineHost.Shape { rect = new Rect(x0, y0, x1 - x0, y1 - y0), text = text, color = c });
        }

        internal static void RunFrame(List<MonoBehaviour> scripts, Action<MonoBehaviour> onGUI)
        {
            foreach (var dead in new List<MonoBehaviour>(depths.Keys))
                if (dead.destroyed) depths.Remove(dead);
            var mouse = InputState.GuiMouse;
            EventType? mouseEvent = null;
            if (Mouse.current != null)
            {
                if (InputState.LeftNow && !InputState.LeftBefore) mouseEvent = EventType.MouseDown;
                else if (!InputState.LeftNow && InputState.LeftBefore) mouseEvent = EventType.MouseUp;
                else if (InputState.LeftNow && Moved(Mouse.current.delta.ReadValue())) mouseEvent = EventType.MouseDrag;
            }
            static bool Moved(Vector2 d) => d.x != 0f || d.y != 0f;
            int Depth(MonoBehaviour s) => depths.TryGetValue(s, out var d) ? d : 0;

            if (mouseEvent.HasValue)
            {
                var ev = new Event { type = mouseEvent.Value, screenMouse = mouse };
                var order = new List<MonoBehaviour>(scripts);
                order.Sort((x, y) => Depth(x) != Depth(y) ? Depth(x).CompareTo(Depth(y)) : x.serial.CompareTo(y.serial));
                foreach (var s in order) Run(s, ev, onGUI);
            }

            recording = new List<EngineHost.Shape>();
            var back = new List<MonoBehaviour>(scripts);
            back.Sort((x, y) => Depth(x) != Depth(y) ? Depth(y).CompareTo(Depth(x)) : x.serial.CompareTo(y.serial));
            foreach (var s in back) Run(s, new Event { type = EventType.Repaint, screenMouse = mouse }, onGUI);
            drawn = recording;
            Event.current = null;
        }

        static void Run(MonoBehaviour s, Event ev, Action<MonoBehaviour> onGUI)
        {
            if (s.destroyed || !s.isActiveAndEnabled) return;
            Event.current = ev;
            color = Color.white;
            matrix = Matrix4x4.identity;
            depth = 0;
            groups.Clear();
            groupOffset = Vector2.zero;
            onGUI(s);
            depths[s] = depth;
        }
    }
}
