/*
 * Converts an OSM road into RoadData. The outline of the first geometry becomes a list of world
 * points, and the oneway, lanes, tunnel, bridge and layer tags are read into a
 * ConvertedOsmRoadData record. The config supplies the cost multiplier and the thickness. Lane
 * counts are worked out forward first and backward second, because the backward count falls back
 * on what the forward count left over.
 */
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
        
        public RoadData Convert(OsmRoad osm)
        {
            // The points come in drawing order; with the reversal just below, the list runs in the
            // travel direction for every one-way road.
            var worldPositions = RoadWorldPosition(osm);
            bool isOneWay = IsOneWay(osm);
            // "oneway=-1": one-way against the drawing direction, so the road runs the other way.
            if (isOneWay && osm.Tags["oneway"] == "-1")
                worldPositions.Reverse();
            int forwardLanes = GetForwardLanes(osm, isOneWay);
            // This needs the forward count that was just computed, so it must stay after
            // GetForwardLanes.
            int backwardLanes = GetBackwardLanes(osm, isOneWay, forwardLanes);
            float costMultiplier = _roadsConfig.GetCostModifier(osm);
            bool isTunnel = IsTunnel(osm);
            bool isBridge = IsBridge(osm);
            int layer = GetLayer(osm);

            RoadData.ConvertedOsmRoadData roadData = new RoadData.ConvertedOsmRoadData(forwardLanes, backwardLanes, isOneWay, isTunnel, isBridge, layer);
            
            return new RoadData(osm, worldPositions, roadData, costMultiplier, _positionMapper, _roadsConfig.Thickness);
        }

        private int GetLayer(OsmRoad osm)
        {
            // The success flag is ignored, so a missing or unparsable layer tag leaves result as
            // TryGetOsmValue set it.
            osm.TryGetOsmValue("layer", int.TryParse, out int result);
            return result;
        }

        private bool IsBridge(OsmRoad osm)
        {
            // Any bridge tag but "bridge=no" counts.
            return osm.Tags.TryGetValue("bridge", out string value) && value != "no";
        }

        private bool IsTunnel(OsmRoad osm)
        {
            // yes and building_passage match in any case, but avalanche_protector matches only in
            // exact lowercase. Any other value, such as no, means the road is not a tunnel.
            if (osm.Tags.TryGetValue("tunnel", out string value))
            {
                return value.Equals("yes", System.StringComparison.OrdinalIgnoreCase) ||
                       value.Equals("building_passage", System.StringComparison.OrdinalIgnoreCase) || 
                       value.Equals("avalanche_protector");
            }

            return false;
        }

        /// <summary>
        /// Case is ignored only for yes and true. A missing tag, no, or any other value gives a
        /// two-way road. -1 counts as one-way here so that Convert can reverse it.
        /// </summary>
        private bool IsOneWay(OsmRoad osm)
        {
            if (osm.Tags.TryGetValue("oneway", out string value))
            {
                // "yes", "true" and "1" run along the drawing direction, "-1" against it.
                return value.Equals("yes", System.StringComparison.OrdinalIgnoreCase) ||
                       value.Equals("true", System.StringComparison.OrdinalIgnoreCase) || value == "1" || value == "-1";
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
            // lanes:forward=2 gives 3. A two-way road takes lanes:forward, else the lanes of the
            // total that lanes:backward leaves, else half the total (rounded up).
            if (isOneWay)
            {
                return fromLanes > 0 ? fromLanes : onlyForward;
            }
            else
            {
                // Two-way examples: lanes=4 with lanes:backward=1 gives 3. lanes=3 with neither
                // direction tagged gives 3 - 3/2 = 2, because integer division rounds the backward
                // half down. lanes=2 with lanes:backward=3 is clamped to 0.
                osm.TryGetOsmValue("lanes:backward", int.TryParse, out int onlyBackward);
                return onlyForward > 0 ? onlyForward : Mathf.Max(fromLanes - (onlyBackward > 0 ? onlyBackward : fromLanes / 2), 0);
            }
        }

        private int GetBackwardLanes(OsmRoad osm, bool isOneWay, int forwardLanes)
        {
            // One-way roads keep lanes:backward exactly as parsed. For a two-way example, lanes=3
            // with 2 forward lanes and no lanes:backward gives 3 - 2 = 1.
            osm.TryGetOsmValue("lanes:backward", int.TryParse, out int toLanes);
            osm.TryGetOsmValue("lanes", int.TryParse, out int fromLanes);

            // A two-way road without lanes:backward takes the lanes of the total the forward ones leave.
            return toLanes > 0 || isOneWay ? toLanes : Mathf.Max(fromLanes - forwardLanes, 0);
        }

        private List<Vector3> RoadWorldPosition(OsmRoad road)
        {
            // Only the outer polygon of Geometry[0] is used; holes and further geometries are
            // dropped. The result is a List<Vector3> from ToVectors3XZ, which Convert may reverse
            // in place.
            var worldPositions = road.Geometry[0].Polygon.ConvertToUnitySpace(_positionMapper);
            return worldPositions.ToVectors3XZ();
        }
    }
}
