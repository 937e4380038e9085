/*
 * Instantiates a tile from the template under a given parent and places it from its zoom's grid
 * through the global Tiler instance. It sizes the tile with the tiler's square tile size, then
 * raises OnTileSpawned. The grid for the coordinate's zoom must already exist.
 */
using System;
using UnityEngine;
using GoogleGeoTileCoordinate = MapOperator.Runtime.Geography.Coordinates.GoogleGeoTileCoordinate;

namespace MapOperator.Runtime.TileSelector
{
    public class TileSpawner : MonoBehaviour
    {
        public Action<BasicTilerTile> OnTileSpawned;
        
        [SerializeField]
        private BasicTilerTile basicTilerTileTemplate;

        public BasicTilerTile SpawnTile(GoogleGeoTileCoordinate coordinate, Transform parent)
        {
            var offset = Tiler.Instance.TilesManager.GetTiles(coordinate.Zoom).GetMoveOffset();
            // The grid gives the tile position, shifted by minus the grid's move offset. The
            // parent passed in by TileSpawnerController is that zoom's move layer.
            var screenPos = Tiler.Instance.TilesManager
                .GetTiles(coordinate.Zoom).GetTileWorldPosition(coordinate.Tx, coordinate.Ty) - offset;
            
            
            var tile = Instantiate(basicTilerTileTemplate, parent);
            var size = new Vector2(Tiler.Instance.TileSize, Tiler.Instance.TileSize);
            tile.Init(size, screenPos, coordinate);
            
            // Listeners run after Init but before the caller registers the tile in its grid.
            OnTileSpawned?.Invoke(tile);
            
            return tile;
        }
    }
}
