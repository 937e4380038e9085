/*
 * Holds the material used for water meshes.
 */
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class WaterMeshConfig : MapObjectsGeneratorConfig
    {
        [SerializeField]
        private Material material;
        public Material Material => material;
    }
}
