/*
 * Inspector asset that groups the configs the map uses: servers, tile settings, generator
 * settings, the city suggestion cache and the tiler graphics. It also holds feature toggles, all
 * off by default, plus padding, border and starting zoom settings. Padding exposes paddingSize
 * read-only.
 */
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;
using MapConfigSO = MapOperator.Runtime.Configs.MapConfig;

namespace MapOperator.Runtime.TileSelector
{
    [CreateAssetMenu(menuName = "Configs/Map/Main", fileName = "MapConfig", order = 0)]
    public class MapConfig : ScriptableObject
    {
        public ServersConfig serversConfig;
        /// <summary>
        /// The alias MapConfigSO is needed because this class is itself named MapConfig and would
        /// otherwise hide the other type.
        /// </summary>
        public MapConfigSO tileConfig;
        public MapGeneratorConfigs mapGeneratorConfigs;
        public CacheConfig citySuggestionCacheConfig;
        public GraphicTileConfig tilerGraphicsConfig;
        
        public bool streetlights = false;
        public bool trees = false;
        public bool roofElements = false;
        public bool vehicles = false;
        public bool entrances = false;
        public bool bins = false;
        public bool navMesh = false;
        public bool tracks = false;
        public bool barriers = false;
        public bool missingBuildings = false;
        public bool banners = false;
        public bool graveyards = false;
        public bool balconies = false;
        public bool driveways = false;
        public bool osmPoints = false;
        public bool decorations = false;

        public int Padding => paddingSize;
        
        /// <summary>
        /// Range only shapes the inspector slider, so values assigned from code are not clamped to
        /// these bounds.
        /// </summary>
        [Range(1f, 100f)]
        public int paddingSize = 1;
        
        
        [Range(0f, 5f)]
        public int borderSize = 1;
        
        [Range(8f, 30f)]
        public int startingZoom = 14;
        
        
        public bool UseTerrain = false;
        public bool UseTerrainElevation = false;
        public bool grass = false;
    }
}
