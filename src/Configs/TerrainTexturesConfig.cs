/*
 * Gathers terrain texturing settings: a material, default noise layers, tree-area layers with a
 * brush size range and brushes, and per-tag layer setting assets.
 */
using MapOperator.Runtime.Data;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class TerrainTexturesConfig : GeneratorConfig
    {
        public Material Material;
        public NoiseTerrainLayer[] DefaultLayers;
        public TerrainTreeLayerSettings terrainTreeSettings;
        public TerrainLayerSetting[] layers;

        [System.Serializable]
        public struct TerrainTreeLayerSettings
        {
            public TerrainLayer[] Layers;
            public float MinSize;
            public float MaxSize;
            public Texture2D[] Brushes;
        }
    }
}
