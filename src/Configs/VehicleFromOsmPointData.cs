/*
 * Pairs a set of OSM points with the vehicle set to draw from, as a serializable entry for
 * inspector-edited configs.
 */
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Drafts.Vehicles;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    [System.Serializable]
    public class VehicleFromOsmPointData
    {
        [SerializeField] private OsmPointsSet _osmPointSet;
        public OsmPointsSet OsmPointSet => _osmPointSet;

        [SerializeField] private VehicleSet _vehicleSet;
        public VehicleSet VehicleSet => _vehicleSet;
    }
}
