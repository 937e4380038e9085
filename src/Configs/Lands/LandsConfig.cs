/*
 * Holds land generation settings and picks a custom spawner for a land from the land's OSM tags.
 */
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Lands
{
    public class LandsConfig : MapObjectsGeneratorConfig
    {
        [SerializeField]
        private Meter simplificationTolerance = new Meter(1f);
        [SerializeField]
        private LandSpawner[] customSpawners;

        public Meter SimplificationTolerance => simplificationTolerance;

        /// <summary>
        /// Checks spawners in array order and, within each, their tags in order. It returns the
        /// first spawner that has any tag present on the land. If there are no custom spawners or
        /// nothing matches, it returns null.
        /// </summary>
        public LandSpawner GetSpawnerForLand(LandData landData)
        {
            if (customSpawners == null)
                return null;
            foreach (var spawner in customSpawners)
            {
                foreach (var osmTag in spawner.LandTags)
                {
                    if (landData.Tags.ContainsOsmTag(osmTag))
                    {
                        return spawner;
                    }
                }
            }
            return null;
        }
    }
}
