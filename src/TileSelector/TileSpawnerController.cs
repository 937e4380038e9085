/*
 * Turns a list of tile coordinates into live tiles. Each coordinate is spawned by TileSpawner
 * under the move layer of its own zoom and is then registered in that zoom's grid in TilesManager.
 * The grid therefore only learns about a tile once it exists and has been positioned.
 */
using System.Collections.Generic;
using MapOperator.Runtime.TileSelector.Grid;
using GoogleGeoTileCoordinate = MapOperator.Runtime.Geography.Coordinates.GoogleGeoTileCoordinate;

namespace MapOperator.Runtime.TileSelector
{
    public class TileSpawnerController
    {

        private readonly TileSpawner _tileSpawner;
        private readonly TileLayers _layers;
        private readonly TilesManager _tilesManager;

        public TileSpawnerController(TileSpawner tileSpawner, TileLayers layers, TilesManager tilesManager)
        {
            _tileSpawner = tileSpawner;
            _layers = layers;
            _tilesManager = tilesManager;
        }
        
        private BasicTilerTile Spawn(GoogleGeoTileCoordinate coordinate)
        {
            var parent = _layers.GetMoveLayer(coordinate.Zoom);
            var tile = _tileSpawner.SpawnTile(coordinate, parent);
            // Registration happens after OnTileSpawned has already fired inside SpawnTile.
            _tilesManager.GetTiles(coordinate.Zoom).AddTile(tile);
            
            return tile;
        }

        /// <summary>
        /// Tiles come back in the same order as the input list, and an empty list gives an empty
        /// array.
        /// </summary>
        public BasicTilerTile[] Spawn(List<GoogleGeoTileCoordinate> coordinates)
        {
            BasicTilerTile[] tiles = new BasicTilerTile[coordinates.Count];
            for (var i = 0; i < coordinates.Count; i++)
            {
                tiles[i] = Spawn(coordinates[i]);
            }
            return tiles;
        }
    }
}
