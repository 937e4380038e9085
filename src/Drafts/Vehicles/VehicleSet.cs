/*
 * Asset that configures vehicle placement along roads and turns that configuration into a
 * placement strategy for one road. GetVehicleGenerationStrategy averages the asset's spawn chance
 * with a per-tile chance and converts the meter spacings to world units. It then picks
 * RoadStrategy or RoadSideStrategy according to the configured generation type. The side variants
 * first draw a road side from the supplied random generator.
 */
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Vehicles.Strategy;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using RBush;
using Unity.Mathematics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts.Vehicles
{
    [CreateAssetMenu(fileName = "VehicleSet", menuName = "MapOperator/Vehicle/Set")]
    public class VehicleSet : ScriptableObject
    {
        [SerializeField] private VehiclesGenerationType VehiclesGenerationType;
        [Utils.Attributes.OsmTagInfo.OsmValue(new[] { "highway" })] public string[] roadTypes = { "any" };
        [SerializeField] private VehicleConfig[] _vehicles;
        /// <summary>
        /// Spacing limits are authored in meters within [0, 1000] and are converted to world units
        /// through MetricUnits before they reach a strategy.
        /// </summary>
        [SerializeField, MeterRange(0, 1000)] private Meter minSpacingBetweenVehicles;
        [SerializeField, MeterRange(0, 1000)] private Meter maxSpacingBetweenVehicles;
        [SerializeField, Range(0, 1)] private float chanceToSpawnVehicle;
        [SerializeField, Range(0, 100)] private float spread;

        public VehicleConfig[] VehicleConfigs => _vehicles;
        
        public VehicleGenerationStrategy GetVehicleGenerationStrategy(RTree<Vehicle> tree, RoadData roadData, MetricUnits metricUnits,
            Transform parent, Unity.Mathematics.Random rng, float fromTileChanceToSpawn, float distanceFromIntersection)
        {
            // An equal-weight average: an asset chance of 0.4 with a tile chance of 0.8 gives 0.6,
            // and both at 1 keep it at 1.
            var chance = (chanceToSpawnVehicle + fromTileChanceToSpawn) / 2;
            switch (VehiclesGenerationType)
            {
                case VehiclesGenerationType.Road:
                    return new RoadStrategy(tree, roadData, _vehicles, parent,
                        metricUnits.MeterToWorldUnits(minSpacingBetweenVehicles),
                        metricUnits.MeterToWorldUnits(maxSpacingBetweenVehicles),
                        chance, false, spread, distanceFromIntersection);
                // Same as Road, but with the one-way flag passed as true.
                case VehiclesGenerationType.RoadOneWay:
                    return new RoadStrategy(tree, roadData, _vehicles, parent,
                        metricUnits.MeterToWorldUnits(minSpacingBetweenVehicles),
                        metricUnits.MeterToWorldUnits(maxSpacingBetweenVehicles),
                        chance, true, spread, distanceFromIntersection);
                // The braces scope randSide to this case. Unity.Mathematics.Random is a struct
                // passed by value, so this draw advances only this method's copy and not the
                // caller's generator.
                case VehiclesGenerationType.RoadSide:
                {
                    var randSide = rng.GetRandom<RoadSideStrategy.Side>();
                    return new RoadSideStrategy(tree, roadData, _vehicles, parent,
                        metricUnits.MeterToWorldUnits(minSpacingBetweenVehicles),
                        metricUnits.MeterToWorldUnits(maxSpacingBetweenVehicles),
                        chance, randSide, false, spread, distanceFromIntersection);
                }
                // Same side draw as RoadSide, with the rotated flag passed as true.
                case VehiclesGenerationType.RoadSideRotated:
                {
                    var randSide = rng.GetRandom<RoadSideStrategy.Side>();
                    return new RoadSideStrategy(tree, roadData, _vehicles, parent,
                        metricUnits.MeterToWorldUnits(minSpacingBetweenVehicles),
                        metricUnits.MeterToWorldUnits(maxSpacingBetweenVehicles),
                        chance, randSide, true, spread, distanceFromIntersection);
                }
                // A generation type without a case here throws ArgumentOutOfRangeException.
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
