/*
 * Configures trash container placement: the container drafts and a chance between 0 and 1 of
 * generating on a building. GetGameObjects lazily yields each draft's prefab, so the drafts array
 * is read only when enumeration starts.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Generators.TrashContainer;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class TrashContainerConfig : CollidingObjectConfig
    {
        [SerializeField] private TrashContainerDraft[] drafts;
        public TrashContainerDraft[] Drafts => drafts;
        
        [SerializeField, Range(0, 1)] private float chanceToGenerateOnBuilding;
        public float ChanceToGenerateOnBuilding => chanceToGenerateOnBuilding;

        public override IEnumerable<GameObject> GetGameObjects()
        {
            foreach (TrashContainerDraft draft in Drafts)
            {
                yield return draft.Prefab;
            }
        }
    }
}
