using System.Collections.Generic;
using MapOperator.Runtime.Data.Dto;
using static MapOperator.Runtime.Configs.NavigationConfig;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Data.Converters
{
    public class OsmRoadConverter: IOsmObjectConverter<OsmRoad, RoadData>
    {
        private readonly IPositionMapper _positionMapper;
        private readonly RoadsConfig _roadsConfig;
        
        public OsmRoadConverter(RoadsConfig roadsConfig, IPositionMapper positionMapper)
        {
            _roadsConfig = roadsConfig;
            _positionMapper = positionMapper;
        }
        
        /// <summary>
        /// Lane counts, tunnel, bridge and layer come only from tags. A missing or unparsable tag
        /// gives 0 or false.
        /// </summary>
        public RoadData Convert(OsmRoad osm)
        {
            var worldDates = RoadWorldPosition(osm);
            bool isOneWay = IsOneWay(osm);
            int forwardLanes = GetForwardLanes(osm, isOneWay);
            int backwardLanes = GetBackwardLanes(osm);
            float costMultiplier = _roadsConfig.GetCostModifier(osm);
            bool isTunnel = IsTunnel(osm);
            bool isBridge = IsBridge(osm);
            int layer = GetLayer(osm);

            RoadData.ConvertedOsmRoadData roadData = new RoadData.ConvertedOsmRoadData(forwardLanes, backwardLanes, isOneWay, isTunnel, isBridge, layer);
            
            return new RoadData(osm, worldDates, roadData, costMultiplier, _positionMapper, _roadsConfig.Thickness);
        }

        private int GetLayer(OsmRoad osm)
        {
            osm.TryGetOsmValue("layer", int.TryParse, out int result);
            return result;
        }

        private bool IsBridge(OsmRoad osm)
        {
            // Any bridge tag counts, even "bridge=no".
            return osm.Tags.ContainsKey("bridge");
        }

        private bool IsTunnel(OsmRoad osm)
        {
            if (osm.Tags.TryGetValue("tunnel", out string value))
            {
                // "avalanche_protector" is compared case-sensitively, unlike the other two values.
                return value.Equals("yes", System.StringComparison.OrdinalIgnoreCase) ||
                       value.Equals("building_passage", System.StringComparison.OrdinalIgnoreCase) || 
                       value.Equals("avalanche_protector");
            }

            return false;
        }

        private bool IsOneWay(OsmRoad osm)
        {
            if (osm.Tags.TryGetValue("oneway", out string value))
            {
                // Only "yes" counts, so "oneway=-1" or "true" is treated as two-way.
                return value.Equals("yes", System.StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }

        private int GetForwardLanes(OsmRoad osm, bool isOneWay)
        {
            int fromLanes = 0;
            int onlyForward = 0;
            osm.TryGetOsmValue("lanes", int.TryParse, out fromLanes);
            osm.TryGetOsmValue("lanes:forward", int.TryParse, out onlyForward);

            // A one-way road takes the total "lanes" first. For example, lanes=3 and
            // lanes:forward=2 gives 3. A two-way road uses only lanes:forward and ignores lanes.
            if (isOneWay)
            {
                return fromLanes > 0 ? fromLanes : onlyForward;
            }
            else
            {
                return onlyForward;
            }
        }

        private int GetBackwardLanes(OsmRoad osm)
        {
            osm.TryGetOsmValue("lanes:backward", int.TryParse, out int toLanes);

            return toLanes;
        }

        private List<Vector3> RoadWorldPosition(OsmRoad road)
        {
            // Only the outer ring of the first geometry becomes the road line, and it is flattened
            // to the XZ plane.
            var worldPositions = road.Geometry[0].Polygon.ConvertToUnitySpace(_positionMapper);
            return worldPositions.ToVectors3XZ();
        }
    }
}
