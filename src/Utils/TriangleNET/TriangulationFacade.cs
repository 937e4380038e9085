/*
 * Triangulates 2D polygons, holes included, into a flat Unity mesh on the XZ plane using
 * Triangle.NET. The input polygons and their holes are first merged into one Triangle.NET polygon,
 * with each contour tagged by its own boundary marker. That polygon is meshed as a conforming
 * Delaunay triangulation with area and angle limits by the chosen triangulator. The resulting
 * vertices and triangles are then copied into a single-submesh Unity mesh.
 */
using System.Collections.Generic;
using System.Linq;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Meshing.Algorithm;
using UnityEngine;

namespace MapOperator.Runtime.Utils.TriangleNET
{
    public class TriangulationFacade
    {
        private static ITriangulator TriangulatorForType(TriangulatorType triangulator)
        {
            switch (triangulator)
            {
                case TriangulatorType.Incremental:
                    return new Incremental();
                case TriangulatorType.Dwyer:
                    return new Dwyer();
                case TriangulatorType.SweepLine:
                    return new SweepLine();
                default:
                    // Unknown enum values fall back to Dwyer, as in the Dwyer case.
                    return new Dwyer();
            }
        }

        public static UnityEngine.Mesh PolygonToMesh(IEnumerable<Geometry.Polygon> basePolygon, TriangulatorType triangulator)
        {
            var polygon = TriangleNetPolygon(basePolygon);
            var tMeshData = polygon.Triangulate(new ConstraintOptions { ConformingDelaunay = true, SegmentSplitting = 0 },
                new QualityOptions { MaximumArea = 30, MinimumAngle = 15 }, TriangulatorForType(triangulator));

            var vertCount = tMeshData.Vertices.Count;

            var vertices = new Vector3[vertCount];
            var textureCoords = new Vector2[vertCount];
            var normals = new Vector3[vertCount];
            var indices = new List<int>();

            var i = 0;
            foreach (Vertex vertex in tMeshData.Vertices)
            {
                // Triangle.NET's y becomes world z. The triangle loop below uses vertex IDs as
                // positions in these arrays, so the IDs must follow this enumeration order.
                vertices[i] = new Vector3((float)vertex.X, 0, (float)vertex.Y);
                // Planar UVs copy x and z, so a texture repeats once per world unit.
                textureCoords[i] = new Vector2(vertices[i].x, vertices[i].z);
                // These normals are replaced by RecalculateNormals before returning.
                normals[i] = Vector3.forward;
                i++;
            }

            foreach (TriangleNet.Topology.Triangle tri in tMeshData.Triangles)
            {
                // Reading the corners in reverse flips Triangle.NET's counterclockwise winding;
                // with y mapped to z, the triangles then wind clockwise seen from above, which
                // Unity treats as front-facing.
                var p1 = tri.GetVertex(2);
                var p2 = tri.GetVertex(1);
                var p3 = tri.GetVertex(0);

                indices.Add(p1.ID);
                indices.Add(p2.ID);
                indices.Add(p3.ID);
            }

            var m = new UnityEngine.Mesh
            {
                vertices = vertices,
                uv = textureCoords,
                normals = normals,
                subMeshCount = 1
            };

            // Triangles are set only after the initializer has assigned the vertices, because
            // Unity checks indices against the current vertex count.
            m.SetTriangles(indices.ToArray(), 0);

            m.RecalculateNormals();
            return m;
        }

        public static Polygon TriangleNetPolygon(IEnumerable<Geometry.Polygon> polygons)
        {
            var poly = new Polygon();

            // Markers start at 1 and increase for every contour, outlines and holes alike, so no
            // two contours share a marker.
            int boundary = 1;

            foreach (var polygon in polygons)
            {
                AddContour(polygon, poly, boundary++);
                if (!polygon.HaveHoles)
                {
                    continue;
                }
                foreach (var hole in polygon.Holes)
                {
                    // The hole flag makes Triangle.NET leave the area inside this contour
                    // untriangulated.
                    AddContour(hole, poly, boundary++, true);
                }
            }
            return poly;
        }

        private static void AddContour(Geometry.Polygon basePolygon, Polygon triangleNetPolygon, int boundary, bool hole = false)
        {
            var list = new List<Vertex>();
            foreach (var point in basePolygon.Nodes)
            {
                list.Add(new Vertex(point.x, point.y, boundary));
            }

            triangleNetPolygon.Add(new Contour(list.ToArray(), boundary), hole);
        }
    }
}
