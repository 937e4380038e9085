/*
 * Lists the map object types and elevation strategies for terrain offset as plain strings. Both
 * lists start empty and are returned by reference, so callers can modify them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class TerrainOffsetConfig : GeneratorConfig
    {
        public List<string> MapObjectTypes => mapObjectTypes;

        public List<string> ElevationStrategies => elevationStrategies;

        [SerializeField]
        private List<string> mapObjectTypes = new List<string>();
        [SerializeField]
        private List<string> elevationStrategies = new List<string>();
    }
}
