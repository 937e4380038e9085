/*
 * Serializable lookup tables: each named table is a TypeMapping that holds a type string and a map
 * from string keys to string arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Data.Converters.OverpassDataConverters
{
    [Serializable]
    public class OsmDataMapping
    {
        public Dictionary<string, TypeMapping> Tables;
    }

    [Serializable]
    public class TypeMapping
    {
        public string type;
        public Dictionary<string, string[]> Mapping;
    }
}
