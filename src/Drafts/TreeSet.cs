/*
 * Asset listing tree drafts and exposing them as a lazily built weighted set.
 */
using MapOperator.Runtime.Utils.Collections;
using UnityEngine;

namespace MapOperator.Runtime.Drafts
{
    
    [CreateAssetMenu(menuName = "MapOperator/Tree/Set",fileName = "TreeSet")]
    public class TreeSet : ScriptableObject
    {
        [SerializeField]
        private MapObjectDraft[] trees;
        private WeightedSet<MapObjectDraft> _weightedSet;
        public WeightedSet<MapObjectDraft> Trees
        {
            get
            {
                if (_weightedSet?.Count != trees.Length)
                {
                    _weightedSet = new WeightedSet<MapObjectDraft>(trees);
                }

                return _weightedSet;
            }
        }
        

        private void OnValidate()
        {
            // Clearing the cache here makes the next Trees access rebuild the set, so edits that
            // keep the count still reach it.
            _weightedSet = null;
            foreach (MapObjectDraft tree in trees)
            {
                tree.OnValidate();
            }
        }
    }
}
