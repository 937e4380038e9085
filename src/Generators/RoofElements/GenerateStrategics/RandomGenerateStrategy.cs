/*
 * Scatters a random number of elements on randomly drawn accessible cells and stops early once the
 * grid has no accessible cell left.
 */
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements.GenerateStrategics
{
    public class RandomGenerateStrategy : RoofElementsGenerateStrategy
    {
        public RandomGenerateStrategy(Transform parent, MetricUnits metricUnits, RoofElementsGrid roofElementsGrid,
            Building building, List<Bounds> occupiedSpaces) : base(parent, metricUnits, roofElementsGrid, building,
            occupiedSpaces)
        {
        }

        protected override IList<RoofElement> GenerateElements()
        {
            var roofElements = new List<RoofElement>();
            // The upper bound is five percent of MAXElements, truncated by the int cast: with
            // MAXElements 100 it is 5, and with 30 it is 1.
            var elementsCount = Random.NextInt(0, (int) (MAXElements * 0.05f));
            for (var i = 0; i < elementsCount; i++)
            {
                // This is checked on every pass because GetRandomAccessibleCell throws when
                // nothing is accessible.
                if (RoofElementsGrid.HasAccessibleCell())
                {
                    var randomCell = RoofElementsGrid.GetRandomAccessibleCell();
                    roofElements.AddNotNull(CreateElement(randomCell));
                }
                else
                {
                    return roofElements;
                }
            }

            return roofElements;
        }
    }
}
