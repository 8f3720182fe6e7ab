// Stand-in for Unity's UnityEngine.Random: one seedable generator shared by all threads behind a lock.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly object Gate = new object();
        static System.Random rng = new System.Random();

        public static void InitState(int seed)
        {
            lock (Gate)
            {
                rng = new System.Random(seed);
            }
        }

        /// <summary>
        /// NextDouble stays below 1, while Unity's value includes 1; a seed also gives other
        /// numbers than in Unity.
        /// </summary>
        static double Next()
        {
            lock (Gate)
            {
                return rng.NextDouble();
            }
        }

        public static float value => (float)Next();

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * (float)Next();

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            long span = (long)maxExclusive - minInclusive;
            long pick = (long)(Next() * Math.Abs(span));
            return (int)(span > 0 ? minInclusive + pick : minInclusive - pick);
        }
    }
}
