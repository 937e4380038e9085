/*
 * Turns an OSM point into PoiData: only the coordinate goes through the injected position mapper
 * into Unity world space, while OsmId, ID and tags are passed on unchanged.
 */
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using UnityEngine;

namespace MapOperator.Runtime.Data.Converters
{
    public class OsmAmenityToPoiConverter: IOsmObjectConverter<OsmPoint, PoiData>
    {
        private readonly IPositionMapper _positionMapper;
        
        public OsmAmenityToPoiConverter(IPositionMapper positionMapper)
        {
            _positionMapper = positionMapper;
        }
        
        public PoiData Convert(OsmPoint osmPoint)
        {
            // The resulting position depends entirely on the mapper's origin and scale, so points
            // converted with different mappers will not line up.
            Vector3 position = _positionMapper.ToUnitySpace(osmPoint.Point);
            return new PoiData(osmPoint.OsmId, osmPoint.ID, position, osmPoint.Tags);
        }
    }
}
