/*
 * Holds inspector settings for placing tombstones: the tombstone set to draw from, a row width
 * between 1 and 15, and where graveyards are generated, given as amenity tags and as land types.
 * Each land type carries its own density. GetGameObjects returns the prefab of each tombstone
 * draft, so the set must be assigned before its result is iterated.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Drafts.Tombstones;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class GraveyardConfig : CollidingObjectConfig
    {
        [SerializeField] private TombstoneSet tombstoneSet = null;
        [SerializeField, Range(1, 15)] private int rowWidth;
        [SerializeField] private OsmTag[] generateAtAmenityTag;
        [SerializeField] private GraveyardLand[] generateAtLandTypes = default;
        public TombstoneSet TombstoneSet => tombstoneSet;
        public int RowWidth => rowWidth;
        public OsmTag[] GenerateAtAmenityTag => generateAtAmenityTag;
        public GraveyardLand[] GenerateAtLandTypes => generateAtLandTypes;

        /// <summary>
        /// This is an iterator, so TombstoneSet is first read when enumeration starts, not when the
        /// method is called.
        /// </summary>
        public override IEnumerable<GameObject> GetGameObjects()
        {
            foreach (var draft in TombstoneSet.Tombstones)
            {
                yield return draft.Prefab;
            }
        }

        [Serializable]
        public struct GraveyardLand
        {
            public OsmTag LandTag;
            /// <summary>
            /// The inspector slider keeps density within 0 to 100, the same range as the trees
            /// config uses for forest land.
            /// </summary>
            [Range(0, 100)] public float Density;

            public GraveyardLand(OsmTag landTag, float density)
            {
                LandTag = landTag;
                Density = density;
            }
        }
    }
}
