// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    /// <summary>Colour and alpha keys blended linearly; the default is opaque white.</summary>
    [Serializable]
    public class Gradient
    {
        GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>Copies of the keys, sorted by time.</summary>
        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set => colors = Sorted(value, k => k.time);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set => alphas = Sorted(value, k => k.time);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            var c = Color.white;
            if (colors.Length > 0)
            {
                int i = Segment(colors.Length, k => colors[k].time, time, out float u);
                c = Color.LerpUnclamped(colors[i].color, colors[Math.Min(i + 1, colors.Length - 1)].color, u);
            }
            if (alphas.Length > 0)
            {
                int i = Segment(alphas.Length, k => alphas[k].time, time, out float u);
                c.a = Mathf.LerpUnclamped(alphas[i].alpha, alphas[Math.Min(i + 1, alphas.Length - 1)].alpha, u);
            }
            return c;
        }

        static T[] Sorted<T>(T[] keys, Func<T, float> time)
        {
            var list = new List<T>(keys ?? new T[0]);
            list.Sort((a, b) => time(a).CompareTo(time(b)));
            return list.ToArray();
        }

        /// <summary>The key at or before time and the fraction towards the next one (clamped at both ends).</summary>
        internal static int Segment(int count, Func<int, float> timeOf, float time, out float u)
        {
            u = 0f;
            if (time <= timeOf(0)) return 0;
            for (int i = 0; i < count - 1; i++)
            {
                float t0 = timeOf(i), t1 = timeOf(i + 1);
                if (time < t1)
                {
                    u = t1 > t0 ? (time - t0) / (t1 - t0) : 0f;
                    return i;
                }
            }
            return count - 1;
        }
    }

    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Keys sorted by time. Evaluate is linear between keys (tangents are kept but not used) and
    /// holds the end values outside the keys; no keys evaluate to 0.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => list.ToArray();
            set
            {
                list = new List<Keyframe>(value ?? new Keyframe[0]);
                list.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => list.Count;

        /// <summary>Inserts a key in time order and returns its index; -1 if a key already sits at that time.</summary>
        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < list.Count && list[i].time < time) i++;
            if (i < list.Count && list[i].time == time) return -1;
            list.Insert(i, new Keyframe(time, value));
            return i;
        }

        public float Evaluate(float time)
        {
            if (list.Count == 0) return 0f;
            int i = Gradient.Segment(list.Count, k => list[k].time, time, out float u);
            return Mathf.LerpUnclamped(list[i].value, list[Math.Min(i + 1, list.Count - 1)].value, u);
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, slope, slope), new Keyframe(timeEnd, valueEnd, slope, slope));
        }
    }
}
