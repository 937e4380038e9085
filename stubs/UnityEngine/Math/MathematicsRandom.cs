// Stand-in for Unity.Mathematics.Random: bit-exact xorshift32 (13/17/5) generator of the Mathematics package.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct Random
    {
        public uint state;

        /// <summary>Seeds the generator; the seed must be non-zero. Advances the state once, as the package does.</summary>
        public Random(uint seed = 0x6E624EB7u)
        {
            state = seed;
            CheckInitState();
            NextState();
        }

        public static Random CreateFromIndex(uint index)
        {
            if (index == uint.MaxValue)
                throw new ArgumentException("Index must not be uint.MaxValue");
            return new Random(WangHash(index + 62u));
        }

        internal static uint WangHash(uint n)
        {
            n = (n ^ 61u) ^ (n >> 16);
            n *= 9u;
            n = n ^ (n >> 4);
            n *= 0x27d4eb2du;
            n = n ^ (n >> 15);
            return n;
        }

        public void InitState(uint seed = 0x6E624EB7u)
        {
            state = seed;
            CheckInitState();
            NextState();
        }

        /// <summary>
        /// The zero checks here and in NextState always run and throw. In Unity.Mathematics the
        /// same checks are conditional and are compiled in only when collection safety checks or
        /// DOTS debugging are enabled; otherwise a zero state is never rejected.
        /// </summary>
        private void CheckInitState()
        {
            if (state == 0)
                throw new ArgumentException("Seed must be non-zero");
        }

        private uint NextState()
        {
            if (state == 0)
                throw new ArgumentException("Invalid state 0. Random object has not been properly initialized");
            uint t = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return t;
        }

        public bool NextBool() => (NextState() & 1) == 1;
        public int NextInt() => (int)NextState() ^ -2147483648;

        public int NextInt(int max)
        {
            if (max < 0)
                throw new ArgumentException("max must be positive");
            return (int)(((ulong)max * NextState()) >> 32);
        }

        public int NextInt(int min, int max)
        {
            if (min > max)
                throw new ArgumentException("min must be less than or equal to max");
            uint range = (uint)(max - min);
            return (int)((range * (ulong)NextState()) >> 32) + min;
        }

        public uint NextUInt() => NextState() - 1u;
        public uint NextUInt(uint max) => (uint)((max * (ulong)NextState()) >> 32);
        public float NextFloat() => BitConverter.UInt32BitsToSingle(0x3f800000u | (NextState() >> 9)) - 1.0f;
        public float NextFloat(float max) => NextFloat() * max;
        public float NextFloat(float min, float max) => NextFloat() * (max - min) + min;

        public double NextDouble()
        {
            ulong sx = ((ulong)NextState() << 20) ^ NextState();
            return BitConverter.UInt64BitsToDouble(0x3ff0000000000000ul | sx) - 1.0;
        }

        public double NextDouble(double max) => NextDouble() * max;
        public double NextDouble(double min, double max) => NextDouble() * (max - min) + min;
    }
}
