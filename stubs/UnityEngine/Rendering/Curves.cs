// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct GradientColorKey
    {
        public GradientColorKey(Color col, float time) { }
    }

    public struct GradientAlphaKey
    {
        public GradientAlphaKey(float alpha, float time) { }
    }

    /// <summary>Its keys are not kept: nothing here reads a gradient.</summary>
    [Serializable]
    public class Gradient
    {
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { }
    }

    /// <summary>A key of a curve; the tangents are not kept.</summary>
    public struct Keyframe
    {
        internal float time, value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent) : this(time, value) { }
    }

    /// <summary>
    /// Keys sorted by time. Evaluate is linear between keys and holds the end values outside
    /// the keys; no keys evaluate to 0.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> list = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        internal Keyframe[] keys
        {
            get => list.ToArray();
            set
            {
                list = new List<Keyframe>(value ?? new Keyframe[0]);
                list.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        /// <summary>Inserts a key in time order and returns its index; -1 if a key already sits at that time.</summary>
        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < list.Count && list[i].time < time) i++;
            if (i < list.Count && list[i].time == time) return -1;
            list.Insert(i, new Keyframe(time, value));
            return i;
        }

        internal float Evaluate(float time)
        {
            if (list.Count == 0) return 0f;
            int i = Segment(time, out float u);
            return Mathf.LerpUnclamped(list[i].value, list[Math.Min(i + 1, list.Count - 1)].value, u);
        }

        /// <summary>The key at or before time and the fraction towards the next one (clamped at both ends).</summary>
        int Segment(float time, out float u)
        {
            u = 0f;
            if (time <= list[0].time) return 0;
            for (int i = 0; i < list.Count - 1; i++)
            {
                float t0 = list[i].time, t1 = list[i + 1].time;
                if (time < t1)
                {
                    u = t1 > t0 ? (time - t0) / (t1 - t0) : 0f;
                    return i;
                }
            }
            return list.Count - 1;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }
}
