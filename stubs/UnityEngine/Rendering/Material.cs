// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { }

        /// <summary>Any name is found; the same name gives the same shader.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!found.TryGetValue(name, out var s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    /// <summary>A shader and the colours set on it. "_BaseColor" and "_Color" exist on every material (URP Lit has both).</summary>
    public class Material : Object
    {
        Shader shaderRef;
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            if (shader == null) throw new ArgumentNullException(nameof(shader));
            shaderRef = shader;
        }

        public Shader shader => shaderRef;

        /// <summary>The main colour: reads "_BaseColor", writes both "_BaseColor" and "_Color".</summary>
        public Color color
        {
            get => GetColor("_BaseColor");
            set { colors["_BaseColor"] = value; colors["_Color"] = value; }
        }

        public bool HasProperty(string name) => IsBuiltin(name) || colors.ContainsKey(name);

        /// <summary>An unset main colour is white (the shader default); other unset names read clear.</summary>
        public Color GetColor(string name)
        {
            if (colors.TryGetValue(name, out var c)) return c;
            return IsBuiltin(name) ? Color.white : default;
        }

        static bool IsBuiltin(string name) => name == "_BaseColor" || name == "_Color";
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        internal int w, h;

        internal Texture() { }

        public int width => w;
        public int height => h;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    /// <summary>Keeps its size only: nothing here reads its pixels, and Apply uploads nothing.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D needs a positive width and height");
            w = width;
            h = height;
        }

        public void SetPixel(int x, int y, Color color) { }

        public void SetPixels(Color[] colors) { }

        public void SetPixels32(Color32[] colors) { }

        public void Apply() { }

        static Texture2D white;

        /// <summary>One shared 4x4 texture (its pixels are not kept either).</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null) white = new Texture2D(4, 4);
                return white;
            }
        }
    }
}
