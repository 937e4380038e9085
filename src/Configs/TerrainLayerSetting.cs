/*
 * Defines one terrain layer group as an asset: an order value, edge brush settings, noise-scaled
 * terrain layers and the OSM tags it applies to. Contains reports whether a given tag is among
 * those tags.
 */
using MapOperator.Runtime.Data;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    [CreateAssetMenu(menuName = "MapOperator/Terrain/LayerSetting", fileName = "TerrainLayerSetting", order = 0)]
    public class TerrainLayerSetting : ScriptableObject
    {
        public int Order;
        public EdgeSetting Edge;
        public NoiseTerrainLayer[] TerrainLayers;
        public OsmTag[] OsmTags;

        /// <summary>
        /// Linear scan using OsmTag's == operator, returning false when the array is empty.
        /// </summary>
        public bool Contains(OsmTag osmTag)
        {
            foreach(OsmTag checkedTag in OsmTags)
            {
                if (checkedTag == osmTag)
                    return true;
            }

            return false;
        }

        [System.Serializable]
        public struct EdgeSetting
        {
            public bool Enable;
            public float SizeMin;
            public float SizeMax;
            public Texture2D[] Brushes;
            [Range(0, 1)]
            public float Interval;
        }
    }
}
