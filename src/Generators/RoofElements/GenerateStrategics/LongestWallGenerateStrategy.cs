/*
 * Creates an element on every cell of the wall chosen by RoofElementsGrid.GetLongestWall, walking
 * the wall's cells from last to first.
 */
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements.GenerateStrategics
{
    public class LongestWallGenerateStrategy : RoofElementsGenerateStrategy
    {
        public LongestWallGenerateStrategy(Transform parent, MetricUnits metricUnits,
            RoofElementsGrid roofElementsGrid, Building building, List<Bounds> occupiedSpaces) : base(parent,
            metricUnits, roofElementsGrid, building, occupiedSpaces)
        {
        }

        protected override IList<RoofElement> GenerateElements()
        {
            var wall = RoofElementsGrid.GetLongestWall();
            // GetLongestWall always returns a list, which is empty when no cell is free, so that
            // case ends as an empty list from the loop. A null wall makes this method return null
            // rather than an empty list.
            if (wall == null)
            {
                return null;
            }

            var elements = new List<RoofElement>();
            for (var index = wall.Count - 1; index >= 0; index--)
            {
                var cell = wall[index];
                elements.AddNotNull(CreateElement(cell));
            }

            return elements;
        }
    }
}
