/*
 * Holds one TileGrid per zoom level and routes each tile lookup to the grid of the coordinate's
 * own zoom. AddGrid throws if that zoom already has a grid. The minimum and maximum zoom are
 * stored here only to be exposed.
 */
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Geography.Coordinates;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector.Grid
{
    public class TilesManager
    {
        public int Count => _grids.Count;
        public int MinZoom => _minZoom;
        public int MaxZoom => _maxZoom;

        private readonly Dictionary<int, TileGrid> _grids = new Dictionary<int, TileGrid>();
        private readonly int _minZoom;
        private readonly int _maxZoom;

        public TilesManager(int minZoom, int maxZoom)
        {
            _minZoom = minZoom;
            _maxZoom = maxZoom;
        }

        /// <summary>
        /// Returns null for a zoom without a grid, whereas GetMoveOffset and the coordinate lookups
        /// index the dictionary directly and throw in that case.
        /// </summary>
        public TileGrid GetTiles(int zoom)
        {
            if (!_grids.ContainsKey(zoom))
            {
                return null;
            }

            return _grids[zoom];
        }

        private BasicTilerTile GetTile(GoogleGeoTileCoordinate coordinate)
        {
            return _grids[coordinate.Zoom].GetTile(coordinate);
        }

        public BasicTilerTile[] GetTiles(GoogleGeoTileCoordinate[] coordinate)
        {
            // The result follows the input order; a slot is null when its grid exists but has no
            // tile at that coordinate.
            var result = new BasicTilerTile[coordinate.Length];
            for (var i = 0; i < coordinate.Length; i++)
            {
                result[i] = GetTile(coordinate[i]);
            }

            return result;
        }

        public Vector2 GetMoveOffset(int zoom)
        {
            return _grids[zoom].GetMoveOffset();
        }

        public bool HaveTile(int zoom)
        {
            return _grids.ContainsKey(zoom);
        }

        public void AddGrid(TileGrid grid, int zoom)
        {
            _grids.Add(zoom, grid);
        }

        /// <summary>
        /// Each grid returns a copied list, so tiles are destroyed from copies; the grids and their
        /// dictionaries are left as they are.
        /// </summary>
        public void DestroyTiles()
        {
            var tiles = _grids.Values
                .SelectMany(grid => grid.GetTiles());
            foreach (var gTile in tiles)
            {
                gTile.Destroy();
            }
        }
    }
}
