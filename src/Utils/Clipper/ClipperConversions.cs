using System;
using System.Collections.Generic;
using MapOperator.Packages.ClipperLib;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Clipper
{
    /// <summary>
    /// Converts between world points and Clipper's integer points: coordinates are multiplied by
    /// Scale (100000) and rounded, so 1.234567 becomes 123457 and comes back as 1.23457.
    /// </summary>
    public static class ClipperConversions
    {
        public const double Scale = 100000;

        public static IntPoint ToIntPoint(this Vector2 point)
        {
            // Math.Round goes to the nearest unit where a cast alone would truncate toward zero:
            // -1.234567 gives -123457, not -123456.
            return new IntPoint((long)System.Math.Round(point.x * Scale), (long)System.Math.Round(point.y * Scale));
        }

        public static Vector2 ToVector2(this IntPoint point)
        {
            // From 128 world units up, float spacing (2^-16, about 0.000015) is wider than the
            // 0.00001 grid, so neighbouring integer points can come back equal.
            return new Vector2((float)(point.X / Scale), (float)(point.Y / Scale));
        }

        public static List<IntPoint> ToIntPath(this IEnumerable<Vector2> path)
        {
            // Presizes only when the count is known without enumerating.
            var result = path is ICollection<Vector2> collection ? new List<IntPoint>(collection.Count) : new List<IntPoint>();
            foreach (var point in path) result.Add(point.ToIntPoint());
            return result;
        }

        public static List<List<IntPoint>> ToIntPaths(this IEnumerable<IEnumerable<Vector2>> paths)
        {
            var result = new List<List<IntPoint>>();
            foreach (var path in paths) result.Add(path.ToIntPath());
            return result;
        }

        public static List<Vector2> ToVector2Path(this List<IntPoint> path)
        {
            var result = new List<Vector2>(path.Count);
            foreach (var point in path) result.Add(point.ToVector2());
            return result;
        }

        public static List<List<Vector2>> ToVector2Paths(this List<List<IntPoint>> paths)
        {
            var result = new List<List<Vector2>>(paths.Count);
            foreach (var path in paths) result.Add(path.ToVector2Path());
            return result;
        }
    }
}
