/*
 * Lays the road navigation graph onto the merged terrain. Road nodes and polyline points take
 * their Y from the merged elevation. Nodes of roads used by road drafts take the height of the
 * nearest marker, and nodes of tunnel chains are lowered below the chain's lower end. All edits
 * happen inside A* Pathfinding work items, so the graph changes only when the pathfinding library
 * runs them. Terrain and bridges share one work item, in that order, and tunnels are queued in a
 * later one, so tunnel heights are written last.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using Pathfinding;
using UnityEngine;
using Generator = MapOperator.Runtime.Generators.Interfaces.Generator;

namespace MapOperator.Runtime.Generators.Elevation.NavigationElevation
{
    public class RoadGraphElevation : Generator
    {
        [GeneratorInject(true)]
        private MergedElevationGenerator _mergedElevation;

        [GeneratorInject(true)]
        private TerrainOffsetGenerator _terrainOffset;

        [GeneratorInject(true)]
        private TunnelsGenerator _tunnelsGenerator;

        [GeneratorInject(false)]
        private EasyRoadsGenerator _easyRoads;

        [GeneratorInject(false)]
        private WorldObjectsGenerator _lateGenerator;

        [GeneratorInject(false)]
        private RoadsGraphGenerator _roadsGraph;

        protected override bool RunOnMainThread => true;

        /// <summary>
        /// Only queues the work; the returned task is already complete and does not wait for the
        /// heights to be applied.
        /// </summary>
        protected override Task GenerateAsync(CancellationToken token)
        {
            ApplyTerrainToRoads(token);
            return Task.CompletedTask;
        }

        public void ApplyTerrainToRoads(CancellationToken token)
        {
            // Bridges are applied on every run, even without a terrain offset generator; terrain
            // heights are sampled only when that generator is present.
            AstarPath.active.AddWorkItem(() =>
            {
                if (_terrainOffset != null)
                {
                    ApplyTerrain(token);
                }
                ApplyBridges(token);
            });
            if (_tunnelsGenerator != null)
            {
                AstarPath.active.AddWorkItem(() =>
                {
                    ApplyTunnels(token);
                });
            }
        }

        /// <summary>
        /// For every road from the road graph, samples the merged elevation at each navigation node
        /// and writes the height into both the node and its matching polyline point. Points where
        /// GetElevationForPoint fails keep their old height. Cancellation is checked once per road.
        /// </summary>
        private void ApplyTerrain(CancellationToken token)
        {
            var roads = _roadsGraph.GetResult();
            foreach (RoadData road in roads)
            {
                token.ThrowIfCancellationRequested();
                // The From node matches the first polyline point and the To node the last, so each
                // pair is written together.
                if (_mergedElevation.GetElevationForPoint((Vector3)road.FromNavNode.position, out var from))
                {
                    road.FromNavNode.position = (Int3)((Vector3)road.FromNavNode.position).SetY(from);
                    road.Positions[0] = road.Positions[0].SetY(from);
                }

                if (_mergedElevation.GetElevationForPoint((Vector3)road.ToNavNode.position, out var to))
                {
                    road.ToNavNode.position = (Int3)((Vector3)road.ToNavNode.position).SetY(to);
                    road.Positions[^1] = road.Positions[^1].SetY(to);
                }

                // Interior polyline points pair with nodes offset by one: Positions[1] takes the
                // height sampled at Nodes[0], Positions[2] the one at Nodes[1], and so on up to
                // the second-to-last point.
                for (int i = 1; i < road.Positions.Count - 1; i++)
                {
                    if (_mergedElevation.GetElevationForPoint((Vector3)road.Nodes[i - 1].position, out var height))
                    {
                        road.Nodes[i - 1].position = (Int3)((Vector3)road.Nodes[i - 1].position).SetY(height);
                        road.Positions[i] = road.Positions[i].SetY(height);
                    }
                }

                // Samples every node again, which also covers any node beyond those paired with
                // interior polyline points.
                for (int i = 0; i < road.Nodes.Count; i++)
                {
                    if (_mergedElevation.GetElevationForPoint((Vector3)road.Nodes[i].position, out var height))
                    {
                        road.Nodes[i].position = (Int3)((Vector3)road.Nodes[i].position).SetY(height);
                    }
                }
            }
        }

        /// <summary>
        /// For each road draft, overwrites the height of every node on every road it uses with the
        /// height of the draft's marker closest in XZ. Because this runs after ApplyTerrain in the
        /// same work item, these heights replace the terrain heights on those roads.
        /// </summary>
        private void ApplyBridges(CancellationToken token)
        {
            var roadDrafts = _easyRoads.GetResult();
            foreach (EasyRoadDraft roadDraft in roadDrafts)
            {
                token.ThrowIfCancellationRequested();
                ApplyBridge(roadDraft, token);
            }
        }

        private void ApplyBridge(EasyRoadDraft roadDraft, CancellationToken token)
        {
            var markers = roadDraft.RoadMesh.GetMarkerPositions();
            for (int i = 0; i < roadDraft.UsedRoads.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                foreach (Pathfinding.PointNode pointNode in roadDraft.UsedRoads[i].Nodes)
                {
                    var nodePos = (Vector3)pointNode.position;
                    pointNode.position = (Int3)nodePos.SetY(GetBridgeHeight(markers, nodePos));
                }
            }
        }

        /// <summary>
        /// Picks the marker with the smallest XZ Manhattan distance and ignores marker height; on a
        /// tie the first marker wins. With no markers the node keeps its own Y, because the search
        /// starts from the node itself. Example: a node at (10, 5, 10) with markers (12, 8, 10) at
        /// distance 2 and (10, 6, 15) at distance 5 gets 8.
        /// </summary>
        private float GetBridgeHeight(IEnumerable<Vector3> markers, Vector3 position)
        {
            var nearestMarker = position;
            var minDistance = float.MaxValue;
            foreach (Vector3 marker in markers)
            {
                var distance = Mathf.Abs(position.x - marker.x) + Mathf.Abs(position.z - marker.z);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestMarker = marker;
                }
            }

            return nearestMarker.y;
        }

        private void ApplyTunnels(CancellationToken token)
        {
            var tunnels = _tunnelsGenerator.GetResult();
            foreach (TunnelsChain tunnelsChain in tunnels)
            {
                token.ThrowIfCancellationRequested();
                ApplyTunnel(tunnelsChain, token);
            }
        }

        /// <summary>
        /// Every node of every road in the chain gets the same height, 2 units below the lower end
        /// of the chain. Example: ends at 30 and 25 give 23.
        /// </summary>
        private void ApplyTunnel(TunnelsChain tunnelsChain, CancellationToken token)
        {
            var height = GetTunnelHeight(tunnelsChain);
            height -= 2;

            foreach (var roadData in tunnelsChain.Chain)
            {
                foreach (Pathfinding.PointNode pointNode in roadData.Nodes)
                {
                    token.ThrowIfCancellationRequested();
                    pointNode.position = (Int3)((Vector3)pointNode.position).SetY(height);
                }
            }
        }

        /// <summary>
        /// Returns the lower of the elevations at the chain's starting and ending nodes. It returns
        /// 0 when there is no merged elevation or either lookup fails, and ApplyTunnel then puts
        /// the chain at -2.
        /// </summary>
        private float GetTunnelHeight(TunnelsChain tunnelsChain)
        {
            if (_mergedElevation == null)
            {
                return 0;
            }

            if (_mergedElevation.GetElevationForPoint((Vector3)tunnelsChain.StartingNode.position, out var from)
                && _mergedElevation.GetElevationForPoint((Vector3)tunnelsChain.EndingNode.position, out var to))
            {
                return from < to ? from : to;
            }

            return 0;
        }
    }
}
