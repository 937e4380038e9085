/*
 * Asset of tombstone drafts exposed as a WeightedSet that is built lazily from the array and
 * cached; editor validation forwards OnValidate to each draft.
 */
using MapOperator.Runtime.Utils.Collections;
using UnityEngine;

namespace MapOperator.Runtime.Drafts.Tombstones
{
    [CreateAssetMenu(fileName = "TombstoneSet", menuName = "MapOperator/Tombstone/Set")]
    public class TombstoneSet : ScriptableObject
    {
        [SerializeField] private MapObjectDraft[] tombstones;

        private WeightedSet<MapObjectDraft> _weightedSet;

        /// <summary>
        /// The cached set is rebuilt only when its Count differs from the array length. For
        /// example, 3 cached against 4 drafts rebuilds it, while replacing a draft at the same
        /// length keeps the old set.
        /// </summary>
        public WeightedSet<MapObjectDraft> Tombstones =>
            _weightedSet = _weightedSet?.Count == tombstones.Length ? _weightedSet : new WeightedSet<MapObjectDraft>(tombstones);
        
        private void OnValidate()
        {
            foreach (var tombstone in tombstones)
                tombstone.OnValidate();
        }
    }
}
