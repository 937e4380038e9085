/*
 * Asset-configured lookup from an OSM tag to the POI group that contains it. Groups are checked in
 * list order, so the first match wins, and null means no group matched.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data;
using UnityEngine;

namespace MapOperator.Runtime.Providers.Poi
{
    [CreateAssetMenu(menuName = "MapOperator/DefaultPoiGroupProvider", fileName = "DefaultPoiGroupProvider", order = 0)]
    public class DefaultUsedPoiProvider : ScriptableObject, IUsedPoiProvider
    {
        [SerializeField] private List<PoiGroup> PoiGroups = new();

        public PoiGroup Get(OsmTag osmTag)
        {
            foreach (var poiGroup in PoiGroups)
            {
                if (poiGroup.Contains(osmTag))
                    return poiGroup;
            }

            return null;
        }
    }
}
