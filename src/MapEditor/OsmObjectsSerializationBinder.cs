using System;
using System.Reflection;
using MapOperator.Runtime.Data.Dto;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace MapOperator.Runtime.MapEditor
{
    public class OsmObjectsSerializationBinder : ISerializationBinder
    {
        public Type BindToType(string assemblyName, string typeName)
        {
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

            Debug.LogError($"Type {typeName} in assembly {assemblyName}, is not supported by {nameof(OsmObjectsSerializationBinder)}");

            var loadAssembly = Assembly.Load(assemblyName);
            var type = loadAssembly.GetType(typeName);
            return type;
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = serializedType.Assembly.FullName;
            typeName = serializedType.FullName;
        }
    }
}
