using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    public partial class BridgePillarsGenerator
    {
        /// <summary>
        /// Puts a pillar under the bridge point unless a road that is not part of the bridge
        /// passes closer than the clearance, or the place is already taken. Returns whether the
        /// pillar was placed.
        /// </summary>
        public bool SpawnPillar(EasyRoadDraft draft, int pointIndex, RTree<RoadSegment> roadSegmentsTree)
        {
            float size = _positionMapper.MetricUnits.MeterToWorldUnits(new Utils.Metrics.Meter(_config.PillarSize));
            var pillar = new BridgePillar(draft.Points[pointIndex], size, _config.PillarPrefab, draft.RoadMesh, pointIndex)
            {
                GameObjectParent = _parent
            };

            Rect searchArea = pillar.Position.ToVector2XZ().FromPosition(size + 2f * size * MinDistanceFromRoad);
            IReadOnlyList<RoadSegment> nearSegments = roadSegmentsTree.Search(searchArea);
            if (!CheckRoadsInterection(draft, pillar, nearSegments))
            {
                return false;
            }

            return AddMapObject(pillar);
        }
    }
}
