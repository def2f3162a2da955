// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    public enum LineAlignment { TransformZ }

    public enum LineTextureMode { Stretch }

    /// <summary>Keeps its look and its number of points; draws nothing, so the points themselves are not kept.</summary>
    public sealed class LineRenderer : Renderer
    {
        int count = 2;
        bool worldSpace = true;
        Color start = Color.white, end = Color.white;
        LineAlignment align;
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

        public int positionCount { get => count; set => count = Math.Max(0, value); }

        public void SetPosition(int index, Vector3 position) { }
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

        public string text { get => content; set => content = value; }
    }
}
