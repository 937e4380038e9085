/*
 * Places roof elements in a checkerboard pattern: columns are visited from last to first, every
 * second row within each from the bottom up, and cells the grid reports as occupied are skipped.
 */
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements.GenerateStrategics
{
    public class ChessStrategy : RoofElementsGenerateStrategy
    {
        public ChessStrategy(Transform parent, MetricUnits metricUnits, RoofElementsGrid roofElementsGrid,
            Building building, List<Bounds> occupiedSpaces) : base(parent, metricUnits, roofElementsGrid, building,
            occupiedSpaces)
        {
        }

        protected override IList<RoofElement> GenerateElements()
        {
            var roofElements = new List<RoofElement>();
            for (var column = RoofElementsGrid.ColumnCount - 1; column >= 0; column--)
            {
                // Even columns start at the last row and odd columns at the row above it, so
                // neighbouring columns alternate: with RowCount 6, even columns get rows 5, 3, 1
                // and odd columns get rows 4, 2, 0.
                var columnParity = column % 2 == 0 ? 1 : 2;
                for (var row = RoofElementsGrid.RowCount - columnParity; row >= 0; row -= 2)
                {
                    if (RoofElementsGrid.IsPositionOccupy(column, row))
                    {
                        continue;
                    }

                    var element = CreateElement(column, row);
                    roofElements.AddNotNull(element);
                }
            }

            return roofElements;
        }
    }
}
