/*
 * Turns Overpass query results, grouped under the keys amenities, barrierways, buildings,
 * landusages and roads, into one DataTile DTO. Each group gets a MappedConverter that builds one
 * DTO per OSM object by running a Fill method. These methods chain through shared helpers, from
 * ids to geometry to tags. The work runs synchronously, and the finished tile is wrapped in a
 * completed task.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.Converters.Extensions;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Serializers;
using OsmSharp.Complete;
using DataDTO = MapOperator.Runtime.Data.Dto.DataTile;
using BuildingDTO = MapOperator.Runtime.Data.Dto.OsmBuilding;
using RoadDTO = MapOperator.Runtime.Data.Dto.OsmRoad;
using AmenityDTO = MapOperator.Runtime.Data.Dto.OsmPoint;
using WayDTO = MapOperator.Runtime.Data.Dto.OsmWay;
using AreaDTO = MapOperator.Runtime.Data.Dto.OsmArea;

namespace MapOperator.Runtime.Data.Converters.OverpassDataConverters
{
    public class OverpassToDataTileConverter
    {
        public const string NAME_TAG = "name";

        public Task<DataDTO> Convert(Dictionary<string, OsmMappedData> data, CancellationToken cancellationToken)
        {
            // Each key must be present; a missing one makes the indexer throw
            // KeyNotFoundException.
            var amenityConverter = new MappedConverter(data["amenities"]);
            var barrierWayConvert = new MappedConverter(data["barrierways"]);
            var buildingConverter = new MappedConverter(data["buildings"]);
            var landusagesConverter = new MappedConverter(data["landusages"]);
            var roadConverter = new MappedConverter(data["roads"]);

            DataDTO dataDTO = new DataDTO
            {
                Points = amenityConverter.Convert<AmenityDTO>(amenityConverter.FillAmenity, () => new AmenityDTO(), cancellationToken),
                Ways = barrierWayConvert.Convert<WayDTO>(barrierWayConvert.FillWays, () => new WayDTO(), cancellationToken),
                Buildings = buildingConverter.Convert<BuildingDTO>(buildingConverter.FillTaggedGeometryObject, () => new BuildingDTO(), cancellationToken),
                Areas = landusagesConverter.Convert<AreaDTO>(landusagesConverter.FillLandusage, () => new AreaDTO(), cancellationToken),
                Roads = roadConverter.Convert<RoadDTO>(roadConverter.FillRoad, () => new RoadDTO(), cancellationToken),
                IsValid = true
            };
            // All conversion has already happened on the calling thread, so the task is returned
            // already completed.
            return Task.FromResult(dataDTO);
        }

        public class MappedConverter
        {
            private readonly OsmMappedData _mappedData;
            /// <summary>
            /// Created once per converter and shared by every FillLandusage call.
            /// </summary>
            private readonly IdentityMapper _identityMapper;

            public MappedConverter(OsmMappedData mappedData)
            {
                _mappedData = mappedData;
                _identityMapper = new IdentityMapper();
            }

            /// <summary>
            /// The constructor callback gives a fresh DTO for each object, which fillFunction then
            /// fills in. The token is checked once, after the whole group is filled, so a cancel
            /// takes effect only between groups.
            /// </summary>
            public T[] Convert<T>(System.Action<ICompleteOsmGeo, T> fillFunction, System.Func<T> constructor, CancellationToken cancellationToken)
            {
                List<T> dtos = new List<T>();

                foreach (var osmGeo in _mappedData.Data)
                {
                    var dto = constructor();
                    fillFunction.Invoke(osmGeo, dto);
                    dtos.Add(dto);
                }

                cancellationToken.ThrowIfCancellationRequested();

                return dtos.ToArray();
            }

            public void FillOsmObject(ICompleteOsmGeo osmGeo, Dto.OsmObject dtoObject)
            {
                // The single OSM id is written to both ID and OsmId.
                dtoObject.ID = dtoObject.OsmId = osmGeo.Id;
            }

            public void FillPointObject(ICompleteOsmGeo osmGeo, Dto.OsmPoint dto)
            {
                FillOsmObject(osmGeo, dto);
                dto.Point = OverpassGeometryConventer.CompleteOsmGeoToGeoMeterCoordinates(osmGeo);
            }

            public void FillGeometryObject(ICompleteOsmGeo osmGeo, Dto.OsmWay dtoObject)
            {
                FillOsmObject(osmGeo, dtoObject);
                dtoObject.Geometry = OverpassGeometryConventer.CompleteOsmGeoToOsmGeometries(osmGeo).ToArray();
            }

            /// <summary>
            /// Building and way DTOs take this path: ids, then geometry, then tags from the OSM
            /// object.
            /// </summary>
            public void FillTaggedGeometryObject(ICompleteOsmGeo osmGeo, Dto.OsmWay dtoObject)
            {
                FillGeometryObject(osmGeo, dtoObject);
                dtoObject.Tags = osmGeo.Tags.ToDictionary();
            }

            public void FillWays(ICompleteOsmGeo osmGeo, Dto.OsmWay dtoObject)
            {
                FillTaggedGeometryObject(osmGeo, dtoObject);
            }

            public void FillLandusage(ICompleteOsmGeo osmGeo, Dto.OsmArea dto)
            {
                FillTaggedGeometryObject(osmGeo, dto);

                // Area is the sum over all geometries of each polygon's surface without holes,
                // with each polygon built using the identity mapper. For example, geometries of
                // 120 and 30 give 150.
                dto.Area = dto.Geometry.Sum(g => g.ToPolygon(_identityMapper, 0, true).SurfaceWithoutHoles);
            }

            public void FillAmenity(ICompleteOsmGeo osmGeo, Dto.OsmPoint dto)
            {
                // Amenities are points: ids and a single coordinate, then tags.
                FillPointObject(osmGeo, dto);
                dto.Tags = osmGeo.Tags.ToDictionary();
            }

            public void FillRoad(ICompleteOsmGeo osmGeo, Dto.OsmRoad dtoObject)
            {
                FillGeometryObject(osmGeo, dtoObject);
                // Only ways get tags; any other geo type leaves Tags as the new DTO left it.
                if (osmGeo is CompleteWay completeWay)
                {
                    dtoObject.Tags = completeWay.Tags.ToDictionary();
                }
            }

            /// <summary>
            /// Looks up the mapping string for an id and returns an empty string when the id is not
            /// in MappedObjects.
            /// </summary>
            public string GetMappingValue(long id)
            {
                if (_mappedData.MappedObjects.ContainsKey(id))
                {
                    return _mappedData.MappedObjects[id];
                }

                return string.Empty;
            }
        }
    }
}
