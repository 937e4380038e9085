using System;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Collections
{
    /// <summary>
    /// Helpers for hourly value series (weather charts).
    /// </summary>
    public static class FloatArrays
    {
        /// <summary>
        /// Element i is value + i * delta: length 4, value 10, delta 2 gives 10, 12, 14, 16.
        /// </summary>
        public static float[] CreateAndFill(int length, float value, float delta = 0)
        {
            var array = new float[length];
            for (int i = 0; i < length; i++)
            {
                array[i] = value + i * delta;
            }

            return array;
        }

        /// <summary>
        /// Adds Perlin noise centred on zero: element i moves by multiplierAtIndex(i) * (0.5 -
        /// noise), so at most half the multiplier either way. The noise is sampled at
        /// (offsetX + i * delta, offsetY), so a smaller delta gives smoother changes from one
        /// element to the next, and random offsets give a different curve per call.
        /// </summary>
        public static void ApplyNoise(this float[] array, float delta, float offsetX, float offsetY,
            Func<int, float> multiplierAtIndex)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] += multiplierAtIndex(i) * (0.5f - Mathf.PerlinNoise(offsetX + i * delta, offsetY));
            }
        }
    }
}
