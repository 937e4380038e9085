// Stand-in for UnityEngine.Random: the engine's global generator, here a seedable System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object Gate = new object();
        private static System.Random _rng = new System.Random();

        public static void InitState(int seed)
        {
            lock (Gate)
                _rng = new System.Random(seed);
        }

        /// <summary>Random float in [0, 1], both ends inclusive.</summary>
        public static float value
        {
            get
            {
                lock (Gate)
                    return _rng.Next(0, 0x1000001) / (float)0x1000000;
            }
        }

        /// <summary>Random float in [minInclusive, maxInclusive].</summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>Random int in [minInclusive, maxExclusive); (maxExclusive, minInclusive] when min &gt; max.</summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
                return minInclusive;
            lock (Gate)
            {
                if (minInclusive < maxExclusive)
                    return (int)_rng.NextInt64(minInclusive, maxExclusive);
                return (int)(minInclusive - _rng.NextInt64(0, (long)minInclusive - maxExclusive));
            }
        }
    }
}
