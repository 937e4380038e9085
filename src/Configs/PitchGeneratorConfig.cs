/*
 * Configures pitch generation as a colliding-object config: the OSM tags marking where pitches go,
 * the available pitch types, and an altitude in meters, each exposed read-only.
 */
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class PitchGeneratorConfig : CollidingObjectConfig
    {
        [SerializeField] private OsmTag[] _generateAtTags;
        public OsmTag[] GenerateAtTags => _generateAtTags;
        
        [SerializeField] private PitchType[] _pitchTypes;
        public PitchType[] PitchTypes => _pitchTypes;
        
        [SerializeField] private Meter _altitude;
        public Meter Altitude => _altitude;
    }
}
