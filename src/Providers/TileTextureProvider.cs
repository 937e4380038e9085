/*
 * Texture provider for one map tile. It runs the base cache-then-server flow and then prepares the
 * texture for rendering: clamped wrap mode, optional compression and optional release of its
 * CPU-readable copy. Its Builder creates one provider per tile from shared tile parameters and a
 * shared dispatcher.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using UnityEngine;

namespace MapOperator.Runtime.Providers
{
    public class TileTextureProvider : Provider<Texture2D>
    {
        private readonly bool _compress;
        private readonly bool _markNoLongerReadable;

        public TileTextureProvider(IResultHandler<Texture2D> resultHandler,
            IRequestsDispatcher requestsDispatcher, bool compress = true, bool markNoLongerReadable = true) : base(
            resultHandler, requestsDispatcher)
        {
            _compress = compress;
            _markNoLongerReadable = markNoLongerReadable;
            // Replaces the providers that the base constructor made, so cached tiles are read as
            // images through FromCacheTextureProvider.
            ServerProvider = new FromServerProvider<Texture2D>(resultHandler, requestsDispatcher);
            CacheProvider = new FromCacheTextureProvider(resultHandler);
        }

        public override async Task<IResult<Texture2D>> GetResultAsync(CancellationToken cancellationToken)
        {
            var result = await base.GetResultAsync(cancellationToken);
            // A null texture becomes an Error result; OnResultProvided has already fired by this
            // point.
            if (result.Data == null)
                return new Result<Texture2D>(null, ResponseStatus.Error);
            result.Data.wrapMode = TextureWrapMode.Clamp;
            // Compress(false) uses the faster, lower-quality compression.
            if (_compress)
                result.Data.Compress(false);
            // Apply with makeNoLongerReadable set to true uploads the texture without updating
            // mipmaps and frees the CPU copy, so the texture's pixels cannot be read afterwards.
            if (_markNoLongerReadable)
                result.Data.Apply(false, true);
            return result;
        }

        public class Builder
        {
            private readonly GraphicTileParameters _config;
            private readonly IRequestsDispatcher _requestsDispatcher;

            public Builder(GraphicTileParameters config, IRequestsDispatcher requestsDispatcher)
            {
                _config = config;
                _requestsDispatcher = requestsDispatcher;
            }

            public TileTextureProvider Build(GoogleTile tile)
            {
                return new TileTextureProvider(
                    new TextureResultHandler(tile, _config),
                    _requestsDispatcher);
            }
        }
    }
}
