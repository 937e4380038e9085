/*
 * Lifts EasyRoads roads onto the terrain along a smooth profile. Only the heights at each road's
 * first and last marker are sampled, and every marker's Y is raised by a curve between them,
 * driven by the distance travelled along the road in XZ. Objects of other types are ignored.
 */
using EasyRoads3Dv3;
using JetBrains.Annotations;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Math;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    [UsedImplicitly]
    public class EasyRoadsElevationStrategy : IObjectElevationStrategy
    {
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (mapObject is EasyRoadsMesh easyRoadsMesh)
            {
                ElevateRoadsPoints(easyRoadsMesh.RoadNetwork, elevation);
            }
        }

        public void ElevateRoadsPoints(ERRoadNetwork roadNetwork, MergedElevationGenerator elevation)
        {
            foreach (var road in roadNetwork.GetRoads())
            {
                ElevateRoadPoints(road, elevation);
            }
        }

        /// <summary>
        /// Changes heights only when both ends lie on the map; otherwise the markers are written
        /// back unchanged. At least one marker is needed.
        /// </summary>
        public void ElevateRoadPoints(ERRoad road, MergedElevationGenerator elevation)
        {
            var roadMarkers = road.GetMarkerPositions();

            bool hasStartHeight = elevation.GetElevationForPoint(roadMarkers[0], out float h0);
            bool hasEndHeight = elevation.GetElevationForPoint(roadMarkers[roadMarkers.Length - 1], out float h1);

            if (hasStartHeight && hasEndHeight)
            {
                var distance = GetRoadDistance(roadMarkers);

                // The profile lives in a local plane where X is distance along the road and Y is
                // height.
                var startPoint = new Vector3(0, h0, 0);
                var endPoint = new Vector3(distance, h1, 0);
                var elongationVec = new Vector3(0, -distance * 10, 0);

                // Heights are added to the markers' existing Y, not assigned.
                roadMarkers[0] += new Vector3(0, h0, 0);

                float rd = 0.0f;
                for (int i = 1; i < roadMarkers.Length; i++)
                {
                    // rd is the XZ length covered so far, so rd / distance reaches 1 at the last
                    // marker; markers at 0, 50 and 100 m give fractions 0.5 and 1 for the second
                    // and third.
                    rd += (roadMarkers[i - 1].ToVector2XZ() - roadMarkers[i].ToVector2XZ()).magnitude;

                    var lerpResult = Vector3Utils.RelativeSlerp(startPoint,
                        endPoint,
                        elongationVec,
                        rd / distance);

                    roadMarkers[i] += new Vector3(0, lerpResult.y, 0);
                }
            }

            road.SetMarkerPositions(roadMarkers, true);
        }

        /// <summary>
        /// Highest sampled height among markers on the map; 0 when none are on the map or every
        /// height is below 0.
        /// </summary>
        public float GetMaxHeight(Vector3[] markers, MergedElevationGenerator elevation)
        {
            float maxHeight = 0.0f;

            for (int i = 0; i < markers.Length; i++)
            {
                if (elevation.GetElevationForPoint(markers[i], out float height))
                {
                    if (height > maxHeight)
                    {
                        maxHeight = height;
                    }
                }
            }

            return maxHeight;
        }
        
        private float GetRoadDistance(Vector3[] markers)
        {
            float d = 0;
            for (int i = 0; i < markers.Length - 1; i++)
            {
                d += (markers[i].ToVector2XZ() - markers[i + 1].ToVector2XZ()).magnitude;
            }

            return d;
        }
    }
}
