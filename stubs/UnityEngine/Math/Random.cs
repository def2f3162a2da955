// Stand-in for Unity's engine API (headless, for building and running the game without Unity).
using System;

namespace UnityEngine
{
    // Global generator. Starts from a fixed seed so runs are deterministic; InitState reseeds it.
    public static class Random
    {
        const int DefaultSeed = 12345;
        const int ValueSteps = 1 << 24;

        static System.Random rng = new System.Random(DefaultSeed);

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Uniform in [0, 1], both ends inclusive.
        public static float value { get { return rng.Next(ValueSteps + 1) / (float)ValueSteps; } }

        // Inclusive of both ends.
        public static float Range(float minInclusive, float maxInclusive)
        {
            return minInclusive + (maxInclusive - minInclusive) * value;
        }

        // max is exclusive; returns min when max <= min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return rng.Next(minInclusive, maxExclusive);
        }

        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = rng.NextDouble() * (2.0 * Math.PI);
                double radius = Math.Sqrt(rng.NextDouble());
                return new Vector2((float)(Math.Cos(angle) * radius), (float)(Math.Sin(angle) * radius));
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                double z = rng.NextDouble() * 2.0 - 1.0;
                double angle = rng.NextDouble() * (2.0 * Math.PI);
                double r = Math.Sqrt(1.0 - z * z);
                return new Vector3((float)(Math.Cos(angle) * r), (float)(Math.Sin(angle) * r), (float)z);
            }
        }

        public static Vector3 insideUnitSphere
        {
            get { return onUnitSphere * (float)Math.Cbrt(rng.NextDouble()); }
        }
    }
}
