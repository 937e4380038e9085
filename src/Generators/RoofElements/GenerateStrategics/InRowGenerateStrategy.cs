/*
 * Fills one whole row. It picks a random accessible cell, takes every still-free cell in that
 * cell's row, and creates an element at each.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Generators.RoofElements.Grids;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements.GenerateStrategics
{
    public class InRowGenerateStrategy : RoofElementsGenerateStrategy
    {
        public InRowGenerateStrategy(Transform parent, MetricUnits metricUnits, RoofElementsGrid roofElementsGrid,
            Building building, List<Bounds> occupiedSpaces) : base(parent, metricUnits, roofElementsGrid, building,
            occupiedSpaces)
        {
        }

        protected override IList<RoofElement> GenerateElements()
        {
            var roofElements = new List<RoofElement>();

            // The loop repeats only while the list is still empty, so a pass whose created
            // elements were all left out of the list tries another random row.
            while (roofElements.Count == 0)
            {
                Cell randomPosition;
                if (RoofElementsGrid.HasAccessibleCell())
                {
                    randomPosition = RoofElementsGrid.GetRandomAccessibleCell();
                }
                else
                {
                    return roofElements;
                }

                var row = RoofElementsGrid.GetRow(randomPosition.RowIndex);
                // Returns empty when the row has no free cells. GetRow also returns an empty list
                // when the grid holds no positions at all.
                if (row.Count == 0)
                {
                    return roofElements;
                }

                foreach (var cell in row)
                {
                    roofElements.AddNotNull(CreateElement(cell));
                }
            }

            return roofElements;
        }
    }
}
