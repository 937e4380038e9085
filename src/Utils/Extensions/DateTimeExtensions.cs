using System;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Generator seeded from the calendar day and the seed only, so the same date and seed
        /// always give the same sequence; the time of day is ignored.
        /// </summary>
        public static Random GetRngForDay(this DateTime date, uint seed)
        {
            uint hash = Mix(seed);
            hash = Mix(hash ^ (uint)date.Year);
            hash = Mix(hash ^ (uint)date.Month);
            hash = Mix(hash ^ (uint)date.Day);
            return new Random(hash == 0 ? 1 : hash);
        }

        public static bool IsSameDay(this DateTime date, DateTime other)
        {
            return date.Date == other.Date;
        }

        /// <summary>
        /// MurmurHash3 finalizer: spreads nearby inputs (consecutive days) over the whole range.
        /// </summary>
        private static uint Mix(uint value)
        {
            value ^= value >> 16;
            value *= 0x85ebca6b;
            value ^= value >> 13;
            value *= 0xc2b2ae35;
            value ^= value >> 16;
            return value;
        }
    }
}
