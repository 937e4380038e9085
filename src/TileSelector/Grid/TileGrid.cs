/*
 * Keeps the tiles of one zoom level and converts between world positions and tile coordinates. The
 * grid is anchored by the coordinate and world position of a first tile. A running move offset,
 * changed by Move and cleared by ResetMove, shifts that anchor as the map moves, and every
 * conversion reads it, so all of them agree after a move. A larger tile Y maps to a lower world Y,
 * which is why Y is negated in each conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Geography.Coordinates;
using UnityEngine;

namespace MapOperator.Runtime.TileSelector.Grid
{
    public class TileGrid
    {
        /// <summary>
        /// Static and shared by all grids, so a subscriber hears changes from every zoom level and
        /// tells them apart by the grid argument.
        /// </summary>
        public static Action<TileGrid> VisibilityChanged;

        public GoogleGeoTileCoordinate StartTile => new GoogleGeoTileCoordinate(_firstTileTx, _firstTileTy, _zoom);
        public bool IsVisible { get; private set; }

        private readonly Vector2 _tileSize;
        /// <summary>
        /// Keyed by tile coordinate, so adding a second tile with the same coordinate throws.
        /// </summary>
        private readonly Dictionary<GoogleGeoTileCoordinate, BasicTilerTile> _tiles = new Dictionary<GoogleGeoTileCoordinate, BasicTilerTile>();
        private readonly int _firstTileTx, _firstTileTy;
        private readonly Vector2 _firstTilePosition;
        private readonly int _zoom;

        private Vector2 _moveOffset;

        public TileGrid(float tileGraphicWidth, float tileGraphicHeight, Vector2 firstTilePosition, int firstTileTx,
            int firstTileTy, int zoom)
        {
            _tileSize = new Vector2(tileGraphicWidth, tileGraphicHeight);
            _firstTileTx = firstTileTx;
            _firstTileTy = firstTileTy;
            _firstTilePosition = firstTilePosition;
            _zoom = zoom;
        }

        public void AddTile(BasicTilerTile tile)
        {
            _tiles.Add(tile.Coords, tile);
        }

        public void RemoveTile(BasicTilerTile tile)
        {
            _tiles.Remove(tile.Coords);
        }

        public List<BasicTilerTile> GetTiles()
        {
            return _tiles.Values.ToList();
        }

        public BasicTilerTile GetTile(GoogleGeoTileCoordinate coords)
        {
            if (!Contains(coords))
            {
                return null;
            }

            return _tiles[coords];
        }

        public bool Contains(GoogleGeoTileCoordinate tile)
        {
            return _tiles.ContainsKey(tile);
        }

        public List<GoogleGeoTileCoordinate> GetTilesCoordinate()
        {
            return _tiles.Values.Select(p => p.Coords).ToList();
        }

        public BasicTilerTile GetTileByCoordinates(GoogleGeoTileCoordinate coordinate)
        {
            if (!_tiles.ContainsKey(coordinate))
            {
                return null;
            }

            return _tiles[coordinate];
        }

        /// <summary>
        /// Subtracts the anchor and the offset, divides by tile size and truncates toward zero.
        /// Example with tile width 256, anchor x 100, first Tx 10 and no offset: x 612 gives
        /// 512/256 = 2, so Tx 12. A value of exactly 0 is replaced by the anchor position, which
        /// yields the anchor column or row.
        /// </summary>
        public Vector2Int GetTileCoordinates(float worldPosX, float worldPosY)
        {
            if (worldPosX == 0f)
            {
                worldPosX = _firstTilePosition.x;
            }

            if (worldPosY == 0f)
            {
                worldPosY = _firstTilePosition.y;
            }

            var posX = (int)((worldPosX - _firstTilePosition.x - _moveOffset.x) / _tileSize.x);
            var posY = (int)((worldPosY - _firstTilePosition.y - _moveOffset.y) / _tileSize.y);

            return new Vector2Int(posX + _firstTileTx, -posY + _firstTileTy);
        }

        /// <summary>
        /// Shifts x left and y up by half a scaled tile, then rounds instead of truncating. Example
        /// at scale 1, width 256, anchor x 0, no offset: x 300 becomes 172, and 172/256 ≈ 0.67
        /// rounds to 1, so the result is first Tx + 1.
        /// </summary>
        public Vector2Int GetTileCoordinates(float x, float y, float scale)
        {
            x -= (_tileSize.x * scale) / 2f;
            y += (_tileSize.y * scale) / 2f;
            var posX = Mathf.RoundToInt((x - _firstTilePosition.x * scale - _moveOffset.x * scale) / (_tileSize.x * scale));
            var posY = Mathf.RoundToInt((y - _firstTilePosition.y * scale - _moveOffset.y * scale) / (_tileSize.y * scale));

            return new Vector2Int(posX + _firstTileTx, -posY + _firstTileTy);
        }

        /// <summary>
        /// Uses only the offset and the anchor. The X index is stepped up when the X offset is
        /// positive and the Y index down when the Y offset is negative. Example: width 256, anchor
        /// x 0, offset x 300: 300/256 truncates to 1, the step makes it 2, and the result is first
        /// Tx - 2.
        /// </summary>
        public Vector2Int GetCenterScreenTileCoordinate()
        {
            var posX = (int)((_moveOffset.x + _firstTilePosition.x) / _tileSize.x);
            var posY = (int)((_moveOffset.y + _firstTilePosition.y) / _tileSize.y);

            if (_moveOffset.x > 0)
            {
                posX++;
            }

            if (_moveOffset.y < 0)
            {
                posY--;
            }

            return new Vector2Int(_firstTileTx - posX, _firstTileTy + posY);
        }

        /// <summary>
        /// Counts scaled tile sizes from the anchor tile, negates Y, then adds the unscaled anchor
        /// position and the scaled offset. Example: width 256, scale 1, anchor (0,0): the tile one
        /// right and one down from the anchor lands at (256, -256).
        /// </summary>
        public Vector2 GetTileWorldPosition(int coordinateX, int coordinateY, float scale = 1)
        {
            var x = (coordinateX - _firstTileTx) * _tileSize.x * scale;
            var y = (coordinateY - _firstTileTy) * _tileSize.y * scale;
            return new Vector2(x + _firstTilePosition.x + _moveOffset.x * scale,
                -y + _firstTilePosition.y + _moveOffset.y * scale);
        }

        public void Move(Vector2 moveVector)
        {
            _moveOffset += moveVector;
        }

        public void ResetMove()
        {
            _moveOffset = Vector2.zero;
        }

        public Vector2 GetMoveOffset()
        {
            return _moveOffset;
        }

        /// <summary>
        /// Fires VisibilityChanged only on a real change; repeating the current value raises
        /// nothing.
        /// </summary>
        public void ChangeVisibility(bool value)
        {
            if (value == IsVisible)
            {
                return;
            }

            IsVisible = value;
            VisibilityChanged?.Invoke(this);
        }

        /// <summary>
        /// Returns a block around the centre tile. Each axis count is the rect size in scaled
        /// tiles, plus 2, plus padding, and half of it goes on each side. Example: width 1000, tile
        /// 256, scale 1, padding 0: 3 + 2 = 5, two per side, 5 columns. An even count such as 6
        /// gives three per side, so 7 columns. Scales below 0.01 return an empty list.
        /// </summary>
        public List<GoogleGeoTileCoordinate> GetTilesCoords(Rect rect, int padding, float scale)
        {
            var result = new List<GoogleGeoTileCoordinate>();
            if (scale < 0.01f)
            {
                return result;
            }

            var tilesCountX = (int)(rect.width / (_tileSize.x * scale)) + 2 + padding;
            var tilesCountY = (int)(rect.height / (_tileSize.y * scale)) + 2 + padding;
            var center = GetCenterScreenTileCoordinate();
            var tilesToBorderX = tilesCountX / 2;
            var tilesToBorderY = tilesCountY / 2;

            for (var x = center.x - tilesToBorderX; x <= center.x + tilesToBorderX; x++)
            {
                for (var y = center.y - tilesToBorderY; y <= center.y + tilesToBorderY; y++)
                {
                    result.Add(new GoogleGeoTileCoordinate(x, y, _zoom));
                }
            }

            return result;
        }
    }
}
