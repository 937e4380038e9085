/*
 * Base asset for land spawners: it pairs a list of OSM tags with a Spawn method, and LandsConfig
 * uses the tags to choose a spawner.
 */
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Lands
{
    public abstract class LandSpawner : ScriptableObject
    {
        [SerializeField]
        private OsmTag[] landTags;
        public abstract GameObject Spawn(LandData data);

        public OsmTag[] LandTags
            => landTags;
    }
}
