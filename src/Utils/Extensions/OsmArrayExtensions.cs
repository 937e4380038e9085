using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Data.Dto;

// In the Data namespace because its callers (the map editor) import Data and Data.Dto only.
namespace MapOperator.Runtime.Data
{
    /// <summary>
    /// Converts a data tile's OSM arrays to dictionaries keyed by ID for editing, and back.
    /// </summary>
    public static class OsmArrayExtensions
    {
        /// <summary>
        /// A null array gives an empty dictionary; on a repeated ID the later object wins.
        /// </summary>
        public static Dictionary<long, T> ConvertToDictionary<T>(this T[] osmObjects) where T : OsmObject
        {
            var result = new Dictionary<long, T>();
            if (osmObjects == null) return result;

            foreach (T osmObject in osmObjects)
            {
                result[osmObject.ID] = osmObject;
            }

            return result;
        }

        /// <summary>
        /// Values in the dictionary's enumeration order.
        /// </summary>
        public static T[] ConvertToArray<T>(this Dictionary<long, T> osmObjects) where T : OsmObject
        {
            return osmObjects.Values.ToArray();
        }
    }
}
