using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// Closest points on 2D primitives.
    /// </summary>
    public static class Closest
    {
        public static Vector2 PointLine(Vector2 point, Line2 line) => line.NearestPoint(point);

        /// <summary>Closest point of the segment (endpoints included) to point.</summary>
        public static Vector2 PointSegment(Vector2 point, Segment2 segment)
        {
            var d = segment.b - segment.a;
            float sqr = d.sqrMagnitude;
            if (sqr <= 0f) return segment.a;
            float t = Mathf.Clamp01(Vector2.Dot(point - segment.a, d) / sqr);
            return segment.a + d * t;
        }
    }
}
