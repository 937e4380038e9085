using System;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Utils.Enums;

namespace MapOperator.Runtime.MapEditor
{
    [Serializable]
    public class MapEditorConfig : GeneratorConfig
    {
        public CacheConfig cacheConfig;
        public TileProviderConfig baseDataProvider;
    }
}
