/*
 * An asset type with no members; it only registers a create-menu entry for street light sets.
 */
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts.StreetLights
{
    [CreateAssetMenu(fileName = "StreetLightsSet", menuName = "MapOperator/StreetLight/Set")]
    public class StreetLightsSet : ScriptableObject
    {
    }
}
