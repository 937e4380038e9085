using System.Collections.Generic;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Extensions
{
    /// <summary>
    /// Geometry helpers on polygon point lists (closed: the last node joins the first) and
    /// segment lists.
    /// </summary>
    public static class GeometryExtensions
    {
        /// <summary>The polygon's edges, node i to node i + 1, the closing edge last.</summary>
        public static Segment2[] GetSegments(this IList<Vector2> nodes)
        {
            if (nodes == null || nodes.Count < 2) return new Segment2[0];
            var segments = new Segment2[nodes.Count];
            for (int i = 0; i < nodes.Count; i++) segments[i] = new Segment2(nodes[i], nodes[(i + 1) % nodes.Count]);
            return segments;
        }

        /// <summary>Appends to buffer (without clearing it) the edges whose bounds overlap rect.</summary>
        public static void GetSegmentsIn(this List<Vector2> nodes, List<Segment2> buffer, Rect rect)
        {
            if (nodes == null || nodes.Count < 2) return;
            for (int i = 0; i < nodes.Count; i++)
            {
                var segment = new Segment2(nodes[i], nodes[(i + 1) % nodes.Count]);
                if (segment.AABB.Overlaps(rect, true)) buffer.Add(segment);
            }
        }

        /// <summary>
        /// Ramer–Douglas–Peucker simplification of the closed outline: nodes closer than tolerance
        /// to the simplified outline are dropped. Without highestQuality a radial-distance pass
        /// (dropping nodes within tolerance of the previous kept one) runs first, which is faster
        /// but coarser. Returns a new list; the input comes back copied when fewer than three nodes
        /// would remain.
        /// </summary>
        public static List<Vector2> Simplify(this List<Vector2> nodes, float tolerance, bool highestQuality)
        {
            if (nodes == null) return null;
            if (nodes.Count <= 3 || tolerance <= 0f) return new List<Vector2>(nodes);
            float sqTolerance = tolerance * tolerance;

            var points = highestQuality ? nodes : RadialDistance(nodes, sqTolerance);
            if (points.Count < 3) return new List<Vector2>(nodes);

            // The ring is cut at node 0 and at the node farthest from it; each half is simplified
            // as an open chain, the closing copy of node 0 standing at index Count.
            int far = 0;
            float farSqr = -1f;
            for (int i = 1; i < points.Count; i++)
            {
                float d = (points[i] - points[0]).sqrMagnitude;
                if (d > farSqr)
                {
                    farSqr = d;
                    far = i;
                }
            }

            var ring = new List<Vector2>(points) { points[0] };
            var keep = new bool[ring.Count];
            keep[0] = keep[far] = keep[ring.Count - 1] = true;
            DouglasPeucker(ring, 0, far, sqTolerance, keep);
            DouglasPeucker(ring, far, ring.Count - 1, sqTolerance, keep);

            var result = new List<Vector2>();
            for (int i = 0; i < ring.Count - 1; i++)
                if (keep[i]) result.Add(ring[i]);
            return result.Count >= 3 ? result : new List<Vector2>(nodes);
        }

        /// <summary>Each node (x, z of the world) converted back to Mercator metres by the mapper.</summary>
        public static GeoMetersCoordinates[] ToGeoMetersCoordinates(this List<Vector2> nodes, IPositionMapper mapper)
        {
            var result = new GeoMetersCoordinates[nodes.Count];
            for (int i = 0; i < nodes.Count; i++)
                result[i] = mapper.ToGeoMeterCoordinate(new Vector3(nodes[i].x, 0f, nodes[i].y));
            return result;
        }

        /// <summary>The segment whose centre has the smallest x; default for an empty list.</summary>
        public static Segment2 GetSegmentOnLeft(this List<Segment2> segments) => Pick(segments, s => -s.Center.x);

        /// <summary>The segment whose centre has the largest x; default for an empty list.</summary>
        public static Segment2 GetSegmentOnRight(this List<Segment2> segments) => Pick(segments, s => s.Center.x);

        /// <summary>The segment whose centre has the largest y (z of the world); default for an empty list.</summary>
        public static Segment2 GetSegmentOnTop(this List<Segment2> segments) => Pick(segments, s => s.Center.y);

        /// <summary>The segment whose centre has the smallest y (z of the world); default for an empty list.</summary>
        public static Segment2 GetSegmentOnBottom(this List<Segment2> segments) => Pick(segments, s => -s.Center.y);

        private static Segment2 Pick(List<Segment2> segments, System.Func<Segment2, float> score)
        {
            var best = default(Segment2);
            float bestScore = float.NegativeInfinity;
            foreach (var segment in segments)
            {
                float value = score(segment);
                if (value > bestScore)
                {
                    bestScore = value;
                    best = segment;
                }
            }
            return best;
        }

        private static List<Vector2> RadialDistance(List<Vector2> nodes, float sqTolerance)
        {
            var result = new List<Vector2> { nodes[0] };
            var last = nodes[0];
            for (int i = 1; i < nodes.Count; i++)
            {
                if ((nodes[i] - last).sqrMagnitude > sqTolerance)
                {
                    result.Add(nodes[i]);
                    last = nodes[i];
                }
            }
            return result;
        }

        private static void DouglasPeucker(List<Vector2> points, int first, int last, float sqTolerance, bool[] keep)
        {
            if (last <= first + 1) return;
            float maxSqr = sqTolerance;
            int index = -1;
            for (int i = first + 1; i < last; i++)
            {
                float d = SqrDistanceToSegment(points[i], points[first], points[last]);
                if (d > maxSqr)
                {
                    maxSqr = d;
                    index = i;
                }
            }
            if (index < 0) return;
            keep[index] = true;
            DouglasPeucker(points, first, index, sqTolerance, keep);
            DouglasPeucker(points, index, last, sqTolerance, keep);
        }

        private static float SqrDistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            var d = b - a;
            float sqr = d.sqrMagnitude;
            float t = sqr > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, d) / sqr) : 0f;
            return (a + d * t - p).sqrMagnitude;
        }
    }
}
