/*
 * Holds the settings for generating buildings and picks a height for each one. BuildingsConfig
 * stores the merge flag, material, simplification tolerance and roof options, and hands height
 * decisions to its HeightConfig. HeightConfig first tries a table of area buckets and otherwise
 * uses one default height with a random offset. OrderDefaultBuildingsHeight should run before
 * GetHeight, because GetHeight takes the first bucket that matches.
 */
using Unity.Mathematics;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;
using MapOperator.Runtime.Utils.Metrics;
using System;
using System.Linq;

namespace MapOperator.Runtime.Configs.Building
{
    public class BuildingsConfig : CollidingObjectConfig
    {
        [SerializeField, Tooltip("If enabled, overlapping OSM buildings will be merged")] 
        private bool merge;
        [SerializeField]
        private Material buildingsMaterial;
        [SerializeField]
        private HeightConfig heightConfig;
        [SerializeField]
        private RoofsConfig roofsConfig;
        [SerializeField, Tooltip("Higher value, will reduce buildings vertices, at the cost of quality")]
        private Meter simplificationTolerance = new Meter(1f);
        [SerializeField]
        private bool generateRoofElements;

        public bool Merge => merge;
        public Material BuildingsMaterial => buildingsMaterial;
        public HeightConfig HeightConfig
            => heightConfig;

        /// <summary>
        /// Reads through heightConfig, so it needs that field to be assigned.
        /// </summary>
        public DefaultBuildingHeight[] DefaultBuildingHeight => heightConfig.defaultBuildingHeight;
        public RoofsConfig RoofsConfig => roofsConfig;

        public Meter SimplificationTolerance => simplificationTolerance;

        public bool GenerateRoofElements => generateRoofElements;

        public void SetRoofElementsGeneration(bool generate)
        {
            generateRoofElements = generate;
        }

        /// <summary>
        /// Lets code override the serialized tolerance at runtime. A larger value removes more
        /// vertices.
        /// </summary>
        public void SetSimplificationTolerance(Meter newTolerance)
        {
            simplificationTolerance = newTolerance;
        }
    }

    [Serializable]
    public class HeightConfig
    {
        public bool evenHeight;
        public bool heightAssumption = true;
        public Meter defaultHeight = new Meter(20);
        /// <summary>
        /// Bucket table used by GetHeight. Buckets are checked in array order, so their order
        /// decides which bucket wins when more than one matches.
        /// </summary>
        public DefaultBuildingHeight[] defaultBuildingHeight = {
            new DefaultBuildingHeight(20, 2, 0),
            new DefaultBuildingHeight(60, 3, 0.5f),
            new DefaultBuildingHeight(200, 5, 0.5f),
            new DefaultBuildingHeight(2000, 20, 8),
            new DefaultBuildingHeight(10000000, 10, 3)
        };
        public Meter heightRandomisation;

        /// <summary>
        /// Sorts buckets by MaxArea, smallest first. Because GetHeight returns the first match, a
        /// surface then lands in the smallest bucket that accepts it, not in whichever bucket was
        /// listed first.
        /// </summary>
        public void OrderDefaultBuildingsHeight()
        {
            defaultBuildingHeight =
                defaultBuildingHeight.OrderBy(b=>b.MaxArea)
                    .ToArray();
        }

        public Meter GetHeight(Meter surface, Unity.Mathematics.Random random)
        {
            // The table applies only when heights are not forced even and assumption is on. If
            // evenHeight is set, heightAssumption is ignored.
            if (!evenHeight && heightAssumption)
            {
                foreach (var building in defaultBuildingHeight)
                {
                    if (building.Match(surface))
                        return building.GetHeight(random);
                }
            }
            // Fallback for even heights, for disabled assumption, or when no bucket matches. For
            // example, with defaultHeight 20 and heightRandomisation 3, the result lies between 17
            // and 23.
            return defaultHeight + random.NextMeter(-heightRandomisation, heightRandomisation);
        }
    }
}
