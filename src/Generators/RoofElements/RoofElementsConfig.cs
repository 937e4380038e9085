/*
 * Holds the settings for roof element generation: the drafts, a path string, the smallest building
 * surface that gets elements, a target element count and a switch for instanced drawing.
 * GetGameObjects yields each draft's prefab in list order.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.RoofElements
{
    public class RoofElementsConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private bool enableDrawMeshInstanced = false;
        [SerializeField] private int minimalElementsCount;
        
        [SerializeField,HideInInspector] private List<RoofElementDraft> roofElements;
        [HideInInspector]
        public string elementsPath;
        public override IEnumerable<GameObject> GetGameObjects()
        {

            foreach (var element in this.RoofElements)
            {
                yield return element.Prefab;
            }
        }

        public bool EnableDrawMeshInstanced => enableDrawMeshInstanced;
        /// <summary>
        /// The generator skips any building or building part whose surface is below this value.
        /// </summary>
        public Meter minSurface = (Meter) 200;
        
        public List<RoofElementDraft> RoofElements => roofElements;
        public int MinimalElementsCount => minimalElementsCount;

        private void ValidateDrafts()
        {
            // Unity's overloaded null check also matches draft assets that have been destroyed.
            roofElements.RemoveAll(d => d == null);
        }
    }
}
