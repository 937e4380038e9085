using System.Collections.Generic;
using MapOperator.Runtime.Drafts;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    /// <summary>
    /// Settings of the decorations scattered over the map: the drafts to pick from (weighted by
    /// their spawn chance) and how many candidate spots each tile offers.
    /// </summary>
    public class DecorationsConfig : CollidingObjectConfig
    {
        [SerializeField] private DecorationsSet decorationsSet;
        [SerializeField] private int maxDecorationsPerTile = 100;

        public DecorationsSet DecorationsSet => decorationsSet;
        public int MaxDecorationsPerTile => maxDecorationsPerTile;

        public override IEnumerable<GameObject> GetGameObjects()
        {
            foreach (DecorationDraft draft in decorationsSet.decorationsDrafts.Elements)
            {
                yield return draft.Prefab;
            }
        }
    }
}
