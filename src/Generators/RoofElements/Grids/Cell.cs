/*
 * Immutable column and row coordinate used as the key of RoofElementsGrid's position maps.
 * Equality and hashing cover both indices, so two cells with the same pair find the same entry.
 */
using System;

namespace MapOperator.Runtime.Generators.RoofElements.Grids
{
    public readonly struct Cell : IEquatable<Cell>
    {
        public int ColumnIndex { get; }
        public int RowIndex { get; }

        public Cell(int columnIndex, int rowIndex)
        {
            ColumnIndex = columnIndex;
            RowIndex = rowIndex;
        }

        public bool Equals(Cell other)
        {
            return ColumnIndex == other.ColumnIndex && RowIndex == other.RowIndex;
        }

        public override bool Equals(object obj)
        {
            return obj is Cell other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ColumnIndex, RowIndex);
        }
    }
}
