/*
 * Builds BarrierData from an OSM way by mapping its first geometry into Unity space and turning
 * its height, read in meters, into world units with the mapper's metric units.
 */
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Metrics;

namespace MapOperator.Runtime.Data.Converters
{
    public class OsmBarrierWayToBarrierConverter: IOsmObjectConverter<OsmWay, BarrierData>
    {
        private readonly IPositionMapper _positionMapper;
        
        public OsmBarrierWayToBarrierConverter(IPositionMapper positionMapper)
        {
            _positionMapper = positionMapper;
        }
        
        public BarrierData Convert(OsmWay osm)
        {
            // Only Geometry[0] is used, so an empty geometry list throws here. The tolerance is 0,
            // where the land and building converters pass a configured one.
            var position = osm.Geometry[0].ToUnityObjectData(_positionMapper, 0, true);
            
            // The success flag is not checked, so a way without a usable height goes on with
            // whatever value TryGetHeight leaves in height.
            osm.TryGetHeight(out Meter height);
            
            return new BarrierData(osm.OsmId, osm.ID, osm.Tags, position, height.AsWorldUnits(_positionMapper.MetricUnits));
        }
    }
}
