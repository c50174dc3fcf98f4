// Stand-in for UnityEngine.Random: a real pseudo-random generator with Unity's ranges (float max inclusive, int max exclusive).
using System;

namespace UnityEngine
{
    public static class Random
    {
        [Serializable]
        public struct State { internal int seed; internal long draws; }

        static System.Random s_Random = new System.Random();
        static int s_Seed = Environment.TickCount;
        static long s_Draws;

        static double Next() { s_Draws++; return s_Random.NextDouble(); }

        /// <summary>
        /// The same seed gives a different sequence here than in Unity, which uses its own
        /// generator.
        /// </summary>
        public static void InitState(int seed) { s_Seed = seed; s_Random = new System.Random(seed); s_Draws = 0; }
        public static State state
        {
            get => new State { seed = s_Seed, draws = s_Draws };
            set { InitState(value.seed); for (long i = 0; i < value.draws; i++) Next(); }
        }
        public static float value => (float)Next();
        /// <summary>
        /// NextDouble stays below 1, so the maximum is never quite reached, though Unity can return
        /// it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)Next() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)Math.Floor(Next() * ((long)maxExclusive - minInclusive));
        public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
        public static Vector3 onUnitSphere { get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f); return v.normalized; } }
        public static Vector2 insideUnitCircle { get { Vector2 v; do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
        public static Quaternion rotation => Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        /// <summary>
        /// Same as rotation here, so it is not uniform over rotations as Unity's is.
        /// </summary>
        public static Quaternion rotationUniform => rotation;
        public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax) => ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax) => ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            var c = Color.HSVToRGB(Range(hueMin, hueMax), Range(saturationMin, saturationMax), Range(valueMin, valueMax), true);
            c.a = Range(alphaMin, alphaMax);
            return c;
        }
    }
}
