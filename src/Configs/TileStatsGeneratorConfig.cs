/*
 * Carries only the cache configuration for tile statistics generation, set in the inspector.
 */
using MapOperator.Runtime.Data.ConvertedData;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class TileStatsGeneratorConfig : GeneratorConfig
    {
        [SerializeField] private CacheConfig _cacheConfig;
        public CacheConfig CacheConfig => _cacheConfig;
    }
}
