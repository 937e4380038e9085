/*
 * Loads elevation data for one GoogleTile. The request comes from the elevation config, and cache
 * naming comes from the cache parameters passed in. Both network replies and cached bytes are
 * decoded with MessagePack on the thread pool. A result counts as valid when its data member is
 * non-null, and ValidVersion accepts every object.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MapOperator.Runtime.Serializers.Generic;

namespace MapOperator.Runtime.ResultHandlers
{
    public class ElevationDataResultHandler : IResultHandler<ElevationData>
    {
        private readonly GoogleTile _geoTile;
        private readonly URLParameters _url;
        private readonly ElevationConfig _config;
        private readonly ISerializer _serializer;
        public CacheParameters CacheParameters { get; }
        public int RepeatNum => _config.RequestSpecification.RepeatNumber;

        public ElevationDataResultHandler(GoogleTile geoTile, ElevationConfig config, CacheParameters cacheParameters)
        {
            _geoTile = geoTile;
            _config = config;
            // Responses and cached files are decoded as MessagePack, not JSON.
            _serializer = new MessagePackSerializer();
            CacheParameters = cacheParameters;
        }

        public string GetFileName()
        {
            return CacheParameters.GetFileName(_geoTile.ToString());
        }

        public async Task<ElevationData> ProcessBytes(byte[] bytes, CancellationToken cancellationToken)
        {
            // Task.Run moves the decode off the calling thread, and the token cancels both the
            // scheduled work and the stream read.
            return await Task.Run(async () => await _serializer.DeserializeAsync<ElevationData>(bytes, cancellationToken),cancellationToken);
        }

        public ValueTask<bool> ValidVersion(ElevationData obj)
        {
            return new ValueTask<bool>(true);
        }

        public async Task<ElevationData> ProcessURLResponse(URLResponse response, CancellationToken cancellationToken)
        {
            return await ProcessBytes(response.Data, cancellationToken);
        }

        public async ValueTask<bool> ValidateResult(ElevationData result)
        {
            // The null-conditional check rejects both a null result and a result whose data is
            // null.
            return result?.data != null;
        }

        public URLRequest GetURLRequest()
        {
            return _config.GetURLRequest(_geoTile);
        }
    }
}
