/*
 * Builds the A* Pathfinding road graph from the roads produced by the injected roads data
 * generator, scans it, and indexes its nodes in a quad tree. GenerateAsync runs on the main
 * thread. It builds the graph on a thread-pool task, steps the scan with a yield after each
 * progress update, and inserts nodes into the tree only after the scan ends. The graph's roads
 * form the result, and the nearest road segment to a point gives an aligned rotation.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Pathfinding;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    public class RoadsGraphGenerator : Generator, IHasResult<List<RoadData>>
    {
        private readonly AstarPath _astarPath;

        [GeneratorInject(false)]
        private readonly RoadsDataGenerator _roadsDataGenerator;

        [GeneratorInject(false)]
        private readonly NavigationConfig _navigationConfig;

        private readonly QuadTree<NavNode> _navNodesTree;
        private readonly Rect _mapBounds;

        public RoadGraph RoadGraph { get; private set; }

        protected override bool RunOnMainThread => true;

        public RoadsGraphGenerator(TileGrid tileGrid, IPositionMapper positionMapper, IMapBoundProvider mapBoundProvider)
        {
            _astarPath = AstarPathExtensions.GetActiveSafe();
            _mapBounds = mapBoundProvider.GetBound();
            // The tree covers the tile grid's bound; it stays empty until GenerateAsync fills it.
            _navNodesTree = new QuadTree<NavNode>(tileGrid.GetGridBound(positionMapper, true), 10, 5, 0);
        }

        protected override async Task GenerateAsync(CancellationToken token)
        {
            // Only graph building leaves the main thread; the scan below runs on the calling
            // context.
            RoadGraph = await Task.Run(CreateRoadGraph, token);

            foreach (Progress progress in _astarPath.ScanAsync(_astarPath.GetNavGraph<RoadGraph>()))
            {
                token.ThrowIfCancellationRequested();
                Progress = progress.progress;
                // Yielding after each scan step lets other work on the context run, with Progress
                // taken from each step.
                await Task.Yield();
            }

            // Nodes are inserted after the scan, so GetNodesQuadTree returns an empty tree until
            // GenerateAsync completes.
            foreach (NavNode roadGraphNavNode in RoadGraph.NavNodes)
            {
                _navNodesTree.Insert(roadGraphNavNode);
            }
        }

        private RoadGraph CreateRoadGraph()
        {
            RoadGraph graph = null;
            // An existing RoadGraph on the AstarPath is reused and roads are added to it;
            // otherwise a new one is added to its data.
            if (_astarPath.graphs.FirstOrDefault(g => g is RoadGraph) is RoadGraph roadGraph)
            {
                graph = roadGraph;
            }

            if (graph == null)
            {
                graph = _astarPath.data.AddGraph(typeof(RoadGraph)) as RoadGraph;
                graph.optimizeForSparseGraph = true;
            }

            foreach (RoadData roadData in _roadsDataGenerator.GetResult())
            {
                // Roads that fail the config's type check stay out of the graph, and so out of
                // GetResult.
                if (_navigationConfig.roadsConfig.ValidRoadType(roadData))
                {
                    graph.Add(roadData);
                }
            }
            graph.Bounds = _mapBounds;

            return graph;
        }

        /// <summary>
        /// RoadGraph is null until GenerateAsync assigns it, so this must be called afterwards.
        /// </summary>
        public List<RoadData> GetResult()
        {
            return RoadGraph.GetRoads();
        }

        public QuadTree<NavNode> GetNodesQuadTree()
        {
            return _navNodesTree;
        }

        /// <summary>
        /// Projects the nearest road segment's direction onto the XZ plane, takes the yaw of its
        /// rotation from GetRotation, and adds alignementAngle without wrapping the sum.
        /// </summary>
        public float GetRotationAligned2Road(Vector3 pointPosition, int alignementAngle)
        {
            var roadSegment = RoadGraph.GetNearestRoadSegment(pointPosition);

            var roadDirection = roadSegment.b - roadSegment.a;
            float yRotation = new Vector2(roadDirection.x, roadDirection.z).GetRotation().eulerAngles.y;
            return yRotation + alignementAngle;
        }
    }
}
