/*
 * Gets a map texture for one GoogleTile. The graphic tile config supplies the request, the cache
 * settings and the retry count. The texture is taken from a texture response rather than decoded
 * from bytes. Cache file names combine the tile and the style, and a texture is accepted only when
 * it is wider than 8 pixels.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using UnityEngine;

namespace MapOperator.Runtime.ResultHandlers
{
    public class TextureResultHandler : IResultHandler<Texture2D>
    {
        private readonly GraphicTileParameters _config;
        private readonly GoogleTile _geoTile;

        public TextureResultHandler(GoogleTile geoTile, GraphicTileParameters config)
        {
            _geoTile = geoTile;
            _config = config;
        }

        public CacheParameters CacheParameters => _config.CacheParameters;
        public int RepeatNum => _config.RequestSpecification.RepeatNumber;

        public string GetFileName()
        {
            // The style is part of the name, so tiles in different styles don't share a cache
            // file.
            return CacheParameters.GetFileName(_geoTile.ToString() + "_" + _config.Style);
        }
        
        public Task<Texture2D> ProcessBytes(byte[] bytes, CancellationToken cancellationToken)
        {
            // Textures cannot be rebuilt from raw bytes here, so callers must go through
            // ProcessURLResponse.
            throw new NotSupportedException("TextureResultHandler don't support ProcessBytes method");
        }

        public ValueTask<bool> ValidVersion(Texture2D obj)
        {
            return new ValueTask<bool>(true);
        }

        public Task<Texture2D> ProcessURLResponse(URLResponse response, CancellationToken cancellationToken)
        {
            var tResponse = response as URLTextureResponse;
            if (tResponse != null) return Task.FromResult(tResponse.Texture2D);
            // Any other response type yields null, which ValidateResult then rejects.
            return Task.FromResult<Texture2D>(null);
        }

        public async ValueTask<bool> ValidateResult(Texture2D result)
        {
            // An image 8 pixels wide fails this check and one 9 pixels wide passes.
            return result != null && result.width > 8;
        }

        public URLRequest GetURLRequest()
        {
            return _config.UrlTextureRequest(_geoTile);
        }
    }
}
