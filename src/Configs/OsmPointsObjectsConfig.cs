/*
 * Exposes an inspector-set array of OSM point sets, read-only, to map object generation.
 */
using MapOperator.Runtime.Drafts;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class OsmPointsObjectsConfig : MapObjectsGeneratorConfig
    {
        [SerializeField] private OsmPointsSet[] _osmPointsSets;
        public OsmPointsSet[] OsmPointsSets => _osmPointsSets;
    }
}
