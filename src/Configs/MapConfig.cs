/*
 * Stores map-wide generation settings: the scale in meters per Unity unit (range 0 to 100, default
 * 1), the seed string, cache use with its cache config, and whether to instantiate after
 * generation.
 */
using System;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class MapConfig : GeneratorConfig
    {
        [SerializeField, Range(0, 100)]
        float _meterPerUnit = 1;

        [SerializeField] private CacheConfig localDataCache;
        public float MeterPerUnit => _meterPerUnit;
        [SerializeField]
        string seed = "¯\\_(ツ)_/¯";
        [SerializeField]
        private bool useCache;
        public string Seed => seed;
        public bool UseCache => useCache;
        public bool InstantiateAfterGeneration;
        public CacheConfig LocalDataCache => localDataCache;

        /// <summary>
        /// These two flags are not serialized, so they are never saved with the asset and read
        /// false after each load.
        /// </summary>
        [NonSerialized]
        public bool LoadMode;
        [NonSerialized]
        public bool SaveMode;
    }
}
