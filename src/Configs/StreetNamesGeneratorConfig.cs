/*
 * Holds settings for street name labels: the TextMeshPro prefab to place, the label altitude, and
 * the spacing in meters between names.
 */
using MapOperator.Runtime.Utils.Metrics;
using TMPro;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class StreetNamesGeneratorConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private TextMeshPro _prefab;
        public TextMeshPro Prefab => _prefab;
        
        [SerializeField] private float _altitude;
        public float Altitude => _altitude;

        [SerializeField, Tooltip("Distance between street names")]
        private Meter _distance;

        public Meter Distance => _distance;
    }
}
