/*
 * Fetches statistics for one GoogleTile from the "tile-stats" request. The constructor builds the
 * query from the tile's x, y and zoom, plus a directory path named after the same tile. The reply
 * or cached bytes are decoded as JSON into TileStats. A result is accepted when it is present and
 * not marked Error, and the cache file is named from the tile's string form.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MapOperator.Runtime.Serializers.Generic;

namespace MapOperator.Runtime.ResultHandlers
{
    public class TileStatsResultHandler : IResultHandler<TileStats>
    {
        private readonly GoogleTile _geoTile;
        private readonly ISerializer _serializer;
        private readonly URLParameters _url;
        private readonly URLDirectory _directory;

        public TileStatsResultHandler(GoogleTile geoTile, CacheParameters cacheParameters, int repeatNum)
        {
            _geoTile = geoTile;
            var directory = RequestSpecification.GetRequest("tile-stats", 1);
            // The tx, ty and zoom parameters identify the tile on the server.
            _url = new URLParameters.Builder(directory)
                .AddParameter("tx", geoTile.Tx)
                .AddParameter("ty", geoTile.Ty)
                .AddParameter("zoom", geoTile.Zoom)
                .Build();

            // For example, zoom 12, Tx 2048 and Ty 1361 give the file name "12_2048_1361.json",
            // placed under the tile-stats directory.
            _directory = new URLDirectory.Builder(geoTile.Zoom + "_" + geoTile.Tx + "_" + geoTile.Ty + ".json")
                .AddDirectory(directory)
                .Build();

            _serializer = new StandardJsonSerializer();
            CacheParameters = cacheParameters;
            RepeatNum = repeatNum;
        }

        public CacheParameters CacheParameters { get; }
        public int RepeatNum { get; set; }

        public Task<TileStats> ProcessURLResponse(URLResponse response, CancellationToken cancellationToken)
        {
            return Task.FromResult(_serializer.Deserialize<TileStats>(response.Data));
        }

        public async ValueTask<bool> ValidateResult(TileStats result)
        {
            // A parsed reply whose status is Error is treated as a failure, the same as a null
            // result.
            return result != null && result.status != ResponseStatus.Error;
        }

        public URLRequest GetURLRequest()
        {
            // Unlike the city suggestion handlers, this request carries both the parameters and a
            // directory.
            return new URLRequest(_url,_directory);
        }

        public string GetFileName()
        {
            return CacheParameters.GetFileName(_geoTile.ToString());
        }

        public Task<TileStats> ProcessBytes(byte[] bytes, CancellationToken cancellationToken)
        {
            return Task.FromResult(_serializer.Deserialize<TileStats>(bytes));
        }
    }
}
