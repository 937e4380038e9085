/*
 * Loads one map data tile for one GoogleTile. The configuration supplies the request, the cache
 * file naming, the retry count and the primary tile serializer. Bytes are first decoded with the
 * configured serializer; if that throws or yields an invalid tile, they are decoded again as JSON.
 * A tile that comes out of this is stamped with the tile's Google coordinate, and network replies
 * take the same byte path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MapOperator.Runtime.Serializers;

namespace MapOperator.Runtime.ResultHandlers
{
    public class DataTileResultHandler : IResultHandler<DataTile>
    {
        private readonly TileProviderParameters _config;
        private readonly GoogleTile _geoTile;
        /// <summary>
        /// Serves as the JSON fallback when the configured serializer fails or yields an invalid
        /// tile.
        /// </summary>
        private JsonDataTileSerializer _jsonDataTileSerializer = new JsonDataTileSerializer();
        
        public DataTileResultHandler(GoogleTile geoTile, TileProviderParameters config)
        {
            _geoTile = geoTile;
            _config = config;
        }

        public CacheParameters CacheParameters => _config.CacheParameters;

        public int RepeatNum => _config.RequestSpecification.RepeatNumber;

        public string GetFileName()
        {
            return CacheParameters.GetFileName(_geoTile.ToString());
        }

        public async Task<DataTile> ProcessBytes(byte[] bytes, CancellationToken cancellationToken)
        {
            DataTile result = null;

            // Decoding runs on the thread pool; the token is passed to Task.Run and to both
            // serializers.
            await Task.Run(
                async () =>
                {
                    try
                    {
                        // Exceptions from the primary serializer are swallowed so the JSON
                        // fallback gets a chance; in that case result stays null.
                        result = await _config.TileSerializer.Deserialize(bytes, cancellationToken);
                    }
                    catch (Exception)
                    {
                    }

                    // A null tile or one with IsValid false triggers the fallback; exceptions from
                    // the fallback are not caught and reach the caller.
                    if (!await ValidateResult(result))
                    {
                        result = await _jsonDataTileSerializer.Deserialize(bytes, cancellationToken);
                    }
                },
                cancellationToken);

            // This happens only when the JSON fallback also returned null.
            if (result == null)
            {
                return null;
            }
            result.Coordinate = _geoTile.GetGoogleCoordinate();
            return result;
        }

        public async Task<DataTile> ProcessURLResponse(URLResponse response, CancellationToken cancellationToken)
        {
            var data = await ProcessBytes(response.Data,cancellationToken);
            // ProcessBytes may return null, which then fails validation.
            if (data != null)
                data.Coordinate = _geoTile.GetGoogleCoordinate();
            return data;
        }

        public async ValueTask<bool> ValidateResult(DataTile result)
        {
            // A null result is rejected before IsValid is read.
            return result != null && result.IsValid;
        }

        public URLRequest GetURLRequest()
        {
            // The configuration builds the request from this tile, so each handler asks for its
            // own tile only.
            return _config.RequestParameters(_geoTile);
        }
    }
}
