/*
 * Loads a height grid per grid and border tile concurrently, converts metres to world units, then
 * turns each grid into a TerrainData of one shared resolution and height scale before creating and
 * registering the ElevationTile objects. GenerateAsync drives the run: the loads finish first,
 * because the shared resolution and maximum height come from all loaded grids together.
 * CreateTerrainData then resamples each grid through Sample and divides by that maximum, so every
 * heightmap holds values from 0 to 1 and the same value means the same height on every tile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation
{
    /// <summary>
    /// Makes one ElevationTile for every grid and border tile. Heights come from the elevation
    /// server in metres (ElevationData rows run north to south, columns west to east) and are
    /// resampled to one heightmap resolution and one height scale shared by all tiles; with
    /// ElevationConfig.FlatTerrain, or when no tile could be loaded, the tiles are flat. A tile
    /// whose heights failed keeps a null heightmap for MergedElevationGenerator to fill.
    /// </summary>
    public class ElevationTilesGenerator : MapObjectsGenerator, IHasResult<ElevationTile[,]>
    {
        private const int FlatResolution = 33;

        [GeneratorInject(false)] private readonly ElevationConfig _config;
        [GeneratorInject(false)] private readonly TileGrid _tileGrid;
        [GeneratorInject(false)] private readonly IPositionMapper _positionMapper;
        [GeneratorInject(false)] private readonly IRequestsDispatcher _requestsDispatcher;

        /// <summary>
        /// Bound only when the map picture should be drawn on the terrain.
        /// </summary>
        [GeneratorInject(true)] private readonly GraphicTileParameters _graphicTileParameters;

        private readonly Transform _parent;
        private ElevationTile[,] _tiles;

        public ElevationTilesGenerator(MapObjectsHolder mapObjectsHolder)
        {
            _parent = mapObjectsHolder.GetParent<ElevationTile>();
        }

        protected override bool RunOnMainThread => true;

        /// <summary>
        /// Indexed [column from west, row from north] over the grid with its border, the layout
        /// MergedElevationGenerator reads.
        /// </summary>
        public ElevationTile[,] GetResult()
        {
            return _tiles;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override async Task GenerateAsync(CancellationToken token)
        {
            // Every tile uses the zero tile's size, so all tiles are treated as equally large.
            float size = _positionMapper.GetUnityTileSize(_tileGrid.ZeroTile.GetTsmCoordinate());
            List<UnityTile> unityTiles = _tileGrid.Concat(_tileGrid.BorderTile).ToList();
            int minTx = unityTiles.Min(t => t.Tx);
            int maxTy = unityTiles.Max(t => t.Ty);
            // Spans the tile coordinates inclusively; for example, Tx from 10 to 12 and Ty from 5
            // to 7 give a 3 by 3 array.
            _tiles = new ElevationTile[unityTiles.Max(t => t.Tx) - minTx + 1, maxTy - unityTiles.Min(t => t.Ty) + 1];

            TileTextureProvider.Builder textureBuilder = _graphicTileParameters == null
                ? null
                : new TileTextureProvider.Builder(_graphicTileParameters, new GraphicRequestsDispatcher(_requestsDispatcher));

            // With FlatTerrain this stays all nulls, which makes flat true below and skips
            // loading.
            var heights = new float[unityTiles.Count][,];
            if (!_config.FlatTerrain)
            {
                int loaded = 0;
                // WhenAll returns results in the order of unityTiles, so heights[i] belongs to
                // unityTiles[i]. Progress reaches 0.9 once every load has finished, and the last
                // 0.1 is set at the end.
                heights = await Task.WhenAll(unityTiles.Select(async tile =>
                {
                    float[,] result = await LoadHeights(tile.GoogleTile, token);
                    Progress = 0.9f * ++loaded / unityTiles.Count;
                    return result;
                }));
            }

            bool flat = heights.All(h => h == null);
            if (flat && !_config.FlatTerrain)
            {
                Debug.LogWarning("No elevation tile could be loaded, the terrain is flat");
            }

            // The largest side of any loaded grid; for example, grids of 256 and 257 give 257 for
            // every tile.
            int resolution = flat ? FlatResolution : heights.Where(h => h != null).Max(h => Math.Max(h.GetLength(0), h.GetLength(1)));
            // The highest loaded height, rounded up and at least 1; for example, a peak of 37.2
            // gives 38, so a height of 19 is stored as 0.5.
            float maxHeight = flat ? 1f : Mathf.Max(1f, Mathf.Ceil(heights.Where(h => h != null).Max(h => h.Cast<float>().Max())));

            for (int i = 0; i < unityTiles.Count; i++)
            {
                var tile = new ElevationTile(unityTiles[i], size, _config.ElevationTilePrefab, textureBuilder);
                // When not flat, a tile whose load failed gets no heightmap here.
                if (flat || heights[i] != null)
                {
                    tile.TerrainData = CreateTerrainData(heights[i], resolution, size, maxHeight);
                }

                tile.GameObjectParent = _parent;
                // The largest Ty goes to row 0; for example, with Ty from 5 to 7, Ty 7 lands in
                // row 0 and Ty 5 in row 2.
                _tiles[unityTiles[i].Tx - minTx, maxTy - unityTiles[i].Ty] = tile;
                AddMapObject(tile);
            }

            Progress = 1f;
        }

        /// <summary>
        /// The tile's heights in world units, indexed [row from north, column from west], or null
        /// when the server gave nothing usable.
        /// </summary>
        private async Task<float[,]> LoadHeights(GoogleTile googleTile, CancellationToken token)
        {
            try
            {
                var cacheParameters = new CacheParameters(_config.Cache ?? new CacheConfig());
                var provider = new Provider<ElevationData>(
                    new ElevationDataResultHandler(googleTile, _config, cacheParameters), _requestsDispatcher);
                float[][] data = (await provider.GetResultAsync(token)).Data?.data;
                // Ragged or empty grids are rejected, because the copy below sizes the array from
                // the first row.
                if (data == null || data.Length == 0 || data.Any(row => row == null || row.Length != data[0].Length) ||
                    data[0].Length == 0)
                {
                    Debug.LogWarning($"No elevation data for tile {googleTile}");
                    return null;
                }

                var heights = new float[data.Length, data[0].Length];
                for (int r = 0; r < data.Length; r++)
                {
                    for (int c = 0; c < data[r].Length; c++)
                    {
                        // Heights are converted here, so the shared maximum and the terrain size
                        // use world units.
                        heights[r, c] = _positionMapper.MetricUnits.MeterToWorldUnits(new Meter(data[r][c]));
                    }
                }

                return heights;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown rather than caught below, where it would be logged and
                // turn the tile into a missing heightmap.
                throw;
            }
            catch (Exception e)
            {
                Debug.LogWarning($"Elevation of tile {googleTile} failed: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Samples the heights bilinearly into a heightmap [z from south, x from west]; null gives a
        /// flat one.
        /// </summary>
        private static TerrainData CreateTerrainData(float[,] heights, int resolution, float size, float maxHeight)
        {
            var terrainData = new TerrainData { heightmapResolution = resolution };
            terrainData.size = new Vector3(size, maxHeight, size);
            // Read back because Unity adjusts heightmapResolution to a size it supports, and the
            // map must match the size actually used.
            int res = terrainData.heightmapResolution;
            var map = new float[res, res];

            if (heights != null)
            {
                int rows = heights.GetLength(0);
                int columns = heights.GetLength(1);
                for (int z = 0; z < res; z++)
                {
                    for (int x = 0; x < res; x++)
                    {
                        // Rows run north to south while z runs south to north, so z is flipped.
                        // With res 33 and 256 rows, z 0 reads row 255 and z 32 reads row 0.
                        float row = (1f - (float)z / (res - 1)) * (rows - 1);
                        float column = (float)x / (res - 1) * (columns - 1);
                        // Dividing by the shared maximum puts the value in the 0 to 1 range of the
                        // terrain's height.
                        map[z, x] = Sample(heights, row, column) / maxHeight;
                    }
                }
            }

            terrainData.SetHeights(0, 0, map);
            return terrainData;
        }

        private static float Sample(float[,] heights, float row, float column)
        {
            // Clamping keeps the last row and column in range; there r1 equals r0, so the edge
            // value is used.
            int r0 = Mathf.Min(Mathf.FloorToInt(row), heights.GetLength(0) - 1);
            int c0 = Mathf.Min(Mathf.FloorToInt(column), heights.GetLength(1) - 1);
            int r1 = Mathf.Min(r0 + 1, heights.GetLength(0) - 1);
            int c1 = Mathf.Min(c0 + 1, heights.GetLength(1) - 1);
            // For example, column 2.5 blends columns 2 and 3 equally; Mathf.Lerp clamps its
            // fraction to 0..1.
            float top = Mathf.Lerp(heights[r0, c0], heights[r0, c1], column - c0);
            float bottom = Mathf.Lerp(heights[r1, c0], heights[r1, c1], column - c0);
            return Mathf.Lerp(top, bottom, row - r0);
        }
    }
}
