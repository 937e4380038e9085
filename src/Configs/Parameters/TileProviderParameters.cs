/*
 * Copies a TileProviderConfig's cache settings, request specification, serializer and URL builder
 * into read-only fields for a data tile provider.
 */
using System;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Serializers;

namespace MapOperator.Runtime.Configs.Parameters
{
    public class TileProviderParameters
    {
        public readonly CacheParameters CacheParameters;
        public readonly Func<GoogleTile, URLRequest> RequestParameters;
        public readonly RequestSpecification RequestSpecification;
        public readonly IDataTileSerializer TileSerializer;

        public TileProviderParameters(TileProviderConfig tileProviderConfig)
        {
            // No version is passed, so the cache paths carry no version subfolder.
            CacheParameters = new CacheParameters(tileProviderConfig.Cache);
            RequestSpecification = tileProviderConfig.RequestSpecification;
            TileSerializer = tileProviderConfig.TileSerializer;
            // Bound to the config instance, so the subclass's GetURLRequest runs on each call.
            RequestParameters = tileProviderConfig.GetURLRequest;
        }
    }
}
