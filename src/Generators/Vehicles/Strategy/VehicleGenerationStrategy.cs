/*
 * Base for placing vehicles on one road. The constructor takes the road's usable segments, trimmed
 * by distanceFromIntersection, and the road's own random generator. Subclasses call
 * GenerateVehiclesOnSegment for each line they derive. Placement steps along a segment in
 * normalized fractions and picks vehicles by weight. A vehicle is admitted only if its scaled AABB
 * overlaps nothing in the shared R-tree, and it is then inserted there so that later segments,
 * sides and strategies see it.
 */
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts.Vehicles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using RBush;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Vehicles.Strategy
{
    public abstract class VehicleGenerationStrategy
    {
        private readonly RTree<Vehicle> _tree;

        private readonly float _chanceToSpawn;
        private readonly float _maxVerticalSpacing;
        private readonly float _minVerticalSpacing;
        private readonly Transform _parent;
        private readonly VehicleConfig[] _vehicles;
        /// <summary>
        /// Weights that match _vehicles by index, read by GetRandom in RandomVehicle.
        /// </summary>
        private readonly float[] _vehicleSpawnChance;
        private readonly float _spread;
        protected readonly RoadData RoadData;
        protected readonly List<Segment3> Segments;
        /// <summary>
        /// Not readonly, so the struct's state advances between draws instead of a copy being used.
        /// </summary>
        private Random _random;

        public abstract List<Vehicle> Generate();

        protected VehicleGenerationStrategy(
            RTree<Vehicle> tree,
            RoadData roadData,
            VehicleConfig[] vehicles,
            Transform parent,
            float minVerticalSpacing, float maxVerticalSpacing,
            float chanceToSpawn,
            float spread,
            float distanceFromIntersection
        )
        {
            _tree = tree;
            RoadData = roadData;
            Segments = RoadData.GetAvailableSegments(distanceFromIntersection);

            _random = roadData.GetRandom();
            _vehicles = vehicles;
            _vehicleSpawnChance = vehicles.Select(v => v.Probability).ToArray();
            _parent = parent;
            _minVerticalSpacing = minVerticalSpacing;
            _maxVerticalSpacing = maxVerticalSpacing;
            _chanceToSpawn = chanceToSpawn;
            _spread = spread;
        }

        protected List<Vehicle> GenerateVehiclesOnSegment(Segment3 segment, bool randomRotation = false)
        {
            List<Vehicle> result = new List<Vehicle>();

            VehicleConfig vehicle = RandomVehicle();
            // Only the first vehicle drawn is checked against the segment length. A segment
            // shorter than that vehicle gets no vehicles at all.
            if (vehicle.VehicleDraft.bounds.size.x > segment.Length)
                return result;
            // Steps are fractions of the segment. A 4.5-long vehicle on a 30-long segment starts
            // at 0.15. A later spacing of 6 adds 0.2, giving 0.35, and stepping continues while
            // the fraction stays below 1.
            float distanceBetween = vehicle.VehicleDraft.bounds.size.x / segment.Length;

            for (var i = distanceBetween; i < 1; i += distanceBetween)
            {
                // Spawns with probability _chanceToSpawn. A skipped slot still advances by a newly
                // drawn spacing and vehicle.
                if (_chanceToSpawn > _random.NextFloat(0, 1))
                {
                    Vehicle newVehicle = CreateVehicle(vehicle.VehicleDraft, segment.GetPoint(i), segment.Direction,
                        randomRotation);
                    // The box scaled by _spread is searched, and any hit discards the candidate,
                    // so vehicles placed earlier keep their space.
                    if (_tree.Search(newVehicle.AABB.Scale(_spread)).Count <= 0)
                    {
                        _tree.Insert(newVehicle);
                        result.Add(newVehicle);
                    }
                }
                vehicle = RandomVehicle();
                distanceBetween = RandomSpacing() / segment.Length;

            }
            return result;
        }

        private Vehicle CreateVehicle(VehicleDraft vehicleDraft, Vector3 position, Vector3 lookDirection,
            bool randomRotation)
        {
            // Random rotation ignores the segment direction and turns only about the Y axis.
            var rotation = randomRotation
                ? Quaternion.Euler(0, _random.NextFloat(0, 360), 0)
                : Quaternion.LookRotation(lookDirection);
            return new Vehicle(
                vehicleDraft,
                position: position,
                rotation: rotation,
                parent: _parent
            );
        }

        private VehicleConfig RandomVehicle()
        {
            return _vehicles.GetRandom(_vehicleSpawnChance, _random);
        }


        private float RandomSpacing()
        {
            return _random.NextFloat(_minVerticalSpacing, _maxVerticalSpacing);
        }
    }
}
