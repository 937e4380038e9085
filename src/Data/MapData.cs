/*
 * Holds the data tiles of one tile grid, keyed by Google tile coordinate. Tiles come either from
 * the request dispatcher through a DataTileProvider, or from a cache directory with one file per
 * tile, read with the JSON or MessagePack serializer; Save writes them back the same way. Each
 * Load first clears the tiles and records the grid, and the download path also builds an
 * IdAssigner over the loaded tiles. Callers read a single tile with GetDataTile, swap one with
 * Replace, or gather them all with GetDataTileSet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.Dto;
using JetBrains.Annotations;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.IO;
using MapOperator.Runtime.Serializers;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace MapOperator.Runtime.Data
{
    public class MapData 
    {
        /// <summary>
        /// The dictionary is public and writable. Load adds with Dictionary.Add, so a coordinate
        /// that appears twice throws, while Replace overwrites.
        /// </summary>
        public readonly Dictionary<GoogleGeoTileCoordinate, DataTile> DataTiles = new Dictionary<GoogleGeoTileCoordinate, DataTile>();
        
        public TileGrid TileGrid { get; private set; }
        public IdAssigner IdAssigner { get; private set; }

        /// <summary>
        /// SerializerType.Json selects the JSON serializer; every other value selects this
        /// MessagePack one.
        /// </summary>
        private readonly IDataTileSerializer _byteDataTileSerializer = new MessagePackDataTileSerializer();
        private readonly IDataTileSerializer _jsonDataTileSerializer = new JsonDataTileSerializer();
        
        private readonly RequestsDispatcher _requestsDispatcher;
        private DataTileSet _dataTileSet;

        public MapData(RequestsDispatcher requestsDispatcher)
        {
            _requestsDispatcher = requestsDispatcher;
        }

        /// <returns>DataTile or null if not loaded</returns>
        [CanBeNull]
        public DataTile GetDataTile(GoogleGeoTileCoordinate googleGeoTileCoordinate)
        {
            // A coordinate that is not loaded gives null rather than throwing.
            DataTiles.TryGetValue(googleGeoTileCoordinate, out DataTile dataTile);
            return dataTile;
        }

        public async Task Load(TileGrid tileGrid, TileProviderConfig tileProviderConfig, CancellationToken token)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Clearing first means a failed download leaves DataTiles empty, even though TileGrid
            // already points at the new grid.
            Clear();
            TileGrid = tileGrid;

            TileProviderParameters parameters = new TileProviderParameters(tileProviderConfig);
            DataTileProvider provider = new DataTileProvider(tileGrid, parameters, _requestsDispatcher);

            IEnumerable<IResult<DataTile>> search = await provider.GetRawResult(token);
            // The whole grid fails if any single result is not Ok, and this check runs before any
            // tile is added.
            if (search.Any(r => r.Response != ResponseStatus.Ok)) throw new Providers.Exceptions.FailedToDownloadException(tileGrid.ToString());
            foreach (IResult<DataTile> result in search)
            {
                DataTiles.Add(result.Data.Coordinate, result.Data);
            }

            // The IdAssigner is always rebuilt here, unlike the cache Load, where rebuilding is
            // optional.
            IdAssigner = new IdAssigner(DataTiles.Values);
            
            sw.Stop();
            Debug.Log($"Data Tiles {tileGrid} loading took {sw.Elapsed.TotalSeconds} seconds");
        }
        
        public async Task<bool> Load(TileGrid tileGrid, CacheParameters cacheParameters, SerializerType serializerType, CancellationToken token, bool runIdValidation = false)
        {
            Stopwatch sw = Stopwatch.StartNew();
            
            Clear();
            TileGrid = tileGrid;
            
            // Tiles are read one after another. The first tile that fails stops the loop and
            // returns false, leaving the tiles read so far in DataTiles.
            foreach (UnityTile unityTile in tileGrid)
            {
                DataTile dataTile = await Load(unityTile.GoogleTile, cacheParameters, serializerType, token);
                if (dataTile == null)
                {
                    Debug.LogError($"Failed to load {tileGrid}");
                    return false;
                }

                DataTiles.Add(unityTile.GetGoogleCoordinate(), dataTile);
            }
            
            // Without runIdValidation, the IdAssigner from an earlier load is kept, because Clear
            // does not reset it.
            if (runIdValidation)
            {
                IdAssigner = new IdAssigner(DataTiles.Values);
            }
            
            sw.Stop();
            Debug.Log($"Data Tiles {tileGrid} loading took {sw.Elapsed.TotalSeconds} seconds");

            return true;
        }

        public async Task<bool> Save(CacheParameters cacheParameters, SerializerType serializerType, CancellationToken token)
        {
            try
            {
                Stopwatch sw = Stopwatch.StartNew();

                // The directories are checked before any tile is written.
                cacheParameters.ValidateDirectories();

                // Tiles are written one at a time in dictionary order. The indices shift if
                // DataTiles changes between awaits, because ElementAt walks the live dictionary on
                // every pass.
                for (int i = 0; i < DataTiles.Count; i++)
                {
                    KeyValuePair<GoogleGeoTileCoordinate, DataTile> keyValuePair = DataTiles.ElementAt(i);
                    // A tile that fails to write is logged inside SaveResult and rethrown, so Save
                    // stops and returns false.
                    await SaveResult(new GoogleTile(keyValuePair.Key), keyValuePair.Value, cacheParameters, serializerType,
                        token);
                }

                sw.Stop();
                Debug.Log($"Data Tiles {TileGrid} saving took {sw.Elapsed.TotalSeconds} seconds");
            }
            catch (Exception e)
            {
                // An exception from any tile is logged here and turned into a false result.
                Debug.LogError("Saving failed");
                Debug.LogException(e);
                return false;
            }

            return true;
        }

        private async Task<DataTile> Load(GoogleTile tile, CacheParameters cacheParameters, SerializerType serializerType, CancellationToken cancellationToken)
        {
            try
            {
                // Without a cache path, nothing is read and null is returned without a log entry
                // here; the calling Load logs the failure.
                if (!string.IsNullOrEmpty(cacheParameters.GetCachePath()))
                {
                    string fileName = cacheParameters.GetFileName(tile.ToString());
                    
                    byte[] buffer = await FileReader.LoadFromDiskAsync(cacheParameters, fileName, cancellationToken);
                    // A missing or empty file counts as a failure.
                    if (buffer.IsNullOrEmpty())
                    {
                        Debug.LogError($"Failed to load {fileName}");
                        return null;
                    }

                    IDataTileSerializer serializer = serializerType == SerializerType.Json ? _jsonDataTileSerializer : _byteDataTileSerializer;
                    return await serializer.Deserialize(buffer, cancellationToken);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one from cancellation, ends as a logged null, so the
                // caller sees false rather than an exception.
                Debug.LogError($"Exception during saving file: {cacheParameters.GetFileName(tile.ToString())} - {e}");
            }

            return null;
        }

        private async Task SaveResult(GoogleTile tile, DataTile dataTile, CacheParameters cacheParameters, SerializerType serializerType, CancellationToken cancellationToken)
        {
            string cachePath = null;
            try
            {
                // Without a cache path, nothing is written and no error is raised, so Save still
                // reports success.
                if (!string.IsNullOrEmpty(cacheParameters.GetCachePath()))
                {
                    // The file goes in the cache directory, under the name CacheParameters derives
                    // from the tile's string form.
                    cachePath = Path.Combine(cacheParameters.GetCachePath(), cacheParameters.GetFileName(tile.ToString()));

                    IDataTileSerializer serializer = serializerType == SerializerType.Json ? _jsonDataTileSerializer : _byteDataTileSerializer;
                    await serializer.Serialize(dataTile, cachePath, cancellationToken);
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception during saving file: {cachePath} - {e}");
                // The exception is rethrown after logging so that Save's loop stops at this tile.
                throw;
            }
        }

        /// <summary>
        /// Only the tiles and the tile set are reset; TileGrid and IdAssigner keep their values.
        /// </summary>
        public void Clear()
        {
            _dataTileSet = null;
            DataTiles.Clear();
        }

        public void Replace(GoogleGeoTileCoordinate coordinates, DataTile dataTile)
        {
            // The tile is added if the coordinate is new and overwritten otherwise.
            DataTiles[coordinates] = dataTile;
        }
        
        public DataTileSet GetDataTileSet()
        {
            if (_dataTileSet != null)
            {
                return _dataTileSet;
            }

            DataTileSet dataTileSet = new DataTileSet();
            // Every tile currently held is put into a new DataTileSet.
            foreach (DataTile dataTile in DataTiles.Values)
            {
                dataTileSet.Add(dataTile);
            }

            return dataTileSet;
        }
    }
}
