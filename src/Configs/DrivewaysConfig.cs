using System.Collections.Generic;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Settings of the driveways laid from building entrances to the nearest road.
    /// </summary>
    [CreateAssetMenu(fileName = "DrivewaysConfig", menuName = "MapOperator/Driveways/Config")]
    public class DrivewaysConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private Material material;
        [SerializeField] private Meter drivewayWidth = new Meter(3);

        /// <summary>
        /// Width of the pavement beside the road, kept free of the driveway like the road itself.
        /// </summary>
        [SerializeField] private Meter pavementThickness = new Meter(1.5f);

        /// <summary>
        /// Entrances farther than this from the road edge get no driveway.
        /// </summary>
        [SerializeField] private Meter maxLength = new Meter(30);

        /// <summary>
        /// Height of the strip above the ground, in world units, so it shows over the terrain.
        /// </summary>
        [SerializeField] private float yAltitude = 0.02f;

        /// <summary>
        /// The GameObject each driveway is made from; a plain object with a mesh renderer when
        /// empty.
        /// </summary>
        public GameObject Prefab => prefab;

        public Material Material => material;

        public Meter DrivewayWidth => drivewayWidth;

        public Meter PavementThickness => pavementThickness;

        public Meter MaxLength => maxLength;

        public float YAltitude => yAltitude;

        public override IEnumerable<GameObject> GetGameObjects()
        {
            if (prefab != null)
            {
                yield return prefab;
            }
        }
    }
}
