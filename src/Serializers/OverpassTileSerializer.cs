/*
 * Turns Overpass OSM XML into a DataTile. The constructor parses a JSON mapping of named tables,
 * each giving a geometry type and tag rules. ReadOsmObjects reads the XML once per table and keeps
 * objects of the table's OSM types whose tags match a rule. It completes ways and relations with
 * their members and returns each table's matches with the tag value that matched. Deserialize
 * hands those tables to OverpassToDataTileConverter, and Serialize is not supported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.Converters.OverpassDataConverters;
using MapOperator.Runtime.Data.Dto;
using Newtonsoft.Json;
using OsmSharp;
using OsmSharp.Complete;
using OsmSharp.Streams;
using OsmSharp.Streams.Complete;

namespace MapOperator.Runtime.Serializers
{
    public class OverpassTileSerializer : IDataTileSerializer
    {
        /// <summary>
        /// When a mapping lists this as an allowed value, any value of that tag key matches.
        /// </summary>
        public const string ANY_VALUE = "__any__";

        private readonly OsmDataMapping _mapping;

        public OverpassTileSerializer(string mapping)
        {
            // The mapping is parsed once, and every Deserialize call shares it.
            _mapping = JsonConvert.DeserializeObject<OsmDataMapping>(mapping);
        }

        public async Task<DataTile> Deserialize(byte[] data, CancellationToken cancellationToken)
        {
            var osmObjects = await ReadOsmObjects(data, cancellationToken);
            var tileConverter = new OverpassToDataTileConverter();
            return await tileConverter.Convert(osmObjects, cancellationToken);
        }

        /// <summary>
        /// OSM XML is only read: data tiles are cached in the MessagePack or JSON form.
        /// </summary>
        public Task Serialize(DataTile obj, string path, CancellationToken cancellationToken) =>
            throw new NotSupportedException("OverpassTileSerializer only reads OSM XML");

        public Task<Dictionary<string, OsmMappedData>> ReadOsmObjects(byte[] data, CancellationToken cancellationToken)
        {
            var readTables = new Dictionary<string, OsmMappedData>();
            using (var stream = new MemoryStream(data))
            using (var source = new XmlOsmStreamSource(stream))
            {
                // The same source is enumerated once per table, in the mapping's table order.
                foreach (var typemapping in _mapping.Tables)
                {
                    readTables.Add(typemapping.Key, GetMappedOsmObjects(typemapping.Value, source));
                    // Cancellation is checked between tables, not during a single table's scan.
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            return Task.FromResult(readTables);
        }

        public OsmMappedData GetMappedOsmObjects(TypeMapping typeMapping, OsmStreamSource source)
        {
            var mappedGeoTypes = GetValidGeoTypes(typeMapping.type);
            var mappedObjects = new Dictionary<long, string>();
            // Because of the trailing "|| true", every element passes the filter, so the geometry
            // that ways and relations reference stays available to ToComplete. The left-hand side
            // runs only so that CheckTags can record matching ids, and it is skipped for ids
            // already recorded.
            var completedSource = source.Where(osmGeo =>
                                            mappedGeoTypes.Contains(osmGeo.Type) &&
                                            !mappedObjects.ContainsKey(osmGeo.Id.Value) &&
                                            CheckTags(osmGeo, typeMapping.Mapping, mappedObjects) ||
                                            true)
                                   .ToList()
                                   .ToComplete();
            // OsmMappedData keeps only completed objects whose id was recorded by CheckTags, so
            // unmatched geometry is dropped after completion. Objects of other types are dropped
            // first, since nodes, ways and relations number their ids separately.
            var mappedData = new OsmMappedData(completedSource.Where(c => mappedGeoTypes.Contains(c.Type)).ToArray(), mappedObjects);
            completedSource.Dispose();
            return mappedData;
        }

        public List<OsmGeoType> GetValidGeoTypes(string mappedType)
        {
            var result = new List<OsmGeoType>();
            // "point" maps to nodes, "linestring" to ways, and "polygon" to ways and relations;
            // any other type gives an empty list, so that table matches nothing.
            switch (mappedType)
            {
                case "point":
                    result.Add(OsmGeoType.Node);
                    break;
                case "linestring":
                    result.Add(OsmGeoType.Way);
                    break;
                case "polygon":
                    result.Add(OsmGeoType.Way);
                    result.Add(OsmGeoType.Relation);
                    break;
            }

            return result;
        }

        public bool CheckTags(OsmGeo osmGeo, Dictionary<string, string[]> mappings, Dictionary<long, string> mappedObjects)
        {
            // Objects without tags never match.
            if (osmGeo.Tags == null || osmGeo.Tags.Count == 0)
            {
                return false;
            }

            // Rules are tried in dictionary order and the first matching key wins. For example, an
            // object tagged both highway and building records the value of whichever rule comes
            // first.
            foreach (var mapping in mappings)
            {
                if (osmGeo.Tags.ContainsKey(mapping.Key) &&
                    (mapping.Value.Contains(ANY_VALUE) || mapping.Value.Contains(osmGeo.Tags[mapping.Key])))
                {
                    // An object without an id can still match but is not recorded, so
                    // OsmMappedData later drops it.
                    if (osmGeo.Id != null)
                    {
                        mappedObjects.Add(osmGeo.Id.Value, osmGeo.Tags[mapping.Key]);
                    }

                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Pairs completed OSM objects with the tag value that mapped each one, keyed by id.
    /// </summary>
    public class OsmMappedData
    {
        public readonly ICompleteOsmGeo[] Data;

        public readonly Dictionary<long, string> MappedObjects;

        public OsmMappedData(ICompleteOsmGeo[] data, Dictionary<long, string> mappedObjects)
        {
            // Keeps only objects whose id was recorded, dropping those that were completed only as
            // members of others.
            Data = data.Where(d => mappedObjects.ContainsKey(d.Id)).ToArray();
            MappedObjects = mappedObjects;
        }
    }
}
