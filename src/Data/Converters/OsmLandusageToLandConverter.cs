/*
 * Expands one OSM land-use area into one LandData per geometry. Each geometry is mapped into Unity
 * space and simplified with the configured tolerance, and each result carries the whole area's
 * ids, tags and Area value.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Configs.Lands;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Geography.PositionMappers;

namespace MapOperator.Runtime.Data.Converters
{
    public class OsmLandusageToLandConverter
    {
        private readonly IPositionMapper _positionMapper;
        private readonly LandsConfig _config;
        
        public OsmLandusageToLandConverter(IPositionMapper positionMapper, LandsConfig config)
        {
            _positionMapper = positionMapper;
            _config = config;
        }
        
        /// <summary>
        /// This is an iterator, so no work is done until the sequence is enumerated, including the
        /// tolerance conversion. Enumerating twice maps the geometries again, and an area with no
        /// geometries yields nothing.
        /// </summary>
        public IEnumerable<LandData> Convert(OsmArea osm)
        {
            // The tolerance is configured in meters and is converted to world units once per
            // enumeration.
            float tolerance = _positionMapper.MetricUnits.MeterToWorldUnits(_config.SimplificationTolerance);
            foreach (var geometry in osm.Geometry)
            {
                UnitySpacePosition worldPolygon = geometry.ToUnityObjectData(_positionMapper, tolerance, true);
                yield return new LandData(osm.OsmId, osm.ID, osm.Tags, osm.Area, worldPolygon);
            }
        }
    }
}
