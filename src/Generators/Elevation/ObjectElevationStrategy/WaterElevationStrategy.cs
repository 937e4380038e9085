/*
 * Cuts water areas into the terrain. For Land tagged as water or sea, the grid points of the
 * foundation polygon are set one unit below the lowest terrain height found there. Cells along the
 * polygon's segments are then smoothed with their neighbours. The lowest such height over all
 * water areas is stored in MinWaterHeight on the elevation generator, and the water mesh strategy
 * reads it later, so water areas must be elevated before water meshes.
 */
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Geometry.Algorithms;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    public class WaterElevationStrategy : IObjectElevationStrategy
    {
        private static readonly OsmTag[] WaterTags =
        {
            new("water", "any"),
            new("any", "sea")
        };

        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (mapObject is not Land land)
            {
                Debug.LogError($"Map object: {mapObject} is not derived from Land in WaterElevationStrategy");
                return;
            }

            // Land matching none of the water tags is left unchanged.
            if (!WaterTags.Any( tag => land.Data.Tags.ContainsOsmTag(tag)))
            {
                return;
            }

            if (elevation.GetGridPointsForPolygon(land.Data.UnitySpacePosition.FoundationPolygon, out List<Vector2Int> borderGridPoints)
                && FindMinHeight(borderGridPoints, elevation, land.Data, out float height))
            {
                // MinWaterHeight is recorded before the one-unit drop, so it holds the undropped
                // minimum. Example: border heights 14, 12 and 13 leave MinWaterHeight at 12 or
                // lower and set every border point to 11.
                if (elevation.MinWaterHeight == null || height < elevation.MinWaterHeight.Value)
                {
                    elevation.MinWaterHeight = height;
                }

                height -= 1;
                foreach (Vector2Int gridPoint in borderGridPoints)
                {
                    elevation.SetElevationForPoint(gridPoint, height);
                }
            }

            // Smoothing runs even when the grid points could not be found or had no elevation.
            if (elevation.GetGridPointsForPolygonSegments(land.Data.UnitySpacePosition.FoundationPolygon, out List<Vector2Int> segmentGridPoints))
            {
                foreach (Vector2Int gridPoint in segmentGridPoints)
                {
                    elevation.SmoothNeighbours(gridPoint);
                }
            }
        }

        /// <summary>
        /// Sea-tagged land always gets height 1, whatever the terrain. Otherwise the minimum is
        /// taken over the points that have elevation; if none has any, false is returned and
        /// minHeight stays at float.MaxValue.
        /// </summary>
        public bool FindMinHeight(List<Vector2Int> gridPoints, MergedElevationGenerator elevation,
            LandData landData, out float minHeight)
        {
            if(landData.Tags.ContainsOsmTag(new OsmTag("__any__", "sea")))
            {
                minHeight = 1;
                return true;
            }
            minHeight = float.MaxValue;
            for (int i = 0; i < gridPoints.Count; i++)
            {
                if (!elevation.GetElevationForPoint(gridPoints[i], out float height))
                {
                    continue;
                }
                if (height < minHeight)
                {
                    minHeight = height;
                }
            }

            return minHeight != float.MaxValue;
        }

        /// <summary>
        /// Sets every given grid point to the same height.
        /// </summary>
        public void LowerTerrainPoints(List<Vector2Int> gridPoints, MergedElevationGenerator elevation, float height)
        {
            for (int i = 0; i < gridPoints.Count; i++)
            {
                elevation.SetElevationForPoint(gridPoints[i], height);
            }
        }

        /// <summary>
        /// Moves the object up along its local Y by the given amount, clearing the static flag only
        /// for the move.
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
    }
}
