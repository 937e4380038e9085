/*
 * Places vehicles on the road's own segments with the base class's spacing and collision logic.
 * Optionally it places them only while the segments head one way.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts.Vehicles;
using MapOperator.Runtime.MapObjects;
using TriangleNet.Geometry;
using UnityEngine;
using RTreeLib = RBush.RTree<MapOperator.Runtime.MapObjects.Vehicle>;

namespace MapOperator.Runtime.Generators.Vehicles.Strategy
{
    public class RoadStrategy : VehicleGenerationStrategy
    {
        private readonly bool _onlyOneSide;

        public RoadStrategy(RTreeLib tree,
            RoadData roadData, VehicleConfig[] vehicles,
            Transform parent,
            float minVerticalSpacing, float maxVerticalSpacing,
            float chanceToSpawn,
            bool onlyOneSide,
            float spread, float distanceFromIntersection) :
            base(tree, roadData, vehicles, parent, minVerticalSpacing, maxVerticalSpacing,
                chanceToSpawn, spread, distanceFromIntersection
            )
        {
            _onlyOneSide = onlyOneSide;
        }

        public override List<Vehicle> Generate()
        {
            List<Vehicle> result = new List<Vehicle>();
            foreach (var segment in Segments)
            {
                // Heading is atan2(x, z) in degrees, which lies in (-180, 180]. Direction (1,0,0)
                // gives 90 and is kept; (-1,0,0) gives -90. At the first negative heading the
                // method returns what it has so far, so later segments are not visited either.
                if (_onlyOneSide && (Mathf.Atan2(segment.Direction.x, segment.Direction.z)) * Mathf.Rad2Deg < 0)
                    return result;
                result.AddRange(GenerateVehiclesOnSegment(segment));
            }

            return result;
        }
    }
}
