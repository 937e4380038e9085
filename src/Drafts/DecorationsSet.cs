/*
 * Asset listing decoration drafts and exposing them as a weighted set built lazily from the array.
 */
using MapOperator.Runtime.Utils.Collections;
using UnityEngine;

namespace MapOperator.Runtime.Drafts
{

    [CreateAssetMenu(menuName = "MapOperator/Decorations/Set",fileName = "DecorationsSet")]

    public class DecorationsSet : ScriptableObject
    {
        public WeightedSet<DecorationDraft> decorationsDrafts
        {
            get
            {
                // A null cache compares as unequal, so the first access builds the set; after
                // that, only a change in element count triggers a rebuild.
                if (_weightedSet?.Count != _decorationsDrafts.Length)
                {
                    _weightedSet = new WeightedSet<DecorationDraft>(_decorationsDrafts);
                }

                return _weightedSet;
            }
        }
        [SerializeField]
        private DecorationDraft[] _decorationsDrafts;

        private WeightedSet<DecorationDraft> _weightedSet;

        /// <summary>
        /// Forwards validation to each draft so their bounds and prefab names refresh.
        /// </summary>
        public void OnValidate()
        {
            foreach (DecorationDraft decorationDraft in _decorationsDrafts)
            {  
                decorationDraft.OnValidate();
            }

        }
    }
}
