using System.Collections.Generic;
using MapOperator.Runtime.Utils.Clipper;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// Polygon maths on lists of 2D points (x, z of the world). A polygon is closed implicitly:
    /// the last node joins the first. Seen from above, a negative shoelace sum is clockwise.
    /// </summary>
    public static class GeometryUtility
    {
        /// <summary>Axis-aligned bounds of the points; Rect.zero for an empty list.</summary>
        public static Rect GetRect(List<Vector2> nodes)
        {
            if (nodes == null || nodes.Count == 0) return Rect.zero;
            float xMin = nodes[0].x, xMax = nodes[0].x, yMin = nodes[0].y, yMax = nodes[0].y;
            for (int i = 1; i < nodes.Count; i++)
            {
                var p = nodes[i];
                if (p.x < xMin) xMin = p.x;
                if (p.x > xMax) xMax = p.x;
                if (p.y < yMin) yMin = p.y;
                if (p.y > yMax) yMax = p.y;
            }
            return Rect.MinMaxRect(xMin, yMin, xMax, yMax);
        }

        /// <summary>
        /// Shoelace sum halved: positive counter-clockwise, negative clockwise (seen from above).
        /// </summary>
        public static float GetSignedArea(IList<Vector2> nodes)
        {
            if (nodes == null || nodes.Count < 3) return 0f;
            // Relative to the first node and in double, so far-from-origin coordinates keep precision.
            double sum = 0;
            var o = nodes[0];
            for (int i = 1; i < nodes.Count - 1; i++)
            {
                double ax = nodes[i].x - o.x, ay = nodes[i].y - o.y;
                double bx = nodes[i + 1].x - o.x, by = nodes[i + 1].y - o.y;
                sum += ax * by - bx * ay;
            }
            return (float)(sum * 0.5);
        }

        /// <summary>Enclosed area, always zero or positive whatever the orientation.</summary>
        public static float GetArea(List<Vector2> nodes) => Mathf.Abs(GetSignedArea(nodes));

        public static Orientation GetOrientation(List<Vector2> nodes)
        {
            float area = GetSignedArea(nodes);
            if (area > 0f) return Orientation.CounterClockwise;
            if (area < 0f) return Orientation.Clockwise;
            return Orientation.NonOrientable;
        }

        /// <summary>
        /// Area centroid; for a degenerate (zero-area) polygon the mean of the nodes.
        /// </summary>
        public static Vector2 PolygonCentroid2D(List<Vector2> nodes)
        {
            if (nodes == null || nodes.Count == 0) return Vector2.zero;
            var o = nodes[0];
            double cx = 0, cy = 0, area2 = 0;
            for (int i = 0; i < nodes.Count; i++)
            {
                double ax = nodes[i].x - o.x, ay = nodes[i].y - o.y;
                var n = nodes[(i + 1) % nodes.Count];
                double bx = n.x - o.x, by = n.y - o.y;
                double cross = ax * by - bx * ay;
                area2 += cross;
                cx += (ax + bx) * cross;
                cy += (ay + by) * cross;
            }

            if (System.Math.Abs(area2) < 1e-12)
            {
                double mx = 0, my = 0;
                foreach (var p in nodes)
                {
                    mx += p.x - o.x;
                    my += p.y - o.y;
                }
                return new Vector2((float)(o.x + mx / nodes.Count), (float)(o.y + my / nodes.Count));
            }

            return new Vector2((float)(o.x + cx / (3 * area2)), (float)(o.y + cy / (3 * area2)));
        }

        /// <summary>
        /// 1 when the point is strictly inside, -1 when it lies on the boundary (within a small
        /// tolerance), 0 when outside. bounds are the polygon's bounds, used for a quick reject.
        /// </summary>
        public static int IsPointInPolygon(List<Vector2> nodes, Vector2 point, Rect bounds)
        {
            if (nodes == null || nodes.Count < 3) return 0;
            float eps = 1e-5f * Mathf.Max(1f, Mathf.Max(bounds.width, bounds.height));
            if (point.x < bounds.xMin - eps || point.x > bounds.xMax + eps ||
                point.y < bounds.yMin - eps || point.y > bounds.yMax + eps)
                return 0;

            bool inside = false;
            for (int i = 0, j = nodes.Count - 1; i < nodes.Count; j = i++)
            {
                var a = nodes[j];
                var b = nodes[i];
                if (DistancePointSegment(point, a, b) <= eps) return -1;
                if ((b.y > point.y) != (a.y > point.y))
                {
                    double x = b.x + (double)(point.y - b.y) * (a.x - b.x) / (a.y - b.y);
                    if (point.x < x) inside = !inside;
                }
            }
            return inside ? 1 : 0;
        }

        public static void MovePolygon(List<Vector2> nodes, Vector2 displacement)
        {
            for (int i = 0; i < nodes.Count; i++) nodes[i] += displacement;
        }

        /// <summary>Radius of the circle through the rect's corners: half its diagonal.</summary>
        public static float GetCircumradius(Rect rect) => rect.size.magnitude * 0.5f;

        /// <summary>
        /// Distance from center to the nearest edge, i.e. the largest circle around center that
        /// fits inside; 0 when center is not inside the polygon.
        /// </summary>
        public static float GetInscribedCircleRadius(List<Vector2> nodes, Vector2 center)
        {
            if (nodes == null || nodes.Count < 3) return 0f;
            if (IsPointInPolygon(nodes, center, GetRect(nodes)) != 1) return 0f;
            float min = float.MaxValue;
            for (int i = 0; i < nodes.Count; i++)
                min = Mathf.Min(min, DistancePointSegment(center, nodes[i], nodes[(i + 1) % nodes.Count]));
            return min;
        }

        /// <summary>The longest edge, the closing edge included; default for fewer than 2 nodes.</summary>
        public static Segment2 GetLongestEdge(List<Vector2> nodes)
        {
            var longest = default(Segment2);
            float max = -1f;
            if (nodes == null || nodes.Count < 2) return longest;
            for (int i = 0; i < nodes.Count; i++)
            {
                var a = nodes[i];
                var b = nodes[(i + 1) % nodes.Count];
                float sqr = (b - a).sqrMagnitude;
                if (sqr > max)
                {
                    max = sqr;
                    longest = new Segment2(a, b);
                }
            }
            return longest;
        }

        /// <summary>
        /// True for four corners (a repeated closing node is ignored) that all turn by a right
        /// angle, within about one degree.
        /// </summary>
        public static bool IsRectangle(List<Vector2> nodes)
        {
            if (nodes == null) return false;
            int count = nodes.Count;
            if (count == 5 && nodes[0] == nodes[4]) count = 4;
            if (count != 4) return false;
            for (int i = 0; i < 4; i++)
            {
                var prev = nodes[(i + 3) % 4];
                var cur = nodes[i];
                var next = nodes[(i + 1) % 4];
                var e1 = cur - prev;
                var e2 = next - cur;
                if (e1.sqrMagnitude <= 0f || e2.sqrMagnitude <= 0f) return false;
                if (Mathf.Abs(Vector2.Dot(e1.normalized, e2.normalized)) > 0.02f) return false;
            }
            // Four right angles that all turn the same way close a rectangle.
            float turn0 = Cross(nodes[1] - nodes[0], nodes[2] - nodes[1]);
            for (int i = 1; i < 4; i++)
            {
                float turn = Cross(nodes[(i + 1) % 4] - nodes[i], nodes[(i + 2) % 4] - nodes[(i + 1) % 4]);
                if (turn * turn0 <= 0f) return false;
            }
            return true;
        }

        /// <summary>
        /// Outline moved outward by delta (inward when negative), with mitered corners. Of several
        /// resulting outlines the largest is returned; if the offset leaves nothing, a copy of the
        /// input.
        /// </summary>
        public static List<Vector2> OffsetPolygon(List<Vector2> nodes, float delta)
        {
            var paths = PathOffsetter.Offset((IList<Vector2>)nodes, delta);
            List<Vector2> best = null;
            float bestArea = 0f;
            foreach (var path in paths)
            {
                float area = GetArea(path);
                if (best == null || area > bestArea)
                {
                    best = path;
                    bestArea = area;
                }
            }
            return best ?? new List<Vector2>(nodes);
        }

        /// <summary>Count points spread uniformly over the triangle abc.</summary>
        public static IEnumerable<Vector2> GetRandomPointsInTriangle(Vector2 a, Vector2 b, Vector2 c, int count, Random random)
        {
            var result = new List<Vector2>(Mathf.Max(0, count));
            for (int i = 0; i < count; i++)
                result.Add(RandomPointInTriangle(a, b, c, ref random));
            return result;
        }

        /// <summary>
        /// Count points spread uniformly over a triangulated polygon: each point picks a triangle
        /// in proportion to its area. triangles holds three vertex indices per triangle.
        /// </summary>
        public static IEnumerable<Vector2> GetRandomPointsInPolygon(List<Vector2> vertices, List<int> triangles, int count, Random random)
        {
            var result = new List<Vector2>(Mathf.Max(0, count));
            int triCount = triangles.Count / 3;
            if (triCount == 0 || count <= 0) return result;

            var cumulative = new float[triCount];
            float total = 0f;
            for (int i = 0; i < triCount; i++)
            {
                var a = vertices[triangles[i * 3]];
                var b = vertices[triangles[i * 3 + 1]];
                var c = vertices[triangles[i * 3 + 2]];
                total += Mathf.Abs(Cross(b - a, c - a)) * 0.5f;
                cumulative[i] = total;
            }
            if (total <= 0f) return result;

            for (int n = 0; n < count; n++)
            {
                float r = random.NextFloat() * total;
                int index = System.Array.BinarySearch(cumulative, r);
                if (index < 0) index = ~index;
                if (index >= triCount) index = triCount - 1;
                result.Add(RandomPointInTriangle(vertices[triangles[index * 3]], vertices[triangles[index * 3 + 1]],
                    vertices[triangles[index * 3 + 2]], ref random));
            }
            return result;
        }

        /// <summary>
        /// Signed angle in degrees at vertex b, from the ray b→c to the ray b→a, counter-clockwise
        /// positive (-180..180); 0 when either ray has no length.
        /// </summary>
        public static float GetAngle(Vector2 a, Vector2 b, Vector2 c)
        {
            var from = c - b;
            var to = a - b;
            if (from.sqrMagnitude <= 0f || to.sqrMagnitude <= 0f) return 0f;
            return Vector2.SignedAngle(from, to);
        }

        /// <summary>Foot of the perpendicular from point onto the infinite line origin + t·direction.</summary>
        public static Vector2 NearestPointOnLine(Vector2 origin, Vector2 direction, Vector2 point)
        {
            return new Line2(origin, direction).NearestPoint(point);
        }

        /// <summary>Point at fraction t from a to b.</summary>
        public static Vector3 PointOnSegment3(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);

        /// <summary>True when the closed segments ab and cd cross or touch.</summary>
        public static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            double d1 = Orient(c, d, a), d2 = Orient(c, d, b), d3 = Orient(a, b, c), d4 = Orient(a, b, d);
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;
            return (d1 == 0 && OnSegment(c, d, a)) || (d2 == 0 && OnSegment(c, d, b)) ||
                   (d3 == 0 && OnSegment(a, b, c)) || (d4 == 0 && OnSegment(a, b, d));
        }

        internal static float Cross(Vector2 u, Vector2 v) => u.x * v.y - u.y * v.x;

        internal static float DistancePointSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            return Distance.PointSegment(p, new Segment2(a, b));
        }

        private static double Orient(Vector2 a, Vector2 b, Vector2 c)
        {
            return ((double)b.x - a.x) * ((double)c.y - a.y) - ((double)b.y - a.y) * ((double)c.x - a.x);
        }

        private static bool OnSegment(Vector2 a, Vector2 b, Vector2 p)
        {
            return p.x >= Mathf.Min(a.x, b.x) && p.x <= Mathf.Max(a.x, b.x) &&
                   p.y >= Mathf.Min(a.y, b.y) && p.y <= Mathf.Max(a.y, b.y);
        }

        private static Vector2 RandomPointInTriangle(Vector2 a, Vector2 b, Vector2 c, ref Random random)
        {
            float r = random.NextFloat();
            float s = random.NextFloat();
            // Folding the far half of the unit square back keeps the spread uniform.
            if (r + s > 1f)
            {
                r = 1f - r;
                s = 1f - s;
            }
            return a + (b - a) * r + (c - a) * s;
        }
    }
}
