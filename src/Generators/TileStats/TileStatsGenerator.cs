/*
 * Collects tile statistics for the grid into a dictionary keyed by each tile's Google coordinate.
 * GenerateAsync starts one Provider request per grid tile, each with its own
 * TileStatsResultHandler, before awaiting any of them. It then awaits them in grid order, storing
 * data that arrived and logging the rest. GetResult returns the dictionary that this run fills.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers;
using UnityEngine;
using TileStatsDto = MapOperator.Runtime.Data.Dto.TileStats;

namespace MapOperator.Runtime.Generators.TileStats
{
    /// <summary>
    /// Gets the statistics of every tile of the grid (border tiles excepted) from the tile-stats
    /// server, cache first, all tiles at once. A tile whose statistics can't be had is left out of
    /// the result and logged.
    /// </summary>
    public class TileStatsGenerator : Generator, IHasResult<Dictionary<GoogleGeoTileCoordinate, TileStatsDto>>
    {
        /// <summary>
        /// Download attempts per tile.
        /// </summary>
        public const int RepeatNumber = 3;

        private readonly TileStatsGeneratorConfig _config;
        private readonly TileGrid _tileGrid;
        private readonly RequestsDispatcher _requestsDispatcher;
        /// <summary>
        /// GetResult hands out this same instance, so a caller reading it before GenerateAsync ends
        /// sees it empty or partly filled.
        /// </summary>
        private readonly Dictionary<GoogleGeoTileCoordinate, TileStatsDto> _result =
            new Dictionary<GoogleGeoTileCoordinate, TileStatsDto>();

        public TileStatsGenerator(TileStatsGeneratorConfig config, TileGrid tileGrid, RequestsDispatcher requestsDispatcher)
        {
            _config = config;
            _tileGrid = tileGrid;
            _requestsDispatcher = requestsDispatcher;
        }

        public Dictionary<GoogleGeoTileCoordinate, TileStatsDto> GetResult()
        {
            return _result;
        }

        protected override async Task GenerateAsync(CancellationToken token)
        {
            var cacheParameters = new CacheParameters(_config.CacheConfig);
            // tiles and requests are parallel lists: index i in one matches index i in the other,
            // which the loop below relies on for keys and log messages.
            var tiles = new List<GoogleTile>();
            var requests = new List<Task<IResult<TileStatsDto>>>();
            foreach (UnityTile tile in _tileGrid)
            {
                // Every handler shares the one CacheParameters built from the config.
                var handler = new TileStatsResultHandler(tile.GoogleTile, cacheParameters, RepeatNumber);
                tiles.Add(tile.GoogleTile);
                requests.Add(new Provider<TileStatsDto>(handler, _requestsDispatcher).GetResultAsync(token));
            }

            // Awaiting in list order means Progress only moves once every earlier request has
            // completed, even if later ones already finished.
            for (int i = 0; i < requests.Count; i++)
            {
                try
                {
                    IResult<TileStatsDto> result = await requests[i];
                    // A null result and null Data both count as missing; a coordinate met twice
                    // keeps the later tile's data, since the indexer overwrites.
                    if (result?.Data != null)
                    {
                        _result[tiles[i].GetGoogleCoordinate()] = result.Data;
                    }
                    else
                    {
                        Debug.LogWarning($"No tile statistics for {tiles[i]}");
                    }
                }
                catch (Exception exception) when (!(exception is OperationCanceledException))
                {
                    // The filter lets cancellation escape and end the run; any other failure only
                    // drops this tile.
                    Debug.LogWarning($"No tile statistics for {tiles[i]}: {exception.Message}");
                }

                // With 4 requests, finishing the second sets Progress to 2 / 4 = 0.5.
                Progress = (i + 1f) / requests.Count;
            }
        }
    }
}
