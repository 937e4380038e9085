/*
 * Builds a tent roof for rectangular footprints. The footprint is offset by EdgeWidth and ordered
 * so its short sides come first and third, then turned into two end triangles and two sloped faces
 * meeting at a ridge at TentHeight. A non-rectangle logs an error and yields an empty draft, as
 * does an offset that does not give exactly four corners.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Utils.Clipper;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;
using JoinType = MapOperator.Packages.ClipperLib.JoinType;
using EndType = MapOperator.Packages.ClipperLib.EndType;
using GeometryUtility = MapOperator.Runtime.Utils.Geometry.GeometryUtility;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs
{
    public class TentRoof : Roof
    {
        public TentRoof(Polygon foundationPolygon, RoofConfig roofConfig) : base(foundationPolygon, roofConfig)
        {
        }

        protected override System.Threading.Tasks.Task<MeshDraft> ConstructDraft(System.Threading.CancellationToken token)
        {
            // Built synchronously; the token is not used.
            return System.Threading.Tasks.Task.FromResult(Tent());
        }

        private MeshDraft Tent()
        {
            if (!FoundationPolygon.IsRectangle)
            {
                Debug.LogError("Tent shaped roof can be generated only from rectangle");
                return new MeshDraft();
            }
            var pathOffsetter = new PathOffsetter(2.0f, 0.25f);
            pathOffsetter.AddPath(FoundationPolygon.Nodes, JoinType.jtMiter, EndType.etClosedPolygon);
            var edgeRoofNodes = new List<List<Vector2>>(new List<List<Vector2>>());
            pathOffsetter.Offset(ref edgeRoofNodes,RoofConfig.EdgeWidth);

            // The four-corner check guards the fixed indexing below.
            if (edgeRoofNodes.Count == 0 || edgeRoofNodes[0].Count != 4)
                return new MeshDraft();

            var nodes = edgeRoofNodes[0];
            MeshDraft tent;
            // The pair passed as v1, v2 is the shorter side: edge 0–1 when it is strictly shorter
            // than 1–2, otherwise edge 2–1 with 0–3 opposite, walking the loop the other way.
            if ((nodes[0] - nodes[1]).sqrMagnitude < (nodes[1] - nodes[2]).sqrMagnitude)
            {
                tent = CreateTent(
                    nodes[0].ToVector3XZ(),
                    nodes[1].ToVector3XZ(),
                    nodes[2].ToVector3XZ(),
                    nodes[3].ToVector3XZ(),
                    RoofConfig.TentHeight);
            }
            else
            {
                tent = CreateTent(
                    nodes[2].ToVector3XZ(),
                    nodes[1].ToVector3XZ(),
                    nodes[0].ToVector3XZ(),
                    nodes[3].ToVector3XZ(),
                    RoofConfig.TentHeight);
            }
            // The slopes face up for clockwise corners; counter-clockwise ones are turned over.
            if (GeometryUtility.GetOrientation(nodes) == Orientation.CounterClockwise) tent.triangles.Reverse();
            tent.FillMissingUvPoints(0);
            return tent;
        }

        private MeshDraft CreateTent(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, float height)
        {
            var tentMesh = new MeshDraft();
            var trianglesVertices = new Vector3[6];
            var indices = new List<int>();
            
            
            // The ridge ends start at the midpoints of the two short sides, with Y set to the tent
            // height; the corners keep their own Y.
            var middleEdge1Top = GeometryUtility.PointOnSegment3(v1, v2, 0.5f).SetY(height); 
            var middleEdge2Top = GeometryUtility.PointOnSegment3(v3, v4, 0.5f).SetY(height);
            // The full vector between the two ridge ends.
            var ridge = middleEdge1Top - middleEdge2Top;
            // Each end moves toward the other by 20% of their distance, so the ridge keeps the
            // middle 60%: ends 10 apart become 6 apart, 2 in from each side.
            middleEdge1Top -= ridge * 0.2f;
            middleEdge2Top += ridge * 0.2f;
        
            trianglesVertices[0] = middleEdge1Top;
            trianglesVertices[1] = v2;
            trianglesVertices[2] = v1;

            // The vertex order is v1, v2, ridge end 1, v3, v4, ridge end 2 (indices 0 to 5). Each
            // end triangle gets UVs (0,0), (1,0), (0.5,1), and the slopes reuse these vertices and
            // UVs.
            tentMesh.vertices.AddRange(new[] { v1, v2, middleEdge1Top });
            tentMesh.uv1.AddRange(new[]
            {
                Vector2.zero, new Vector2(1, 0), new Vector2(0.5f, 1),
            });
            // Indices are taken from VertexCount at the time they are added, so this triangle is
            // 2, 1, 0 and the other end is 5, 4, 3.
            indices.AddRange(new[]{
                tentMesh.VertexCount - 1,
                tentMesh.VertexCount - 2,
                tentMesh.VertexCount - 3
            });
        
            trianglesVertices[3] = middleEdge2Top;
            trianglesVertices[4] = v4;
            trianglesVertices[5] = v3;
            
            tentMesh.vertices.AddRange(new[] { v3, v4, middleEdge2Top });
            tentMesh.uv1.AddRange(new[]
            {
                Vector2.zero, new Vector2(1, 0), new Vector2(0.5f, 1),
            });
            indices.AddRange(new[]{
                tentMesh.VertexCount - 1,
                tentMesh.VertexCount - 2,
                tentMesh.VertexCount - 3
            });

            // These four use the final count of 6: 0,4,2 and 4,5,2 span side v1–v4, and 3,1,2 and
            // 5,3,2 span side v2–v3, all up to the ridge. Adding vertices before this point shifts
            // every index.
            indices.AddRange(new[]{
                tentMesh.VertexCount - 6,
                tentMesh.VertexCount - 2,
                tentMesh.VertexCount - 4
            });
            indices.AddRange(new[]{
                tentMesh.VertexCount - 2,
                tentMesh.VertexCount - 1,
                tentMesh.VertexCount - 4
            });
            indices.AddRange(new[]{
                tentMesh.VertexCount - 3,
                tentMesh.VertexCount - 5,
                tentMesh.VertexCount - 4
            });
            indices.AddRange(new[]{
                tentMesh.VertexCount - 1,
                tentMesh.VertexCount - 3,
                tentMesh.VertexCount - 4
            });
            tentMesh.triangles.AddRange(indices);

            return tentMesh;
        }
    }
}
