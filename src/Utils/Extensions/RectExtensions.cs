/*
 * Extension helpers that build Rects centred on a point, scale a Rect about its centre, and list
 * its four corners.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class RectExtensions
    {
        public static Rect FromPosition(this Vector2 position, float size)
        {
            return FromPosition(position, Vector2.one * size);
        }

        public static Rect FromPosition(this Vector2 position, Vector2 size)
        {
            // Setting center moves the origin so the rect sits centred on position, e.g. (10,10)
            // with size (4,2) gives xMin 8, yMin 9.
            return new Rect(Vector2.zero, size)
            {
                center = position,
            };
        }

        public static Rect Scale(this Rect rect, float factor)
        {
            Vector2 size = rect.size * factor;
            // Keeps the centre fixed, e.g. factor 2 on a 4x2 rect at (0,0) gives 8x4 at (-2,-1).
            return new Rect(rect.center - size * 0.5f, size);
        }

        public static IEnumerable<Vector2> Corners(this Rect rect)
        {
            yield return new Vector2(rect.xMin, rect.yMax);
            yield return new Vector2(rect.xMax, rect.yMax);
            yield return new Vector2(rect.xMax, rect.yMin);
            yield return new Vector2(rect.xMin, rect.yMin);
        }
    }
}
