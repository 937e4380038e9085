using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// Shortest distances between 2D primitives.
    /// </summary>
    public static class Distance
    {
        public static float PointSegment(Vector2 point, Segment2 segment)
        {
            return Vector2.Distance(point, Closest.PointSegment(point, segment));
        }

        /// <summary>
        /// Distance from point to the disc; 0 when the point lies inside the circle.
        /// </summary>
        public static float PointCircle(Vector2 point, Vector2 center, float radius)
        {
            return Mathf.Max(0f, Vector2.Distance(point, center) - radius);
        }

        /// <summary>
        /// 0 when the segments cross or touch, else the smallest endpoint-to-segment distance.
        /// </summary>
        public static float SegmentSegment(Segment2 first, Segment2 second)
        {
            if (GeometryUtility.SegmentsIntersect(first.a, first.b, second.a, second.b)) return 0f;

            float d = PointSegment(first.a, second);
            d = Mathf.Min(d, PointSegment(first.b, second));
            d = Mathf.Min(d, PointSegment(second.a, first));
            d = Mathf.Min(d, PointSegment(second.b, first));
            return d;
        }
    }
}
