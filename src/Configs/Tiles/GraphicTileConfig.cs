/*
 * Base for graphic tile sources. It stores cache settings, the tile prefab, an optional style and
 * request details. Each subclass decides how a tile becomes a plain request or a texture request.
 * GraphicTileParameters reads these members and binds the two abstract methods as delegates.
 */
using System;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects.Graphics;
using MapOperator.Runtime.Providers.Downloaders;
using UnityEngine;
using UnityEngine.Serialization;

namespace MapOperator.Runtime.Configs.Tiles
{
    public abstract class GraphicTileConfig : MapObjectsGeneratorConfig
    {
        /// <summary>
        /// Used by GraphicTileParameters as the cache version subfolder for all graphic tiles.
        /// </summary>
        public static readonly Version VERSION = new Version(0,0,2);

        [SerializeField]
        private CacheConfig cacheConfig;
        [SerializeField]
        private GraphicsTileAbstraction graphicTilePrefab;
        [SerializeField]
        private string style;
        /// <summary>
        /// Keeps values saved under the field name requestSpecifitation.
        /// </summary>
        [SerializeField, FormerlySerializedAs("requestSpecifitation")]
        private RequestSpecification requestSpecification;

        /// <summary>
        /// Subclasses must build both forms for the same tile. The two shown subclasses point both
        /// at the same location.
        /// </summary>
        public abstract URLRequest GetUrlRequest(GoogleTile geoTile);
        public abstract URLTextureRequest GetUrlTextureRequest(GoogleTile googleTile);
        
        public CacheConfig CacheConfig
        {
            get => cacheConfig;
            set => cacheConfig = value;
        }

        public GraphicsTileAbstraction GraphicTilePrefab
        {
            get => graphicTilePrefab;
            set => graphicTilePrefab = value;
        }

        /// <summary>
        /// Subclasses may ignore an empty style. VelraVanGraphicTileConfig then picks one by zoom.
        /// </summary>
        public string Style
        {
            get => style;
            set => style = value;
        }

        public RequestSpecification RequestSpecification
        {
            get => requestSpecification;
            set => requestSpecification = value;
        }
        
    }
}
