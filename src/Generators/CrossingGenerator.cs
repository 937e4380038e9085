/*
 * Places a crossing prefab near each end of suitable roads. Roads come from the roads data
 * generator and are filtered by road type, junction tags, bridge or tunnel status and length. At
 * each end, the point lies a fixed distance along the end segment and is kept only when the road
 * graph's segment tree shows no other road near it. Crossings are created with
 * GameObject.Instantiate under a "Crossings" child.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class CrossingGenerator : Generator
    {
        private readonly RoadsDetailsConfig _config;

        /// <summary>
        /// GameObject.Instantiate is a Unity API call, which Unity restricts to the main thread.
        /// </summary>
        protected override bool RunOnMainThread => true;
        private readonly float _minLength;
        private readonly float _distanceFromIntersection;
        [GeneratorInject(false)] private readonly NavigationConfig _navigationConfig;
        [GeneratorInject(false)] private readonly RoadsGraphGenerator _roadsGraphGenerator;
        private readonly RoadsDataGenerator _roadsDataGenerator;
        private readonly Transform _crossingParent;

        public CrossingGenerator(RoadsDataGenerator roadsDataGenerator, RoadsDetailsConfig config,
            IPositionMapper positionMapper, MapObjectsHolder mapObjectsHolder)
        {
            _roadsDataGenerator = roadsDataGenerator;
            _config = config;
            // Roads of 4 m or less get no crossings at all.
            _minLength = positionMapper.MetricUnits.MeterToWorldUnits((Meter)4f);
            _distanceFromIntersection = positionMapper.MetricUnits.MeterToWorldUnits(config.crossingDistanceFromIntersection);
            _crossingParent = mapObjectsHolder.GetChild("Crossings");
        }


        protected override Task GenerateAsync(CancellationToken token)
        {
            Vector3 altitude = new(0, _config.altitude, 0);
            foreach (RoadData road in _roadsDataGenerator.GetResult())
                CreateCrossings(road, altitude);
            return Task.CompletedTask;
        }

        private readonly OsmTag _roundAboutTag = new("junction", "roundabout");
        private readonly OsmTag _circular = new("junction", "circular");
        
        private void CreateCrossings(RoadData roadData, Vector3 altitude)
        {
            if (!_navigationConfig.roadsConfig.ValidRoadType(roadData)) return;
            // Roundabouts, circular junctions, bridges and tunnels are skipped.
            if (roadData.Tags.ContainsOsmTag(_roundAboutTag) || roadData.Tags.ContainsOsmTag(_circular))
                return;
            if (roadData.IsBridge || roadData.IsTunnel) return;
            if (roadData.Length <= _minLength) return;

            // At each end the direction points toward the neighbouring point, so both crossings
            // are offset into the road rather than past its end.
            Vector3 nodePosition = roadData.Positions[0];
            Vector3 direction = roadData.Positions[1] - nodePosition;

            CreateCrossing(nodePosition, roadData, altitude, direction);

            nodePosition = roadData.Positions[roadData.Positions.Count - 1];
            direction = roadData.Positions[roadData.Positions.Count - 2] - nodePosition;

            CreateCrossing(nodePosition, roadData, altitude, direction);
        }

        private void CreateCrossing(Vector3 nodePosition, RoadData roadData, Vector3 altitude, Vector3 direction)
        {
            // The end segment must be longer than the offset, which keeps the crossing on that
            // segment. Example: an offset of 5 needs a squared length above 25.
            if (direction.sqrMagnitude <= _distanceFromIntersection * _distanceFromIntersection) return;
            Vector3 position = nodePosition + direction.normalized * _distanceFromIntersection;

            RTree<RoadSegment> roadSegmentsTree = _roadsGraphGenerator.RoadGraph.RoadSegmentsTree;
            IReadOnlyList<RoadSegment> nearbyRoads =
                roadSegmentsTree.Search(position.ToVector2XZ().FromPosition(8));
            
            // Any other road's segment near the point cancels the crossing, so crossings are not
            // placed where roads meet.
            if (!OnlyOneRoad(nearbyRoads, roadData)) return;
            
            // The altitude is added only after the search, which uses XZ alone.
            position += altitude;
            // Only the orientation of the direction is used; at the far end it points back along
            // the road.
            Quaternion rotation = Quaternion.LookRotation(direction);
            
            CreateCrossing(position, rotation);
        }

        /// <summary>
        /// An empty result also counts as only one road.
        /// </summary>
        private static bool OnlyOneRoad(IReadOnlyList<RoadSegment> nearbyRoads, RoadData roadData)
        {
            foreach (RoadSegment roadSegment in nearbyRoads)
                if (!roadSegment.RoadData.Equals(roadData))
                    return false;
            return true;
        }

        private void CreateCrossing(Vector3 position, Quaternion rotation)
        {
            GameObject newCrossing = GameObject.Instantiate(_config.CrossingPrefab, position, rotation,_crossingParent);
            newCrossing.name = "Crossing";
        }
    }
}
