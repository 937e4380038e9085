/*
 * Places parked vehicles beside a road. For each usable segment it builds two lines, each shifted
 * out from the centre by 1.3 times the centre-to-edge offset. It then hands the left line, the
 * right line or both to the base class's GenerateVehiclesOnSegment, which spaces the vehicles and
 * rejects overlaps through the shared R-tree.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts.Vehicles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;
using RTreeLib = RBush.RTree<MapOperator.Runtime.MapObjects.Vehicle>;

namespace MapOperator.Runtime.Generators.Vehicles.Strategy
{
    public class RoadSideStrategy : VehicleGenerationStrategy
    {
        private readonly bool _randomRotation;
        private readonly Side _side;

        public RoadSideStrategy(RTreeLib tree, RoadData roadData, VehicleConfig[] vehicles, Transform parent,
            float minVerticalSpacing, float maxVerticalSpacing,
            float chanceToSpawn, Side side,
            bool randomRotation, float spread, float distanceFromIntersection
        ) :
            base(tree, roadData, vehicles, parent, minVerticalSpacing, maxVerticalSpacing, chanceToSpawn,
                spread, distanceFromIntersection)
        {
            _side = side;
            _randomRotation = randomRotation;
        }

        public override List<Vehicle> Generate()
        {
            List<Vehicle> result = new List<Vehicle>();

            for (int i = 0; i < Segments.Count; i++)
            {
                // This is the offset vector from the segment's centre line to the road edge.
                // Scaling it by 1.3 puts each lane just outside that edge.
                Vector3 distance = Segments[i].GetDistanceFromCenterToEdge(RoadData.GetRoadThickness());
                // Built from b to a, the reverse of the source segment. With random rotation off,
                // vehicles on this side therefore face the opposite way from the right side.
                Segment3 leftLane = new Segment3(
                    Segments[i].b + distance * 1.3f,
                    Segments[i].a + distance * 1.3f
                );
                // Keeps the source order a to b, shifted to the other side by subtracting the
                // offset.
                Segment3 rightLane = new Segment3(
                    Segments[i].a - distance * 1.3f,
                    Segments[i].b - distance * 1.3f
                );

                switch (_side)
                {
                    case Side.Left:
                        result.AddRange(GenerateVehiclesOnSegment(leftLane, _randomRotation));
                        break;
                    case Side.Right:
                        result.AddRange(GenerateVehiclesOnSegment(rightLane, _randomRotation));
                        break;
                    case Side.Both:
                        // The left side is filled first, so right-side candidates are tested
                        // against left-side vehicles already in the tree.
                        result.AddRange(GenerateVehiclesOnSegment(leftLane, _randomRotation));
                        result.AddRange(GenerateVehiclesOnSegment(rightLane, _randomRotation));
                        break;
                    default:
                        // Reached only for a Side value outside the three named members, such as
                        // an integer cast to Side.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return result;
        }


        public enum Side
        {
            Left,
            Right,
            Both
        }
    }
}
