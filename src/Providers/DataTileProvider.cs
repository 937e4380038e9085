/*
 * Builds one provider per grid tile and starts every tile load at once, then awaits them together.
 * Each provider wraps a DataTileResultHandler, and all of them share the same parameters and
 * request dispatcher. Results come back in the order the grid enumerates its tiles. GetRawObjects
 * folds their data into a DataTileSet keyed by long id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers;

namespace MapOperator.Runtime.Providers
{
    public class DataTileProvider
    {
        /// <summary>
        /// Holds one provider per grid tile, in grid enumeration order.
        /// </summary>
        private readonly List<Provider<DataTile>> _tiles;
        private float _tilesDone;

        public DataTileProvider(TileGrid tileGrid, TileProviderParameters config,
                                RequestsDispatcher requestsDispatcher)
        {
            _tiles = new List<Provider<DataTile>>();
            foreach (UnityTile tile in tileGrid)
            {
                var handler = new DataTileResultHandler(tile.GoogleTile, config);
                var provider = new Provider<DataTile>(handler, requestsDispatcher);
                _tiles.Add(provider);
            }
        }

        public async Task<IResult<DataTile>[]> GetRawResult(CancellationToken token)
        {
            // Every request is started before any is awaited, so the downloads run concurrently;
            // Task.WhenAll returns the results in array order.
            var tasks = new Task<IResult<DataTile>>[_tiles.Count];
            for (int i = 0; i < _tiles.Count; i++)
            {
                tasks[i] = _tiles[i].GetResultAsync(token);
            }

            return await Task.WhenAll(tasks);
        }

        public async Task<Dictionary<long, OsmObject>> GetRawObjects(CancellationToken token)
        {
            var tileSet = new DataTileSet();
            // Task.WhenAll faults if any tile's task faults, so one failing tile stops the whole
            // merge.
            foreach (var result in await GetRawResult(token))
            {
                tileSet.Add(result.Data);
            }

            return tileSet.AsDictionary();
        }

        private async Task<DataTileSet> LoadDataTile(CancellationToken token)
        {
            var result = new DataTileSet();
            var tileLoadingTasks = new Task<IResult<DataTile>>[_tiles.Count];
            for (int i = 0; i < _tiles.Count; i++)
                tileLoadingTasks[i] = _tiles[i].GetResultAsync(token);

            await Task.WhenAll(tileLoadingTasks);
            // This check runs after all tasks have finished, so a cancellation the tasks did not
            // throw on still stops the method before any result is read.
            token.ThrowIfCancellationRequested();
            foreach (var task in tileLoadingTasks)
            {
                // Reading Result does not block here, because WhenAll has already completed every
                // task.
                result.Add(task.Result.Data);
            }

            return result;
        }
    }
}
