/*
 * Stretches bridge pillars between the ground and the bridge. Each pillar is centered between the
 * terrain height at its position and its marker's height, and its Y scale is set to half that gap.
 */
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy
{
    public class PillarsElevationStrategy : IObjectElevationStrategy
    {
        public void Elevate(MapObject mapObject, MergedElevationGenerator elevation)
        {
            if (mapObject is not BridgePillar pillar)
            {
                Debug.LogError($"Map object: {mapObject} is not derived from bridgePillar in PillarsElevationStrategy");
                return;
            }
            ElevatePillar(pillar, elevation);
        }

        public void ElevatePillar(BridgePillar pillar, MergedElevationGenerator elevation)
        {
            if (elevation.GetElevationForPoint(pillar.Position, out float height))
            {
                float bridgeHeight = pillar.GetMarkerPosition().y;
                // Example: ground at 10 and bridge at 30 give a Y scale of 10 and a center of 20 -
                // 0.7 = 19.3, the center being lowered by 7% of the scale. Where no elevation is
                // found, the pillar is left as it is.
                float pillarHeight = (bridgeHeight - height) * 0.5f;
                float pillarPos = (bridgeHeight + height) * 0.5f - pillarHeight * 0.07f;
                pillar.GameObject.transform.position = pillar.GameObject.transform.position.SetY(pillarPos);
                pillar.GameObject.transform.localScale = pillar.GameObject.transform.localScale.SetY(pillarHeight);
            }
        }
    }
}
