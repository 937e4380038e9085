/*
 * Lays out a Width by Height block of UnityTiles, plus an optional ring of border tiles, growing
 * in the direction set by the alignment. Construction fills both collections at once: a zero tile
 * at grid position (0,0) comes from the starting tile, and every other tile is that tile offset by
 * the alignment's x and y signs. GetGridBound turns the layout into a Unity-space rectangle using
 * a mapper's tile size. Enumeration and Contains cover only the inner tiles, not the border.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.PositionMappers;
using UnityEngine;

namespace MapOperator.Runtime.Geography.Tiles
{
    public class TileGrid : IEnumerable<UnityTile>
    {       
        /// <summary>
        /// Grid containing all the loaded and visible tiles
        /// </summary>
        public UnityTile[,] Tiles { get; private set; }

        /// <summary>
        /// Tiles where is placed around at the Tiles grid
        /// </summary>
        public List<UnityTile> BorderTile { get; private set; }
        
        /// <summary>
        /// Grid position (0,0), built from StartingTile; all other tiles are offsets of it.
        /// </summary>
        public UnityTile ZeroTile { get; private set; }

        /// <summary>
        /// Visible tiles with border
        /// </summary>
        public readonly Vector2Int BorderSize;
        public readonly int Height;
        public readonly int Width;
        public readonly GoogleTile StartingTile;
        public readonly TileGridAlignment TileGridAlignment;

        /// <summary>
        /// Counts one border column on each side, so Width 3 with border x 1 gives 5.
        /// </summary>
        public int WidthWithBorder => Width + (BorderSize.x * 2);
        public int HeightWithBorder => Height + (BorderSize.y * 2);
        
        public TileGrid(GoogleTile startingTile, Vector2Int size, Vector2Int borderSize, TileGridAlignment tileGridAlignment)
        {
            Width = size.x;
            Height = size.y;
            BorderSize = borderSize;
            TileGridAlignment = tileGridAlignment;
            BorderTile = new List<UnityTile>();
            StartingTile = startingTile;
            
            InitializeGrid();
        }

        private void InitializeGrid()
        {
            ZeroTile = new UnityTile(StartingTile, 0, 0);

            // Right alignments step x by -1 and top alignments step y by -1; any other value steps
            // by +1.
            var alignmentOffset = new Vector2Int(GetHorizontalDirection(), GetVerticalDirection());
            
            InitializeTiles(alignmentOffset);
            InitializeBorderTiles(alignmentOffset);
        }

        private void InitializeTiles(Vector2Int tilesDirection)
        {
            Tiles = new UnityTile[Width,Height];
            
            for (var x = 0; x < Width; x++)
            {
                for (var y = 0; y < Height; y++)
                {
                    // Tiles[x, y] holds the tile at grid position (x*dx, y*dy), so with RightTop,
                    // Tiles[2,1] is the tile at (-2,-1).
                    Tiles[x, y] = ZeroTile.OffsetTile(x * tilesDirection.x, y * tilesDirection.y);
                }
            }
        }

        private void InitializeBorderTiles(Vector2Int tilesDirection)
        {
            // With no positive border size, the list created in the constructor stays empty.
            if (BorderSize.x <= 0 && BorderSize.y <= 0)
            {
                return;
            }
            
            BorderTile = new List<UnityTile>();
            for (var x = -BorderSize.x; x < Width + BorderSize.x; x++)
            {
                for (var y = -BorderSize.y; y < Height + BorderSize.y; y++)
                {
                    // Only cells outside the inner block are added; Width 3, Height 2 and border
                    // (1,1) scan 5 x 4 = 20 cells and keep 14.
                    if (x < 0 || x >= Width || y < 0 || y >= Height)
                    {
                        BorderTile.Add(ZeroTile.OffsetTile(x * tilesDirection.x, y * tilesDirection.y));
                    }
                }
            }
        }
        
        private int GetHorizontalDirection()
        {
            if (TileGridAlignment == TileGridAlignment.RightTop || TileGridAlignment == TileGridAlignment.RightBottom)
            {
                return -1;
            }

            return 1; 
        }

        private int GetVerticalDirection()
        {
            if (TileGridAlignment == TileGridAlignment.RightTop || TileGridAlignment == TileGridAlignment.LeftTop)
            {
                return -1;
            }

            return 1;
        }

        /// <summary>
        /// Returns the Unity-space rectangle covering the grid. Each tile is a square of the zero
        /// tile's mapped size, and the zero tile's corner sits at the origin.
        /// </summary>
        public Rect GetGridBound(IPositionMapper positionMapper, bool includeBorder = false)
        {
            var tileSize = positionMapper.GetUnityTileSize(ZeroTile.GetTsmCoordinate());

            var mapWidth = Width;
            var mapHeight = Height;
            
            if (includeBorder)
            {
                mapWidth += BorderSize.x * 2;
                mapHeight += BorderSize.y * 2;
            }

            var mapSize = new Vector2(tileSize * mapWidth, tileSize * mapHeight);
            var cornerPoint = includeBorder
                ? new Vector2(Width + BorderSize.x, Height + BorderSize.y)
                : new Vector2(Width, Height);
            var cornerOffset = includeBorder
                ? new Vector2(BorderSize.x, BorderSize.y)
                : Vector2.zero;

            // Grids that grow in the negative direction start at the far tile's corner. Width 3,
            // tile size 10 and RightTop give x from -20 to 10; LeftBottom with border 1 gives x
            // from -10 to 40.
            var xOffset = GetHorizontalDirection() < 0 ? -tileSize * (cornerPoint.x - 1) : -tileSize * cornerOffset.x;
            var yOffset = GetVerticalDirection() < 0 ? -tileSize * (cornerPoint.y - 1) : -tileSize * cornerOffset.y;
            
            return new Rect(new Vector2(xOffset , yOffset), mapSize);
        }
 
        public IEnumerator<UnityTile> GetEnumerator()
        {
            return GetTiles();
        }

        private IEnumerator<UnityTile> GetTiles()
        {
            // Walks column by column, x outer and y inner, over the inner block only.
            for (var x = 0; x < Width; x++)
            {
                for (var y = 0; y < Height; y++)
                {
                    yield return Tiles[x, y];
                }
            }
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Linear scan over the inner tiles comparing Google coordinates, so border tiles never
        /// count.
        /// </summary>
        public bool Contains(GoogleGeoTileCoordinate geoTileCoordinate)
        {
            foreach (var tile in this)
            {
                if (tile.GoogleTile.GetGoogleCoordinate().Equals(geoTileCoordinate))
                {
                    return true;
                }
            }

            return false;
        }
        
        public override string ToString()
        {
            return $"{ZeroTile.GoogleTile}_W-{Width}_H-{Height}_A-{TileGridAlignment}";
        }
    }
}
