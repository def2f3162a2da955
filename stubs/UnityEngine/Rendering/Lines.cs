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

        public bool useWorldSpace { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public LineAlignment alignment { get; set; }
        public int numCapVertices { get; set; }
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;

        public int positionCount { get => count; set => count = Math.Max(0, value); }

        public void SetPosition(int index, Vector3 position) { }
    }

    /// <summary>Keeps its settings; records no trail.</summary>
    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float minVertexDistance { get; set; } = 0.1f;
        public LineTextureMode textureMode { get; set; } = LineTextureMode.Stretch;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve(new Keyframe(0f, 1f));
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool emitting { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;

        /// <summary>Would drop the recorded trail; there is none.</summary>
        public void Clear() { }
    }

    /// <summary>3D text; drawn by the MeshRenderer that comes with it, so nothing is drawn.</summary>
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
    }
}
