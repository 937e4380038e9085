/*
 * Lifts water meshes to the lowest water height recorded by the water area strategy, and can
 * extract a mesh's outline as lists of XZ points. The outline is built from the mesh's boundary
 * edges, sorted so that connected edges follow each other. It is split into a new list wherever
 * two consecutive edges share no vertex.
 */
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    public class WaterMeshElevationStrategy : IObjectElevationStrategy
    {
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (mapObject is not WaterMesh waterMesh)
            {
                Debug.LogError($"Map object: {mapObject} is not derived from WaterMesh in WaterMeshElevationStrategy");
                return;
            }
            // Without a recorded MinWaterHeight the mesh stays where it is.
            if(elevation.MinWaterHeight.HasValue)
            {
            MoveWaterUp(mapObject, elevation.MinWaterHeight.Value);
            }
        }

        /// <summary>
        /// The height is added along the local Y axis; the static flag is cleared only for the
        /// move.
        /// </summary>
        public void MoveWaterUp(MapObject mapObject, float elevation)
        {
            bool isObjectStatic = false;
            if (mapObject.GameObject.isStatic)
            {
                isObjectStatic = true;
                mapObject.GameObject.isStatic = false;
            }

            mapObject.GameObject.transform.Translate(new UnityEngine.Vector3(0, elevation, 0));
            if (isObjectStatic)
            {
                mapObject.GameObject.isStatic = true;
            }
        }

        /// <summary>
        /// Each list holds the first vertex of every edge in its run, projected to XZ. The mesh
        /// needs at least one boundary edge, because the first edge seeds the first list. Example:
        /// sorted edges (0,1), (1,2), (5,6) give the lists [v0, v1] and [v5].
        /// </summary>
        public List<List<Vector2>> GetEdgeVertices(Mesh mesh)
        {
            List<MeshEdgeHelpers.Edge> sortedEdges = MeshEdgeHelpers.SortEdges(MeshEdgeHelpers.FindBoundary(MeshEdgeHelpers.GetEdges(mesh.triangles)));
            List<List<Vector2>> edgesLists = new List<List<Vector2>>{new List<Vector2>{mesh.vertices[sortedEdges[0].v1].ToVector2XZ()}};
            for (int i = 1; i < sortedEdges.Count; i++)
            {
                if (!HasSamePoint(sortedEdges[i - 1], sortedEdges[i]))
                {
                    edgesLists.Add(new List<Vector2>());
                }
                edgesLists[^1].Add(mesh.vertices[sortedEdges[i].v1].ToVector2XZ());
            }

            return edgesLists;
        }

        /// <summary>
        /// Two edges count as connected when they share any vertex index, in either direction.
        /// </summary>
        private bool HasSamePoint(MeshEdgeHelpers.Edge edge1, MeshEdgeHelpers.Edge edge2)
        {
            return edge1.v1 == edge2.v1 ||
                edge1.v1 == edge2.v2 ||
                edge1.v2 == edge2.v1 ||
                edge1.v2 == edge2.v2;
        }
    }
}
