/*
 * Builds one graphic tile object for every tile of the injected tile grid and every border tile,
 * then exposes them as this generator's array result. Each tile is parented under the holder's
 * graphic-tile transform and registered as a map object. All tiles share one texture provider
 * builder, and all get one Unity size taken from the grid's zero tile. The constructor only
 * fetches the parent transform. The config, parameters, mapper, grid and dispatcher are marked for
 * injection by GeneratorInject, and GenerateAsync reads them, so they must be set before it runs.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.MapObjects.Graphics;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;

namespace MapOperator.Runtime.Generators.GraphicTiles
{
    public class GraphicTilesGenerator : MapObjectsGenerator, IHasResult<GraphicTile[]>
    {
        [GeneratorInject(false)]
        private readonly GraphicTileConfig _config;

        private readonly Transform _graphicTilesParent;

        [GeneratorInject(false)]
        private readonly GraphicTileParameters _parameters;

        [GeneratorInject(false)]
        private readonly IPositionMapper _positionMapper;

        [GeneratorInject(false)]
        private readonly TileGrid _tileGrid;

        [GeneratorInject(false)]
        private readonly GraphicRequestsDispatcher _requestsDispatcher;

        private float _generatedTiles;
        private GraphicTile[] _tiles;

        public GraphicTilesGenerator(MapObjectsHolder mapObjectsHolder)
        {
            _graphicTilesParent = mapObjectsHolder.GetParent<GraphicTile>();
        }

        /// <summary>
        /// Hides the base GetResult; returns null until GenerateAsync has run.
        /// </summary>
        public new GraphicTile[] GetResult()
        {
            return _tiles;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            // The size comes from the zero tile alone, so every tile, border tiles included, gets
            // the same Unity size.
            float size = _positionMapper.GetUnityTileSize(_tileGrid.ZeroTile.GetTsmCoordinate());

            TileTextureProvider.Builder textureBuilder =
                new TileTextureProvider.Builder(_parameters, _requestsDispatcher);
            List<GraphicTile> tiles = new List<GraphicTile>();

            foreach (UnityTile tile in _tileGrid)
            {
                // The same builder instance is passed to every tile instead of a new one per tile.
                GraphicTile graphicTile = new GraphicTile(textureBuilder, _parameters, tile, size);
                graphicTile.SetParent(_graphicTilesParent);
                AddMapObject(graphicTile);
                tiles.Add(graphicTile);
            }

            // Border tiles are added after the grid's own tiles, so the result array holds grid
            // tiles first and border tiles after them.
            foreach (UnityTile tile in _tileGrid.BorderTile)
            {
                GraphicTile graphicTile = new GraphicTile(textureBuilder, _parameters, tile, size);
                graphicTile.SetParent(_graphicTilesParent);
                AddMapObject(graphicTile);
                tiles.Add(graphicTile);
            }

            // The array is assigned before the cancellation check, so a cancelled run still leaves
            // every tile in the result and registered as a map object.
            _tiles = tiles.ToArray();
            token.ThrowIfCancellationRequested();

            return Task.CompletedTask;
        }
    }
}
