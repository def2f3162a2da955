// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public enum LineAlignment { View = 0, TransformZ = 1 }

    public enum LineTextureMode { Stretch = 0, Tile = 1 }

    /// <summary>Keeps its points and look; draws nothing. A new line has two points, (0,0,0) and (0,0,1).</summary>
    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = { Vector3.zero, Vector3.forward };
        bool worldSpace = true;
        Color start = Color.white, end = Color.white;
        LineAlignment align = LineAlignment.View;
        int capVertices;
        bool closed;
        float width = 1f;

        public bool useWorldSpace { get => worldSpace; set => worldSpace = value; }
        public Color startColor { get => start; set => start = value; }
        public Color endColor { get => end; set => end = value; }
        public LineAlignment alignment { get => align; set => align = value; }
        public int numCapVertices { get => capVertices; set => capVertices = value; }
        public bool loop { get => closed; set => closed = value; }
        public float widthMultiplier { get => width; set => width = value; }

        /// <summary>Resizing keeps the existing points; new ones are (0,0,0).</summary>
        public int positionCount
        {
            get => points.Length;
            set => Array.Resize(ref points, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            points[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            if (index < 0 || index >= points.Length) { Debug.LogError("LineRenderer.GetPosition index out of bounds!"); return Vector3.zero; }
            return points[index];
        }
    }

    /// <summary>Keeps its settings; records no trail.</summary>
    public sealed class TrailRenderer : Renderer
    {
        float lifetime = 5f;
        float minDistance = 0.1f;
        LineTextureMode texMode = LineTextureMode.Stretch;
        AnimationCurve width = new AnimationCurve(new Keyframe(0f, 1f));
        Gradient gradient = new Gradient();
        bool emit = true;
        float widthScale = 1f;

        public float time { get => lifetime; set => lifetime = value; }
        public float minVertexDistance { get => minDistance; set => minDistance = value; }
        public LineTextureMode textureMode { get => texMode; set => texMode = value; }
        public AnimationCurve widthCurve { get => width; set => width = value; }
        public Gradient colorGradient { get => gradient; set => gradient = value; }
        public bool emitting { get => emit; set => emit = value; }
        public float widthMultiplier { get => widthScale; set => widthScale = value; }

        /// <summary>Would drop the recorded trail; there is none.</summary>
        public void Clear() { }
    }

    /// <summary>3D text; drawn by the MeshRenderer that comes with it, so nothing is drawn.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        string content = "";
        int size;
        Color textColor = Color.white;
        TextAnchor anchorValue = TextAnchor.UpperLeft;

        public string text { get => content; set => content = value; }
        public int fontSize { get => size; set => size = value; }
        public Color color { get => textColor; set => textColor = value; }
        public TextAnchor anchor { get => anchorValue; set => anchorValue = value; }
    }
}
