/*
 * Places random points on triangulated polygons and packs a polygon with non-overlapping circles.
 * Points are drawn so each triangle is chosen in proportion to its area, using a running sum of
 * triangle areas and one uniform draw for each point. FillPolygonWithCircles samples points on a
 * triangulation of an offset outer ring, drops those outside the polygon or inside a hole, and
 * then turns random surviving points into circles limited by the polygon edges, earlier circles
 * and a maximum radius, until no points remain.
 */
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Utils.MathX;
using MapOperator.Runtime.Utils.Mesh;
using MapOperator.Runtime.Data.Dto;
using UnityEngine;
using MapOperator.Runtime.Utils.Extensions;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Utils.Geometry
{
    public static class PolygonRandoms
    {
        /// <summary>
        /// Builds running area sums, e.g. areas 2, 3, 5 give 2, 5, 10 with total 10, then draws
        /// each point independently.
        /// </summary>
        public static List<Vector3> GetRandomPointsOnMesh(MeshDraft mesh, int pointsNumber, ref Random rng)
        {
            float[] triSizes = GetTriSizes(mesh.triangles, mesh.vertices);
            float[] cumulativeSizes = new float[triSizes.Length];
            float total = 0;
            for (int i = 0; i < triSizes.Length; i++)
            {
                total += triSizes[i];
                cumulativeSizes[i] = total;
            }

            List<Vector3> points = new List<Vector3>();
            for (int i = 0; i < pointsNumber; i++)
            {
                points.Add(GetRandomPointOnMesh(mesh, triSizes, cumulativeSizes, total, ref rng));
            }
            return points;
        }
        
        public static Vector3 GetRandomPointOnMesh(MeshDraft mesh, float[] sizes, float[] cumulativeSizes, float total, ref Random rng)
        {
            int randomIndex = GetWeightedTriangleIndex(sizes, cumulativeSizes, total, ref rng);

            Vector3 a = mesh.vertices[mesh.triangles[randomIndex * 3]];
            Vector3 b = mesh.vertices[mesh.triangles[randomIndex * 3 + 1]];
            Vector3 c = mesh.vertices[mesh.triangles[randomIndex * 3 + 2]];

            float r = rng.NextFloat(0.0f, 1.0f);
            float s = rng.NextFloat(0.0f, 1.0f);
            // Pairs with r + s >= 1 lie in the mirror half of the parallelogram; reflecting them,
            // e.g. 0.7 and 0.6 to 0.3 and 0.4, folds them into the triangle while keeping the
            // spread uniform.
            if (r + s >= 1)
            {
                r = 1 - r;
                s = 1 - s;
            }
            return a + r * (b - a) + s * (c - a);
        }
        
        /// <summary>
        /// Scales one uniform draw to [0, total] and returns the first index whose running sum
        /// reaches it, e.g. 4 against 2, 5, 10 gives index 1; returns -1 when no entry matches,
        /// such as with no triangles.
        /// </summary>
        public static int GetWeightedTriangleIndex(float[] sizes, float[] cumulativeSizes, float total, ref Random rng)
        {
            int randomIndex = -1;
            float randomValue = rng.NextFloat(0.0f, 1.0f) * total;

            for (int i = 0; i < sizes.Length; i++)
            {
                if (randomValue <= cumulativeSizes[i])
                {
                    randomIndex = i;
                    break;
                }
            }

            return randomIndex;
        }
        
        private static float[] GetTriSizes(List<int> tris, List<Vector3> verts)
        {
            int triCount = tris.Count / 3;
            float[] sizes = new float[triCount];
            for (int i = 0; i < triCount; i++)
            {
                // Half the length of the cross product of two edges is the triangle area, e.g.
                // edges (2,0,0) and (0,0,2) give 4, so area 2.
                sizes[i] = 0.5f * Vector3.Cross(verts[tris[i * 3 + 1]] - verts[tris[i * 3]],
                    verts[tris[i * 3 + 2]] - verts[tris[i * 3]]).magnitude;
            }
            return sizes;
        }
        
        public static List<Circle3> FillPolygonWithCircles(Polygon polygon, float pointsPerUnit, float offsetForPoints, float maxRadius, float minRadius, ref Random rng)
        {
            // Point count scales with area without holes and is at least 1, e.g. 0.5 per unit over
            // area 85 gives 43.
            int num = Mathf.Max(Mathf.CeilToInt(pointsPerUnit * polygon.SurfaceWithoutHoles), 1);
            // Only the outer ring is offset, so samples come from an area with no holes; points in
            // holes or outside are filtered out below.
            var biggerPoly = new Polygon(GeometryUtility.OffsetPolygon(polygon.Nodes, offsetForPoints));
            var points = GetRandomPointsOnMesh(biggerPoly.GetMeshDraft(), num, ref rng);

            var edges = polygon.GetEdges(true);
            var circles = new List<Circle3>();

            // Goes backwards so RemoveAt does not shift indices that are still to be checked.
            for (int i = points.Count - 1; i >= 0; i--)
            {
                if (polygon.ContainsPointInfo(points[i].ToVector2XZ(), true) == 0)
                    points.RemoveAt(i);
            }

            // Each call removes the chosen point when its radius is too small, or the points
            // closer than the new radius when accepted, which shrinks the list.
            while (points.Count > 0)
            {
                MakeCircleFromPoint(edges, points.GetRandom(ref rng), points, maxRadius, minRadius, circles);
            }
            return circles;
        }

        /// <summary>
        /// The radius is the smallest of maxRadius, the distance to the nearest polygon or hole
        /// edge, and the distance Distance.PointCircle gives to each existing circle, all measured
        /// in the XZ plane.
        /// </summary>
        private static void MakeCircleFromPoint(List<Segment2> polygonEdges, Vector3 point, List<Vector3> points, float maxRadius, float minRadius, List<Circle3> circles)
        {
            float small = float.MaxValue;
            foreach (var edge in polygonEdges)
            {
                float dst = Distance.PointSegment(point.ToVector2XZ(), edge);
                if (dst < small)
                    small = dst;
            }

            foreach (var circ in circles)
            {
                float dst = Distance.PointCircle(point.ToVector2XZ(), circ.center.ToVector2XZ(), circ.radius);
                if (dst < small)
                    small = dst;
            }

            var radius = Mathf.Min(maxRadius, small);
            // A point too close to edges or circles for minRadius is dropped without making a
            // circle.
            if (radius < minRadius)
            {
                points.Remove(point);
                return;
            }

            //Remove all points that are included in newly made circle
            for (int i = points.Count - 1; i >= 0; i--)
            {
                if (Vector3.Distance(point, points[i]) < radius)
                    points.RemoveAt(i);
            }

            circles.Add(new Circle3(point, radius));
        }
    }
}
