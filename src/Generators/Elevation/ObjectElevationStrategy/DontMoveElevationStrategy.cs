/*
 * Leaves objects where they are; mapping a type to it keeps those objects out of the default
 * move-up strategy.
 */
using MapOperator.Runtime.MapObjects;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    public class DontMoveElevationStrategy : IObjectElevationStrategy
    {
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
        }
    }
}
