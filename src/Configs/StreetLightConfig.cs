/*
 * Configures street light placement: the light drafts, the highway tags to generate along (major
 * road classes and living_street by default), and spacing values in meters. GetGameObjects yields
 * each draft's prefab, and GetDraft maps a prefab back to its draft.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Drafts.StreetLights;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class StreetLightConfig : CollidingObjectConfig
    {
        public StreetLightDraft[] Drafts;
        public OsmTag[] generateAt = new[]
        {
            new OsmTag("highway", "motorway"),
            new OsmTag("highway", "trunk"),
            new OsmTag("highway", "primary"),
            new OsmTag("highway", "secondary"),
            new OsmTag("highway", "tertiary"),
            new OsmTag("highway", "living_street"),
        };

        public Meter DistanceBetween;
        public Meter MaxDistanceBetween;
        public Meter DistanceFromJunction;
        
        public override IEnumerable<GameObject> GetGameObjects()
        {
            foreach (StreetLightDraft draft in Drafts)
            {
                yield return draft.Prefab;
            }
        }

        /// <summary>
        /// Linear search using Unity's object equality. Returns the first draft holding that
        /// prefab, or null for a null or unmatched prefab.
        /// </summary>
        public StreetLightDraft GetDraft(GameObject prefab)
        {
            if (prefab == null)
                return null;
            
            foreach (StreetLightDraft draft in Drafts)
            {
                if (draft.Prefab == prefab)
                    return draft;
            }

            return null;
        }
        

        /// <summary>
        /// Runs on inspector edits and resets any of the three distances that is zero or negative
        /// to 5, so none stays non-positive after an edit.
        /// </summary>
        private void OnValidate()
        {
            if (DistanceBetween <= 0)
                DistanceBetween = 5;

            if (MaxDistanceBetween <= 0)
                MaxDistanceBetween = 5;

            if (DistanceFromJunction <= 0)
                DistanceFromJunction = 5;
        }
    }
}
