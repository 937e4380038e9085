using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EasyRoads3Dv3;
using MapOperator.Runtime.Generators.Navigation;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// The bridge roads as one road network: a road per bridge line through the line's points,
    /// as wide as its root road. Each draft gets its road at once (as EasyRoadDraft.RoadMesh), so
    /// later steps can read and move the markers before the meshes exist; Create builds them.
    /// </summary>
    public class EasyRoadsMesh : MapObject
    {
        public EasyRoadsMesh(List<EasyRoadDraft> roadDrafts)
        {
            RoadNetwork = new ERRoadNetwork();
            foreach (EasyRoadDraft draft in roadDrafts)
            {
                var roadType = new ERRoadType { roadWidth = draft.RootRoad.GetRoadThickness() * 2f };
                draft.RoadMesh = RoadNetwork.CreateRoad("Bridge " + draft.RootRoad.OsmId, roadType, draft.Points.ToArray());
            }
        }

        public ERRoadNetwork RoadNetwork { get; }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = RoadNetwork.BuildRoadNetwork();
            GameObject.name = nameof(EasyRoadsMesh);
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
