/*
 * Serializable generator config holding two settings for the map editor: a cache config and a tile
 * provider config.
 */
using System;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Tiles;

namespace MapOperator.Runtime.MapEditor
{
    [Serializable]
    public class MapEditorConfig : GeneratorConfig
    {
        public CacheConfig cacheConfig;
        public TileProviderConfig baseDataProvider;
    }
}
