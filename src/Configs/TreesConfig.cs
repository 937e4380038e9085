/*
 * Configures tree placement from a tree set. It sets a general density, the fraction of roads to
 * plant along, bounds on random trees per tile, tags to generate at, and land types that each
 * carry their own density. By default only natural=wood land is covered, at density 60.
 * GetGameObjects yields the prefab of every element in the set's trees.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Drafts;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class TreesConfig : CollidingObjectConfig
    {
        [SerializeField] private TreeSet treeSet = null;
        [SerializeField, Range(0, 100)] private float density;
        [SerializeField, Range(0,1)] public float percentageOfRoadsToGenerateOn = 0;
        /// <summary>
        /// These bounds are unsigned, so neither can be negative.
        /// </summary>
        [SerializeField] public uint maxRandomTreesPerTile = 0;
        [SerializeField] public uint minRandomTreesPerTile = 0;
        [SerializeField] private OsmTag[] generateAtTags;
        public TreeSet TreeSet => treeSet;
        public float Density => density;
        public OsmTag[] GenerateAtTags => generateAtTags;

        [SerializeField]
        private ForestCoveredLand[] generateAtLandTypes = new ForestCoveredLand[]
        {
            new ForestCoveredLand(new OsmTag("natural", "wood"), 60f)
        };

        public ForestCoveredLand[] GenerateAtLandTypes => generateAtLandTypes;

        public override IEnumerable<GameObject> GetGameObjects()
        {
            // This reads the serialized field directly, so a missing tree set throws once
            // enumeration begins, not at the call.
            foreach (MapObjectDraft draft in treeSet.Trees.Elements)
            {
                yield return draft.Prefab;
            }
        }

        [System.Serializable]
        public struct ForestCoveredLand
        {
            public OsmTag LandTag;
            [Range(0, 100)] public float Density;
            
            public ForestCoveredLand(OsmTag landTag, float density)
            {
                LandTag = landTag;
                Density = density;
            }
        }
    }
}
