using System;
using MapOperator.Runtime.Utils.Metrics;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class RandomExtensions
    {
        /// <summary>
        /// Uniform length in [min, max). The generator is taken by value, so the caller's copy
        /// does not advance.
        /// </summary>
        public static Meter NextMeter(this Random random, Meter min, Meter max)
        {
            return new Meter(random.NextFloat(min.Value, max.Value));
        }

        /// <summary>
        /// Uniform pick among the declared values of the enum.
        /// </summary>
        public static TEnum GetRandom<TEnum>(this ref Random random) where TEnum : struct, Enum
        {
            TEnum[] values = Enum.GetValues<TEnum>();
            return values[random.NextInt(0, values.Length)];
        }
    }
}
