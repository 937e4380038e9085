/*
 * Immutable grid cell holding integer coordinates and its size; its world-position helpers defer
 * to GridHelper, which maps X to world x and Y to world z.
 */
using UnityEngine;

namespace Utilities.Grids
{
    public readonly struct Cell
    {
        public readonly int X;
        public readonly int Y;

        public readonly float Size;
        
        public Cell(int x, int y, float size)
        {
            X = x;
            Y = y;
            Size = size;
        }

        public Vector3 ToWorldPosition()
        {
            return GridHelper.CellToWorldPosition(X, Y, Size);
        }
        public Vector3 ToWorldPosition(Vector3 gridOrigin)
        {
            return GridHelper.CellToWorldPosition(X, Y, Size, gridOrigin);
        }
        public override string ToString()
        {
            // X 3, Y 4 and Size 2 print as "3x4y2size".
            return $"{X}x{Y}y{Size}size";
        }
    }
}
