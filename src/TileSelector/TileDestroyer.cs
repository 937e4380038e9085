/*
 * Takes tiles off the grid of their own zoom in the shared TilesManager and then destroys their
 * objects, so a grid stops tracking a tile before the tile goes away.
 */
using MapOperator.Runtime.TileSelector.Grid;

namespace MapOperator.Runtime.TileSelector
{
    public class TileDestroyer
    {
        private readonly TilesManager _tilesManager;

        public TileDestroyer(TilesManager tilesManager)
        {
            _tilesManager = tilesManager;
        }
        
        private void Destroy(BasicTilerTile tile)
        {
            _tilesManager.GetTiles(tile.Zoom).RemoveTile(tile);
            tile.Destroy();
        }
        
        public void Destroy(BasicTilerTile[] tiles)
        {
            foreach (var tile in tiles)
            {
                _tilesManager.GetTiles(tile.Zoom).RemoveTile(tile);
                tile.Destroy();
            }
        }
    }
}
