/*
 * Takes the wall from GetLongestWall, drops a random number of its cells at random positions, and
 * creates elements on the remaining cells from last to first.
 */
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements.GenerateStrategics
{
    public class RandomOnLongestWallGenerateStrategy : RoofElementsGenerateStrategy
    {
        public RandomOnLongestWallGenerateStrategy(Transform parent, MetricUnits metricUnits,
            RoofElementsGrid roofElementsGrid, Building building, List<Bounds> occupiedSpaces) : base(parent,
            metricUnits, roofElementsGrid, building, occupiedSpaces)
        {
        }

        protected override IList<RoofElement> GenerateElements()
        {
            var wall = RoofElementsGrid.GetLongestWall();
            // Null and empty walls both yield an empty list here, whereas
            // LongestWallGenerateStrategy returns null for a null wall.
            if (wall == null || wall.Count == 0)
            {
                return new List<RoofElement>();
            }

            var itemsToRemove = Random.NextInt(0, wall.Count - 1);
            for (var i = 0; i < itemsToRemove; i++)
            {
                // Removing from wall does not touch the grid, because GetLongestWall returns a
                // list newly built by GetRow or GetColumn.
                wall.RemoveAt(Random.NextInt(0, wall.Count - 1));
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
