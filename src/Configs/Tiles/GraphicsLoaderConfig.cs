/*
 * Asset holding three loader settings: a radius, a count of parents to load, and whether root
 * tiles may be disposed.
 */
using UnityEngine;
// ReSharper disable InconsistentNaming

namespace MapOperator.Runtime.Configs.Tiles
{
    [CreateAssetMenu(menuName = "MapOperator/Configs/GraphicsLoaderConfig", fileName = "GraphicsLoaderConfig")]
    public class GraphicsLoaderConfig : ScriptableObject
    {
        public int Radius => radius;
        public int ParentsToLoad => parentsToLoad;
        public bool AllowDisposingRootTiles => allowDisposingRootTiles;
        
        [SerializeField]
        private int radius;
        /// <summary>
        /// Defaults to 1. Radius and allowDisposingRootTiles default to 0 and false.
        /// </summary>
        [SerializeField]
        private int parentsToLoad = 1;
        [SerializeField]
        private bool allowDisposingRootTiles;
    }
}
