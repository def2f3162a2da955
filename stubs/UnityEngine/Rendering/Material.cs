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

        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            shaderRef = source.shaderRef;
            colors = new Dictionary<string, Color>(source.colors);
            name = source.name;
        }

        public Shader shader { get => shaderRef; set => shaderRef = value; }

        /// <summary>The main colour: reads "_BaseColor", writes both "_BaseColor" and "_Color".</summary>
        public Color color
        {
            get => GetColor("_BaseColor");
            set { SetColor("_BaseColor", value); SetColor("_Color", value); }
        }

        public bool HasProperty(string name) => IsBuiltin(name) || colors.ContainsKey(name);

        /// <summary>An unset main colour is white (the shader default); other unset names read clear.</summary>
        public Color GetColor(string name)
        {
            if (colors.TryGetValue(name, out var c)) return c;
            return IsBuiltin(name) ? Color.white : default;
        }

        public void SetColor(string name, Color value) => colors[name] = value;

        static bool IsBuiltin(string name) => name == "_BaseColor" || name == "_Color";
    }

    public enum TextureFormat { RGBA32 = 4 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        internal int w, h;
        TextureWrapMode wrap = TextureWrapMode.Repeat;
        FilterMode filter = FilterMode.Bilinear;

        internal Texture() { }

        public int width => w;
        public int height => h;
        public TextureWrapMode wrapMode { get => wrap; set => wrap = value; }
        public FilterMode filterMode { get => filter; set => filter = value; }
    }

    /// <summary>Keeps its pixels (row by row from the bottom); Apply uploads nothing.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>New pixels are clear (0,0,0,0).</summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D needs a positive width and height");
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        /// <summary>Out-of-range writes are ignored.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h) pixels[y * w + x] = color;
        }

        /// <summary>Out-of-range reads clamp or repeat as wrapMode says.</summary>
        public Color GetPixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, w - 1);
                y = Mathf.Clamp(y, 0, h - 1);
            }
            else
            {
                x = ((x % w) + w) % w;
                y = ((y % h) + h) % h;
            }
            return pixels[y * w + x];
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels needs width * height colours");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels32 needs width * height colours");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
        }

        public void Apply() { }

        static Texture2D white;

        /// <summary>A shared 4x4 white texture.</summary>
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4) { name = "UnityWhite" };
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
            }
        }
    }
}
