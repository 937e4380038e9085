/*
 * Asset tying an OSM tag to a weighted set of point drafts, together with a road alignment angle
 * limited to 0–180 and an aligned-to-road fraction limited to 0–1.
 */
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Utils.Collections;
using UnityEngine;
using UnityEngine.Serialization;

namespace MapOperator.Runtime.Drafts
{

    [CreateAssetMenu(menuName = "MapOperator/OsmPoints/Set",fileName = "OsmPointsSet")]
    public class OsmPointsSet : ScriptableObject
    {
        /// <summary>
        /// FormerlySerializedAs lets values saved under the old field names load into these renamed
        /// fields.
        /// </summary>
        [FormerlySerializedAs("_osmPointTag")][SerializeField]
        private OsmTag _tag;

        [FormerlySerializedAs("_roadAlignementAngle")] [SerializeField]
        [Range(0, 180)]
        private int _roadAlignmentAngle;
        [SerializeField]
        [Range(0,1)]
        private float _aligned2RoadFraction;
        public OsmTag Tag => _tag;
        public int RoadAlignmentAngle => _roadAlignmentAngle;
        public float Aligned2RoadFraction =>_aligned2RoadFraction;
        
        public WeightedSet<MapObjectDraft> OsmPointDrafts
        {
            get
            {
                // The set is built on first access, because a null cache never matches the length.
                // After that it is rebuilt only when the element count changes, so an edit that
                // keeps the count reuses the old set.
                if (_weightedSet?.Count != _osmPointDrafts.Length)
                {
                    _weightedSet = new WeightedSet<MapObjectDraft>(_osmPointDrafts);
                }

                return _weightedSet;
            }
        }
        [SerializeField]
        private MapObjectDraft[] _osmPointDrafts;
        private WeightedSet<MapObjectDraft> _weightedSet;
        

        /// <summary>
        /// Refreshes bounds and prefab names of every listed draft.
        /// </summary>
        public void OnValidate()
        {
            foreach (MapObjectDraft ossPointDraft in _osmPointDrafts)
            {  
                ossPointDraft.OnValidate();
            }

        }
    }
}
