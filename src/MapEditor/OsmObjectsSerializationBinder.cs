/*
 * Resolves type names read from edited tile JSON. Names containing any of several point, building,
 * area or way names map to OsmPoint, OsmBuilding, OsmArea or OsmWay, tested in that order. Any
 * other name must equal a KnownTypes entry once assembly names are stripped. An unmatched name
 * logs an error and returns null. BindToName writes the plain assembly full name and type full
 * name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Coordinates;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace MapOperator.Runtime.MapEditor
{
    public class OsmObjectsSerializationBinder : ISerializationBinder
    {
        /// <summary>
        /// The other types an edited tile file holds; no type outside these is loaded.
        /// </summary>
        private static readonly Type[] KnownTypes =
        {
            typeof(EditedTileData), typeof(GoogleGeoTileCoordinate), typeof(GeoMetersCoordinates),
            typeof(OsmObject), typeof(OsmRoad), typeof(OsmPolygon), typeof(OsmGeometry),
            typeof(Dictionary<long, OsmObject>), typeof(Dictionary<string, string>)
        };

        public Type BindToType(string assemblyName, string typeName)
        {
            // These are substring tests, so the names still match inside any namespace or generic
            // wrapper. OsmRoad is not covered here and resolves through KnownTypes.
            if (typeName.Contains("OsmPoint") || typeName.Contains("OsmAmenity") ||
                typeName.Contains("OsmPointObject"))
                return typeof(OsmPoint);

            if (typeName.Contains("OsmTaggedGeometryObject") || typeName.Contains("OsmBuilding"))
                return typeof(OsmBuilding);

            if (typeName.Contains("OsmArea") || typeName.Contains("OsmLandusage") ||
                typeName.Contains("OsmAreaObject"))
                return typeof(OsmArea);

            if (typeName.Contains("OsmWay") || typeName.Contains("OsmBarrierway") ||
                typeName.Contains("OsmGeometryObject"))
                return typeof(OsmWay);

            var type = KnownTypes.FirstOrDefault(t => WithoutAssemblies(t.FullName) == WithoutAssemblies(typeName));
            if (type == null)
                Debug.LogError($"Type {typeName} in assembly {assemblyName}, is not supported by {nameof(OsmObjectsSerializationBinder)}");

            return type;
        }

        //Generic arguments name their assemblies, which differ between runtimes (mscorlib, System.Private.CoreLib):
        private static string WithoutAssemblies(string typeName)
        {
            // Deletes each comma and everything after it up to the next bracket, on both sides of
            // the comparison. For example, Dictionary`2[[System.Int64, mscorlib],[System.String,
            // mscorlib]] becomes Dictionary`2[[System.Int64][System.String]].
            return Regex.Replace(typeName, @",[^\[\]]*", "");
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.FullName;
            typeName = serializedType.FullName;
        }
    }
}
