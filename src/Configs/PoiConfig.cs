/*
 * Selects which points of interest to import: all of them when UseAll is on, which is the default,
 * otherwise only the listed OSM tags. ImportedPoiSnapRange, default 5, is the snap range for
 * imported points.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    [HelpURL("https://wiki.openstreetmap.org/wiki/Key:amenity")]
    public class PoiConfig : GeneratorConfig
    {
        [SerializeField]
        private bool useAll = true;
        public bool UseAll => useAll;

        [SerializeField] private List<OsmTag> usedTags = new List<OsmTag>();
        public List<OsmTag> UsedTags => usedTags;

        public float ImportedPoiSnapRange = 5;
    }
}
