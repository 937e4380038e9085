/*
 * Collects what a graphic tile loader needs from a GraphicTileConfig into read-only fields: cache
 * settings, the tile prefab, request details, URL builders and style.
 */
using System;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects.Graphics;
using MapOperator.Runtime.Providers.Downloaders;

namespace MapOperator.Runtime.Configs.Parameters
{
    public class GraphicTileParameters
    {
        public readonly CacheParameters CacheParameters;
        public readonly GraphicsTileAbstraction TilePrefab;
        public readonly RequestSpecification RequestSpecification;
        public readonly Func<GoogleTile, URLRequest> UrlRequest;
        public readonly Func<GoogleTile, URLTextureRequest> UrlTextureRequest;
        public readonly string Style;

        public GraphicTileParameters(GraphicTileConfig config)
        {
            // Versioning the cache with GraphicTileConfig.VERSION puts graphic tiles in a
            // subfolder per version, so changing VERSION stops older cached tiles from being read.
            CacheParameters = new CacheParameters(config.CacheConfig, GraphicTileConfig.VERSION);
            TilePrefab = config.GraphicTilePrefab;
            RequestSpecification = config.RequestSpecification;
            // Method groups bound to this config instance. Calls go to the concrete subclass's
            // override and read the config's current fields when invoked.
            UrlRequest = config.GetUrlRequest;
            UrlTextureRequest = config.GetUrlTextureRequest;
            Style = config.Style;
        }
    }
}
