/*
 * Holds vehicle generation settings: vehicle sets, placement spacing, a density scale and sets
 * tied to OSM points. It gathers every prefab used by both kinds of set and maps a prefab back to
 * its draft. Both lookups walk vehicleSets first and then vehicleFromOsmPointData.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MapOperator.Runtime.Drafts.Vehicles;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class VehiclesGeneratorConfig : CollidingObjectConfig
    {
        
        [SerializeField]
        private VehicleSet[] vehicleSets;
        [SerializeField]
        private uint roadsInterval = 2;
        /// <summary>
        /// From the tooltip: at this many buildings on a tile, the set's chance is applied at full
        /// strength.
        /// </summary>
        [Tooltip(
            "The number of buildings on the UnityTile for which there will be 100% (multiplied by chance value comming from VehicleSet) for spawning a vehicle whenever possible")]
        [SerializeField]
        private float maxVehicalsDensityBuildingsCount = 1000f;
        [SerializeField]
        private Meter distanceFromIntersection;

        /// <summary>
        /// Each entry carries its own VehicleSet, which GetGameObjects and GetDraft search after
        /// vehicleSets.
        /// </summary>
        [SerializeField]
        private VehicleFromOsmPointData[] vehicleFromOsmPointData;
        public VehicleSet[] VehicleSets => vehicleSets;
        public uint RoadsInterval => roadsInterval;
        public float MaxVehicalsDensityBuildingsCount => maxVehicalsDensityBuildingsCount;
        public Meter DistanceFromIntersection => distanceFromIntersection;
        public VehicleFromOsmPointData[] VehicleFromOsmPointData => vehicleFromOsmPointData;


        /// <summary>
        /// Returns all gameobject used in vehicle sets, without repetitions
        /// </summary>
        public override IEnumerable<GameObject> GetGameObjects()
        {
            // The set drops prefabs shared by several configs, so each one is yielded once.
            HashSet<GameObject> gameObjects = new HashSet<GameObject>();
            foreach (var vehicleSet in vehicleSets)
            {
                foreach (var vehicleConfig in vehicleSet.VehicleConfigs)
                {
                    gameObjects.Add(vehicleConfig.VehicleDraft.Prefab);
                }
            }
            // Like vehicleSets, this array must not be null, since foreach over null throws.
            foreach (var vehicleFromPoints in vehicleFromOsmPointData)
            {
                foreach (var vehicleConfig in vehicleFromPoints.VehicleSet.VehicleConfigs)
                {
                    gameObjects.Add(vehicleConfig.VehicleDraft.Prefab);
                }
            }
            // As an iterator, the method does nothing until enumerated and then builds the whole
            // set before yielding the first item.
            foreach (var gameObject in gameObjects)
            {
                yield return gameObject;
            }
        }

        /// <summary>
        /// Returns draft for given vehicle on this config
        /// </summary>
        /// <returns>VehicleDraft or null if vehicle isn't included in this config</returns>
        [CanBeNull]
        public VehicleDraft GetDraft(GameObject gameObject)
        {
            // Linear search with the first match winning. If one prefab appears in several
            // configs, the draft from the earliest set is returned, and vehicleSets beat point
            // data.
            foreach (var vehicleSet in vehicleSets)
            {
                foreach (var vehicleConfig in vehicleSet.VehicleConfigs)
                {
                    if (vehicleConfig.VehicleDraft.Prefab == gameObject)
                        return vehicleConfig.VehicleDraft;
                }
            }
            foreach (var vehicleFromPoints in vehicleFromOsmPointData)
            {
                foreach (var vehicleConfig in vehicleFromPoints.VehicleSet.VehicleConfigs)
                {
                    if (vehicleConfig.VehicleDraft.Prefab == gameObject)
                        return vehicleConfig.VehicleDraft;
                }
            }
            // Reached only when no config in either group uses this prefab.
            return null;
        }
    }
}
