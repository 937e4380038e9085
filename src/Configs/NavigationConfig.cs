/*
 * Collects navigation graph settings: cache use, the graph type, a recast layer mask, road rules,
 * and a mapping from OSM tags to navigation tag names. RoadsConfig decides which roads count and
 * what they cost. GetCostModifier looks up the road's highway value in the RoadCost table.
 * ValidRoadType rejects roads on negative layers and roads whose highway, footway or cycleway
 * value is excluded. NavigationTagsConfig flattens its entries into a dictionary keyed by OSM tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class NavigationConfig : GeneratorConfig
    {
        public bool useCache = false;
        public CacheConfig cacheConfig;
        public GraphType graphType;
        /// <summary>
        /// The mask is still serialized, but it is hidden from the inspector.
        /// </summary>
        [HideInInspector]
        public LayerMask recastMask;
        public RoadsConfig roadsConfig;
        public NavigationTagsConfig navigationTagsConfig;
        
        [Serializable]
        public class RoadsConfig
        {
            [SerializeField] private Meter thickness = new Meter(0.1f);
            public Meter Thickness => thickness;

            [SerializeField] private string[] usedTags;
            public string[] UsedTags => usedTags;
            /// <summary>
            /// These values are compared case-insensitively against the road's highway, footway or
            /// cycleway value in ValidRoadType.
            /// </summary>
            [Utils.Attributes.OsmTagInfo.OsmValue("highway")]
            public string[] excludedTags;

            /// <summary>
            /// This is an ordered cost table: the first entry listing the highway value supplies
            /// the modifier, so a value listed twice takes the earlier cost. Defaults run from 0.1
            /// for motorway, trunk and primary up to 0.8 for unclassified.
            /// </summary>
            [SerializeField] private RoadCost[] RoadCosts = new[]
            {
                new RoadCost(0.1f, "motorway", "trunk", "primary", "motorway_link", "trunk_link", "primary_link"),
                new RoadCost(0.3f, "secondary", "secondary_link"),
                new RoadCost(0.6f, "tertiary", "tertiary_link"),
                new RoadCost(0.8f, "unclassified"),
            };

            /// <summary>
            /// Returns 1 when the road has no highway tag or when no entry lists its value. For
            /// example, highway=secondary_link matches the second default entry and yields 0.3,
            /// while highway=residential yields 1.
            /// </summary>
            public float GetCostModifier(OsmRoad osmSimpleRoad)
            {
                if (!osmSimpleRoad.Tags.TryGetValue("highway", out string type))
                    return 1;

                foreach (RoadCost roadCost in RoadCosts)
                    if (roadCost.Match(type))
                        return roadCost.costModifier;

                return 1f;
            }

            public bool ValidRoadType(RoadData roadData)
            {
                if (roadData.Layer < 0)
                    return false;

                // With no excluded list, any road on a non-negative layer passes, even one with
                // none of the three tags.
                if (excludedTags == null)
                    return true;

                string footway = string.Empty;
                string cycleway = string.Empty;
                // The && chain short-circuits. Footway is only looked up when highway is absent,
                // and cycleway only when both are absent, so at most one of the three variables
                // holds a found value. A road with none of the three tags is rejected.
                if (!roadData.Tags.TryGetValue("highway", out string highway) && !roadData.Tags.TryGetValue("footway", out footway) && !roadData.Tags.TryGetValue("cycleway", out cycleway))
                    return false;

                // Matching ignores case, so an excluded "Service" rejects highway=service. A null
                // value (a lookup that failed) never equals an excluded entry.
                foreach (string type in excludedTags)
                {
                    if (type.Equals(highway, StringComparison.OrdinalIgnoreCase))
                        return false;

                    if (type.Equals(footway, StringComparison.OrdinalIgnoreCase))
                        return false;

                    if (type.Equals(cycleway, StringComparison.OrdinalIgnoreCase))
                        return false;
                }

                return true;
            }
        }
        
        [Serializable]
        private struct RoadCost
        {
            [Utils.Attributes.OsmTagInfo.OsmValue("highway")]
            public string[] types;
            [Range(0.1f, 1)]
            public float costModifier;

            public RoadCost(float costModifier, params string[] types)
            {
                this.types = types;
                this.costModifier = costModifier;
            }

            /// <summary>
            /// Case-insensitive membership test over the entry's highway values. The types array
            /// must not be null, since Any throws on null.
            /// </summary>
            public bool Match(string type) => types.Any(t => t.Equals(type, StringComparison.OrdinalIgnoreCase));
        }
        
        [Serializable]
        public class NavigationTagsConfig
        {
            [SerializeField] private NavigationTag[] tagLands;

            public NavigationTag[] TagLands => tagLands;

            /// <summary>
            /// Maps each OSM tag of each entry to that entry's name. Dictionary.Add throws
            /// ArgumentException if the same tag appears in two entries or twice in one.
            /// </summary>
            public Dictionary<OsmTag, string> GetLandTypeToTagNameDictionary()
            {
                Dictionary<OsmTag, string> dictionary = new Dictionary<OsmTag, string>();
                foreach (NavigationTag navigationTag in TagLands)
                {
                    foreach(OsmTag osmTag in navigationTag.osmTags)
                        dictionary.Add(osmTag, navigationTag.name);
                }

                return dictionary;
            }
            
            [Serializable]
            public struct NavigationTag
            {
                public string name;
                public OsmTag[] osmTags;
            }
        }

        public enum GraphType
        {
            Grid,
            LayerGrid,
            NavMesh
        }
    }
}
