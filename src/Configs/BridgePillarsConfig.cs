using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Settings of the pillars under bridges: the prefab and its width in metres, the steepest
    /// stretch of bridge (degrees) that still gets a pillar, the metres between pillars, and the
    /// clearance from other roads as a multiple of the pillar width.
    /// </summary>
    public class BridgePillarsConfig : CollidingObjectConfig
    {
        [SerializeField] private GameObject pillarPrefab;
        [SerializeField] private float pillarSize = 2f;
        [SerializeField] private float maxSlopeAngle = 10f;
        [SerializeField] private float minDistanceBetween = 30f;
        [SerializeField] private float minDistanceFromRoads = 1.5f;

        public GameObject PillarPrefab => pillarPrefab;

        public float PillarSize => pillarSize;

        public float MaxSlopeAngle => maxSlopeAngle;

        public float MinDistanceBetween => minDistanceBetween;

        public float MinDistanceFromRoads => minDistanceFromRoads;

        public override IEnumerable<GameObject> GetGameObjects()
        {
            if (pillarPrefab != null)
            {
                yield return pillarPrefab;
            }
        }
    }
}
