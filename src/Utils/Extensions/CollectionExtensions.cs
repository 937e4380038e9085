using System.Collections.Generic;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Extensions
{
    /// <summary>
    /// Helpers for arrays and lists: null-safe length checks, looped indexing and random picks.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Length of the array, or 0 when it is null.
        /// </summary>
        public static int SafeLength<T>(this T[] array)
        {
            return array?.Length ?? 0;
        }

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }

        /// <summary>
        /// Wraps the index around the list in both directions: on 4 items, 4 gives item 0 and -1
        /// gives item 3.
        /// </summary>
        public static T GetLooped<T>(this IList<T> list, int index)
        {
            return list[LoopIndex(index, list.Count)];
        }

        public static T GetLoopedReadOnly<T>(this IReadOnlyList<T> list, int index)
        {
            return list[LoopIndex(index, list.Count)];
        }

        /// <summary>
        /// Uses the engine's global random; an empty list gives default.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list)
        {
            if (list.Count == 0) return default;
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        /// <summary>
        /// Draws from the given generator, so the same seed picks the same item. An empty list
        /// gives default and leaves the generator unchanged.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list, ref Random random)
        {
            if (list.Count == 0) return default;
            return list[random.NextInt(0, list.Count)];
        }

        /// <summary>
        /// Picks item i with weight probabilities[i]; weights need not sum to 1 and negative ones
        /// count as 0. When no weight is positive every item is equally likely. The generator is
        /// a copy, so the caller's sequence does not move.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list, float[] probabilities, Random random)
        {
            if (list.Count == 0) return default;

            int count = System.Math.Min(list.Count, probabilities?.Length ?? 0);
            float total = 0;
            for (int i = 0; i < count; i++)
            {
                total += System.Math.Max(0f, probabilities[i]);
            }

            if (total <= 0)
            {
                return list[random.NextInt(0, list.Count)];
            }

            float value = random.NextFloat(0, total);
            int last = 0;
            for (int i = 0; i < count; i++)
            {
                if (probabilities[i] <= 0) continue;
                last = i;
                value -= probabilities[i];
                if (value < 0) return list[i];
            }

            // Rounding can leave a tiny remainder; it goes to the last weighted item.
            return list[last];
        }

        /// <summary>
        /// Shuffles in place (Fisher-Yates) with the engine's global random.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// Returns a shuffled copy and leaves the source order untouched, so shared settings lists
        /// are not reordered. The generator advances once per item after the first.
        /// </summary>
        public static List<T> Shuffle<T>(this IList<T> list, ref Random random)
        {
            var result = new List<T>(list);
            for (int i = result.Count - 1; i > 0; i--)
            {
                int j = random.NextInt(0, i + 1);
                (result[i], result[j]) = (result[j], result[i]);
            }

            return result;
        }

        public static void AddNotNull<T>(this List<T> list, T item)
        {
            if (item != null)
            {
                list.Add(item);
            }
        }

        public static bool IsInBounds<T>(this T[,] array, Vector2Int point)
        {
            return array.IsInBounds(point.x, point.y);
        }

        /// <summary>
        /// x indexes the first dimension and y the second.
        /// </summary>
        public static bool IsInBounds<T>(this T[,] array, int x, int y)
        {
            return x >= 0 && y >= 0 && x < array.GetLength(0) && y < array.GetLength(1);
        }

        private static int LoopIndex(int index, int count)
        {
            int looped = index % count;
            return looped < 0 ? looped + count : looped;
        }
    }
}
