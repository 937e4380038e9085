/*
 * Pairs a column index with a length, the number of free cells counted in that column, as built by
 * RoofElementsGrid.GetLongestColumn.
 */
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements.Grids
{
    internal readonly struct Column : IArrangement
    {
        private readonly int _index;
        private readonly int _length;

        public Column(int index, int length)
        {
            _index = index;
            _length = length;
        }

        public int GetIndex()
        {
            return _index;
        }

        public int GetLength()
        {
            return _length;
        }
    }
}
