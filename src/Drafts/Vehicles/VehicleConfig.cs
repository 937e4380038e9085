/*
 * Serializable pairing of a vehicle draft with a probability limited to 0–1 in the inspector.
 */
using UnityEngine;

namespace MapOperator.Runtime.Drafts.Vehicles
{
    [System.Serializable]
    public class VehicleConfig 
    {
        [SerializeField]
        private VehicleDraft _vehicleDraft;

        [SerializeField]
        [Range(0,1)]
        private float _probability;
        public VehicleDraft VehicleDraft => _vehicleDraft;
        public float Probability => _probability;
    }
}
