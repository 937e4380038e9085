/*
 * Stores road mesh settings: a material, a smoothing angle defaulting to 15, and a road width
 * defaulting to 2.
 */
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class RoadMeshConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private int roadWidth = 2;
        [SerializeField] private int smoothingAngle = 15;

        public int SmoothingAngle => smoothingAngle;

        [SerializeField] private Material material;
        public Material Material => material;
    }
}
