/*
 * Converts between grid cells, world positions and flat indices for a square-cell grid lying in
 * the XZ plane. Cell coordinates are scaled by the cell size and shifted by an optional origin to
 * reach world space, and world points are floored back into cells. Indices are row-major, with
 * gridWidth cells per row. The overloads without an origin use Vector3.zero.
 */
using UnityEngine;

namespace Utilities.Grids
{
    public static class GridHelper
    {
        public static Vector3 CellToWorldPosition(Cell cell)
        {
            return CellToWorldPosition(cell.X, cell.Y, cell.Size);
        }
        public static Vector3 CellToWorldPosition(Cell cell, Vector3 gridOrigin)
        {
            return CellToWorldPosition(cell.X, cell.Y, cell.Size, gridOrigin);
        }
        public static Vector3 CellToWorldPosition(int x, int y, float cellSize)
        {
            return CellToWorldPosition(x, y, cellSize, Vector3.zero);
        }
        
        public static Vector3 CellToWorldPosition(int x, int y, float cellSize, Vector3 gridOrigin)
        {
            // Grid Y becomes world z, and world y is taken from the origin alone.
            var cell = new Vector3(x, 0, y);
            return cell * cellSize + gridOrigin;
        }

        public static Cell WorldToCellPosition(Vector3 worldPosition, float cellSize)
        {
            return WorldToCellPosition(worldPosition, cellSize, Vector3.zero);
        }

        public static Cell WorldToCellPosition(Vector3 worldPosition, float cellSize,  Vector3 gridOrigin)
        {
            var newPosition = worldPosition - gridOrigin;
            // Flooring rather than truncating keeps points just below the origin in negative
            // cells: with size 10, x = -3 gives -1, not 0.
            var x = Mathf.FloorToInt((newPosition).x / cellSize);
            var y = Mathf.FloorToInt((newPosition).z / cellSize);

            return new Cell(x, y, cellSize);
        }

        public static int CellToIndex(int x, int y, int gridWidth)
        {
            // Row-major order: in a grid 5 wide, cell (2,3) becomes 3*5+2 = 17.
            return y * gridWidth + x;
        }

        public static Cell IndexToCell(int index, float cellSize, int gridWidth)
        {
            var x = index % gridWidth;
            // Reverses CellToIndex: index 17 with width 5 gives x = 2 and y = (17-2)/5 = 3.
            var y = (index - x) / gridWidth;
            return new Cell(x, y, cellSize);
        }
        public static bool IsOutOfBound(Cell cell, int gridWidth, int gridHeight)
        {
            return IsOutOfBound(cell.X, cell.Y, gridWidth, gridHeight);

        }
        public static bool IsOutOfBound(int x, int y, int gridWidth, int gridHeight)
        {
            return x < 0 || y < 0 || x >= gridWidth || y >= gridHeight;
        }
        public static float CalculateCellSize(int gridWidth, float size)
        {
            // A span of 100 split over 20 cells gives cells of size 5.
            return size / gridWidth;
        }
    }
}
