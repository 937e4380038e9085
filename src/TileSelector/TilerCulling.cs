/*
 * Compares what a zoom's grid holds with the tiles that cover a fixed 1920 by 1080 rectangle at
 * that layer's current scale. The result lists coordinates with no tile yet, to spawn, and
 * coordinates the grid holds outside that area, to destroy. Nothing is changed here, and
 * TilerController acts on the result.
 */
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.TileSelector.Grid;
using UnityEngine;
using GoogleGeoTileCoordinate = MapOperator.Runtime.Geography.Coordinates.GoogleGeoTileCoordinate;

namespace MapOperator.Runtime.TileSelector
{
    public class TilerCulling
    {
        private readonly Tiler _tiler;
        private readonly TileLayers _layers;
        
        public TilerCulling(Tiler tiler, TileLayers layers)
        {
            _tiler = tiler;
            _layers = layers;
        }
        
        public struct CullingResult
        {
            public readonly List<GoogleGeoTileCoordinate> TilesToDestroy;
            public readonly List<GoogleGeoTileCoordinate> TilesToSpawn;
            
            public CullingResult(List<GoogleGeoTileCoordinate> tilesToDestroy, List<GoogleGeoTileCoordinate> tilesToSpawn)
            {
                TilesToDestroy = tilesToDestroy;
                TilesToSpawn = tilesToSpawn;
            }
        }
        
        public CullingResult CullingInCamera(int zoom, int padding)
        {
            var tileGrid = _tiler.TilesManager.GetTiles(zoom);
            // Padding widens the area by the layer's download margin, so tiles just beyond the
            // view are spawned early and kept.
            var cameraCoords =
                tileGrid.GetTilesCoords(new Rect(0, 0, 1920, 1080), padding, _layers.GetLayer(zoom).localScale.x);

            var tilesToSpawn = new List<GoogleGeoTileCoordinate>();
            foreach (var coord in cameraCoords)
            {
                // Only coordinates that have no existing tile are returned for spawning, which
                // keeps repeated calls from duplicating tiles.
                if (!_tiler.TilesManager.GetTiles(zoom).GetTileByCoordinates(coord))
                {
                    tilesToSpawn.Add(coord);
                }
            }

            // Except returns distinct grid coordinates missing from the camera set, as judged by
            // the coordinate type's equality.
            return new CullingResult(tileGrid.GetTilesCoordinate().Except(cameraCoords).ToList(), tilesToSpawn);
        }
    }
}
