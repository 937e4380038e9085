/*
 * Pans the map by moving each zoom's grid and its move layer together. The vector is applied in
 * full at the finest zoom and halved at each coarser zoom, because a coarser tile spans twice the
 * ground, so all layers stay aligned.
 */
using MapOperator.Runtime.TileSelector.Grid;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector
{
    public class TilerMovement
    {
        private readonly TileLayers _layers;
        private readonly TilesManager _tilesManager;

        public TilerMovement(TileLayers layers, TilesManager tilesManager)
        {
            _layers = layers;
            _tilesManager = tilesManager;
        }
        
        public void Move(Vector2 moveTilesVector)
        {
            // For example, (40, 0) moves zoom 15 by 40, zoom 14 by 20 and zoom 13 by 10.
            var sum = moveTilesVector;
            for (var i = _tilesManager.MaxZoom; i >= _tilesManager.MinZoom; i--)
            {
                _tilesManager.GetTiles(i).Move(sum);
                _layers.GetMoveLayer(i).anchoredPosition += sum;
                
                sum /= 2;
            }
        }

        public void Reset()
        {
            for (var i = _tilesManager.MaxZoom; i >= _tilesManager.MinZoom; i--)
            {
                // The layer is set from the grid's offset before ResetMove clears it, so this
                // order must be kept.
                _layers.GetMoveLayer(i).anchoredPosition = -_tilesManager.GetTiles(i).GetMoveOffset();
                _tilesManager.GetTiles(i).ResetMove();
            }
        }
    }
}
