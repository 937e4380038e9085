/*
 * Fits a barrier to the merged terrain. First each mesh instance gets the terrain height at its
 * position. Then each segment's fill is re-centred vertically and turned to follow the slope
 * between the segment's ends, and finally the barrier is refreshed. Objects that are not barriers
 * are skipped, and points outside the elevation grid keep their placement.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.Generators.Terrain;
using MapOperator.Runtime.Generators.Terrain.HeightMap;
using MapOperator.Runtime.Geography.Erros;
using MapOperator.Runtime.Graphics;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Osm;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;
using UnityEngine.Rendering;
using Vector3 = UnityEngine.Vector3;
using Quaternion = UnityEngine.Quaternion;
using Logger = MapOperator.Runtime.Geography.Erros.Logger;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    [UsedImplicitly]
    public class BarrierWayElevationStrategy : IObjectElevationStrategy
    {
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (mapObject is not Barrier barrier)
            {
                return;
            }

            MoveBarrierUp(elevation, barrier);
            RotateBarrier(barrier, elevation);
            
            barrier.Refresh();
        }

        /// <summary>
        /// Only segments with a fill and heights at both ends change. The fill keeps its X, Z and
        /// scale. Its Y becomes the mean of the end heights, e.g. 100 and 102 give 101, and it
        /// faces along the 3D segment, so a rising segment pitches it.
        /// </summary>
        private static void RotateBarrier(Barrier barrier, MergedElevationGenerator elevation)
        {
            var barrierSegments = barrier.GetBarrierSegments(true);

            foreach (var barrierSegment in barrierSegments)
            {
                var fill = barrier.GetFill(barrierSegment);
                
                bool hasHeightB = elevation.GetElevationForPoint(barrierSegment.b.ToVector3XZ(), out float heightB);
                bool hasHeightA = elevation.GetElevationForPoint(barrierSegment.a.ToVector3XZ(), out float heightA);

                if (fill is not null)
                {
                    if (hasHeightB)
                    {
                        if (hasHeightA)
                        {
                            var pointB = new Vector3(barrierSegment.b.x, heightB, barrierSegment.b.y);
                            var pointA = new Vector3(barrierSegment.a.x, heightA, barrierSegment.a.y); 
                            
                            var segment3 = new Segment3(pointB,
                                pointA);
                            
                            var pos = fill.Item1.SetY(segment3.Center.y);
                            var rot = Quaternion.LookRotation(segment3.Direction, Vector3.up);
                            var scl = fill.Item3;
                            
                            barrier.UpdateFill(barrierSegment, pos, rot, scl);
                        }
                    }
                }
            }
        }

        private static void MoveBarrierUp(MergedElevationGenerator elevation, Barrier barrier)
        {
            // GPU barriers are edited through their instanced property blocks, all others through
            // their CombineInstances.
            if (barrier.UsesGpu)
            {
                MoveGpuBarrierUp(elevation, barrier);
                return;
            }

            MoveInstancedBarrierUp(elevation, barrier);
        }

        private static void MoveInstancedBarrierUp(MergedElevationGenerator elevation, Barrier barrier)
        {
            for (int i = 0; i < barrier.CombineInstances.Count; i++)
            {
                // CombineInstance and Matrix4x4 are structs, so the edited copy has to be written
                // back into the list.
                var ci = barrier.CombineInstances[i];
                var matrix = ci.transform;

                if (elevation.GetElevationForPoint(matrix.GetPosition(), out float height))
                {
                    // Row 1, column 3 is the Y translation; it is set to the terrain height, not
                    // offset by it.
                    matrix[1, 3] = height;
                    // The rebuilt instance carries over only the mesh and the new transform.
                    barrier.CombineInstances[i] =
                        new CombineInstance
                        {
                            mesh = ci.mesh,
                            transform = matrix,
                        };
                }
            }
        }

        private static void MoveGpuBarrierUp(MergedElevationGenerator elevation, Barrier barrier)
        {
            MoveUpMeshPropertyBlock(elevation, barrier.EndMeshInstancedPropertyBlock);
            MoveUpMeshPropertyBlock(elevation, barrier.FillMeshInstancedPropertyBlock);
        }

        private static void MoveUpMeshPropertyBlock(MergedElevationGenerator elevation,
            DrawMeshInstancedPropertyBlock meshInstancedProperty)
        {
            // Each instance's Y is replaced by the terrain height at its own position.
            for (int j = 0; j < meshInstancedProperty.Length; j++)
            {
                var pos = meshInstancedProperty.GetPosition(j);

                if (elevation.GetElevationForPoint(pos, out float height))
                {
                    meshInstancedProperty.Update(j, pos.SetY(height));
                }
            }
        }
    }
}
