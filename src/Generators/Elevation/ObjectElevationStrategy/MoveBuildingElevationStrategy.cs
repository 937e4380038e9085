/*
 * Places buildings on the terrain. Each building is sampled at its foundation corners and raised
 * by the lowest height found. Its roofs and entrances are moved by the same amount, since they are
 * translated separately from the building's GameObject. A second routine raises the building as
 * well and pushes the terrain grid up along the foundation outline, blending the cells around it.
 */
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    public class MoveBuildingElevationStrategy : IObjectElevationStrategy
    {
        /// <summary>
        /// Only Building objects are handled; anything else is logged as an error and left in
        /// place. Corners without elevation data are skipped, and if none has data the building is
        /// not moved. Example: corners at 12, 15 and 14 raise it by 12, so on a slope the
        /// foundation sits at its lowest corner.
        /// </summary>
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (mapObject is not Building building)
            {
                Debug.LogError($"Map object: {mapObject} is not derived from building in MoveBuildingElevationStrategy");
                return;
            }

            float? maxElevation = default;
            float? minElevation = default;
            foreach (Vector2 buildingCorner in building.Data.UnitySpacePosition.FoundationPolygon.Nodes)
            {
                if (elevation.GetElevationForPoint(buildingCorner.ToVector3XZ(), out float height))
                {
                    if (maxElevation == null || height > maxElevation)
                    {
                        maxElevation = height;
                    }

                    if (minElevation == null || height < minElevation)
                    {
                        minElevation = height;
                    }
                }
            }

            if (minElevation != null)
            {
                MoveBuildingUp(building, minElevation.Value);
            }
        }

        /// <summary>
        /// Raises the building, then writes the height into the elevation matrix along every
        /// foundation edge, including the closing edge from the last corner back to the first. The
        /// height is first divided by MaxHeight, because matrix values are compared and written in
        /// that scale.
        /// </summary>
        private void MoveTerrainUp(Building mapObject, MergedElevationGenerator elevation, Building building, float newHeight)
        {
            MoveBuildingUp(mapObject, newHeight);
            newHeight /= elevation.MaxHeight;
            List<Vector2> borders = building.Data.UnitySpacePosition.FoundationPolygon.Nodes;

            for (int i = 0; i < borders.Count; i++)
            {
                int nextPointIndex = i < borders.Count - 1
                    ? i + 1
                    : 0;
                foreach (Vector2Int point in elevation.GridLineFromWorldPos(new Vector3(borders[i].x, 0, borders[i].y), new Vector3(borders[nextPointIndex].x, 0, borders[nextPointIndex].y)))
                {
                    // Grid points come back with x and y swapped against the matrix's index order,
                    // so the matrix is effectively indexed as [point.x, point.y].
                    Vector2Int reversedPoint = new(point.y, point.x);

                    if (elevation.ElevationMatrix[reversedPoint.y, reversedPoint.x] < newHeight)
                    {
                        elevation.ElevationMatrix[reversedPoint.y, reversedPoint.x] = newHeight;
                    }
                    // A 5 by 5 patch around each outline cell is blended toward the height
                    // wherever it is lower. Cells within Manhattan distance 2 keep 33% of their
                    // old value and farther ones keep 66%. Example: an old 0.2 and a new 0.5 at
                    // offset (1, 1) give 0.2 * 0.33 + 0.5 * 0.67 = 0.401.
                    for (int dx = -2; dx <= 2; dx++)
                    {
                        for (int dy = -2; dy <= 2; dy++)
                        {
                            try
                            {
                                if (elevation.ElevationMatrix[reversedPoint.y + dy, reversedPoint.x + dx] < newHeight)
                                {
                                    float ratio = Mathf.Abs(dy) + Mathf.Abs(dx) > 2 ? 0.66f : 0.33f;
                                    elevation.ElevationMatrix[reversedPoint.y + dy, reversedPoint.x + dx] =
                                        elevation.ElevationMatrix[reversedPoint.y + dy, reversedPoint.x + dx] * ratio +
                                        newHeight * (1 - ratio);
                                }
                            }
                            catch (System.IndexOutOfRangeException exception)
                            {
                                // An offset that falls outside the matrix throws and is logged as
                                // a warning; that cell is skipped and the loop goes on.
                                Debug.LogWarning(exception);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the static flag for the move and sets it again afterwards; objects that were not
        /// static stay non-static. Translate moves along the object's local Y axis.
        /// </summary>
        public void MoveBuildingUp(Building mapObject, float elevation)
        {
            bool isBuildingStatic = false;
            if (mapObject.GameObject.isStatic)
            {
                isBuildingStatic = true;
                mapObject.GameObject.isStatic = false;
            }

            mapObject.GameObject.transform.Translate(new Vector3(0, elevation, 0));
            if (isBuildingStatic)
            {
                mapObject.GameObject.isStatic = true;
            }
            MoveRoofs(mapObject, elevation);
            MoveEntrances(mapObject, elevation);
        }

        public void MoveRoofs(Building mapObject, float elevation)
        {
            foreach (RoofElement roofElement in mapObject.RoofElements)
            {
                roofElement.Translate(new Vector3(0, elevation, 0));
            }
        }

        public void MoveEntrances(Building mapObject, float elevation)
        {
            foreach (Entrance entrance in mapObject.Entrances)
            {
                entrance.Translate(new Vector3(0, elevation, 0));
            }
        }
    }
}
