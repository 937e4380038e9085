/*
 * Holds the single tunnel prefab as a colliding-object config.
 */
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class TunnelsConfig : CollidingObjectConfig
    {
        [SerializeField] private GameObject tunnelPrefab;
        public GameObject TunnelPrefab => tunnelPrefab;
    }
}
