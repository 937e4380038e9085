using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Utils.Geometry;
using Pathfinding;
using Pathfinding.Serialization;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.Navigation
{
    /// <summary>
    /// The road network as an A* point graph. Roads are added first; the scan then makes one node
    /// per distinct road position, shared by every road through it. Road ends and positions used by
    /// more than one road become NavNodes (they know their roads), the others plain PointNodes.
    /// Consecutive nodes of a road are linked (one way only on one-way roads) with the distance times
    /// the road's cost multiplier as cost, and every road segment goes into an R-tree.
    /// </summary>
    public class RoadGraph : PointGraph
    {
        private readonly List<RoadData> _roads = new List<RoadData>();
        private readonly HashSet<RoadData> _roadSet = new HashSet<RoadData>();
        private readonly RTree<RoadSegment> _roadSegmentsTree = new RTree<RoadSegment>();

        public RoadGraph()
        {
            // Links come from the roads only, never from node distances.
            maxDistance = -1;
        }

        /// <summary>
        /// The map area the roads were taken for.
        /// </summary>
        public Rect Bounds { get; set; }

        /// <summary>
        /// Every segment of every road, indexed on the X/Z plane; filled by the scan.
        /// </summary>
        public RTree<RoadSegment> RoadSegmentsTree => _roadSegmentsTree;

        public IEnumerable<NavNode> NavNodes
        {
            get
            {
                for (int i = 0; i < nodeCount; i++)
                {
                    if (nodes[i] is NavNode navNode)
                    {
                        yield return navNode;
                    }
                }
            }
        }

        /// <summary>
        /// Adds a road; a graph reused by a later generation takes that generation's road in place
        /// of the one it has with the same id. Its nodes are made by the next scan.
        /// </summary>
        public void Add(RoadData roadData)
        {
            if (!_roadSet.Add(roadData))
            {
                _roads.Remove(roadData);
            }

            _roads.Add(roadData);
        }

        public List<RoadData> GetRoads()
        {
            return _roads;
        }

        /// <summary>
        /// The road segment nearest to the point on the X/Z plane (heights are 0), or a zero segment
        /// when the graph has no roads.
        /// </summary>
        public Segment3 GetNearestRoadSegment(Vector3 point)
        {
            Vector2 point2 = new Vector2(point.x, point.z);
            float limit = Mathf.Max(Mathf.Max(Bounds.width, Bounds.height) * 2, 1000f);
            bool found = false;
            Segment2 nearest = default;
            float nearestDistance = float.MaxValue;
            for (float halfSize = 8f; !found || nearestDistance > halfSize; halfSize *= 2)
            {
                foreach (RoadSegment roadSegment in _roadSegmentsTree.Search(
                             new Rect(point2.x - halfSize, point2.y - halfSize, halfSize * 2, halfSize * 2)))
                {
                    float distance = Distance.PointSegment(point2, roadSegment.Segment);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearest = roadSegment.Segment;
                        found = true;
                    }
                }

                if (halfSize > limit)
                {
                    break;
                }
            }

            return new Segment3(new Vector3(nearest.a.x, 0, nearest.a.y), new Vector3(nearest.b.x, 0, nearest.b.y));
        }

        protected override IEnumerable<Progress> ScanInternal()
        {
            DestroyAllNodes();
            yield return new Progress(0, "Creating road nodes");
            CreateRoadNodes();
            yield return new Progress(0.5f, "Connecting road nodes");
            ConnectRoadNodes();
            yield return new Progress(0.8f, "Indexing road segments");
            IndexRoadSegments();
        }

        private void CreateRoadNodes()
        {
            // How many roads use each position, and which positions are road ends.
            var uses = new Dictionary<Int3, int>();
            var ends = new HashSet<Int3>();
            foreach (RoadData road in _roads)
            {
                if (road.Positions.Count == 0)
                {
                    continue;
                }

                var seen = new HashSet<Int3>();
                foreach (Vector3 position in road.Positions)
                {
                    var key = (Int3)position;
                    if (seen.Add(key))
                    {
                        uses[key] = uses.TryGetValue(key, out int count) ? count + 1 : 1;
                    }
                }

                ends.Add((Int3)road.Positions[0]);
                ends.Add((Int3)road.Positions[road.Positions.Count - 1]);
            }

            var nodesByPosition = new Dictionary<Int3, PointNode>();
            foreach (RoadData road in _roads)
            {
                var roadNodes = new List<PointNode>(road.Positions.Count);
                foreach (Vector3 position in road.Positions)
                {
                    var key = (Int3)position;
                    if (roadNodes.Count > 0 && roadNodes[roadNodes.Count - 1].position == key)
                    {
                        continue;
                    }

                    if (!nodesByPosition.TryGetValue(key, out PointNode node))
                    {
                        node = ends.Contains(key) || uses[key] > 1
                            ? AddNode(new NavNode(this, active), key)
                            : AddNode(new PointNode(active), key);
                        nodesByPosition.Add(key, node);
                    }

                    roadNodes.Add(node);
                    if (node is NavNode navNode)
                    {
                        navNode.AddRoadConnection(road);
                    }
                }

                road.SetNodes(roadNodes);
            }

            foreach (NavNode navNode in NavNodes)
            {
                navNode.SetLayer();
            }
        }

        private void ConnectRoadNodes()
        {
            foreach (RoadData road in _roads)
            {
                for (int i = 1; i < road.Nodes.Count; i++)
                {
                    PointNode from = road.Nodes[i - 1];
                    PointNode to = road.Nodes[i];
                    var cost = (uint)Mathf.Max(1, Mathf.RoundToInt((to.position - from.position).costMagnitude * road.CostMultiplier));
                    from.AddPartialConnection(to, cost);
                    if (!road.IsOneWay)
                    {
                        to.AddPartialConnection(from, cost);
                    }
                }
            }
        }

        private void IndexRoadSegments()
        {
            var segments = new List<RoadSegment>();
            foreach (RoadData road in _roads)
            {
                foreach (Segment2 segment in road.GetRawSegments(null))
                {
                    segments.Add(new RoadSegment(road, segment));
                }
            }

            _roadSegmentsTree.Clear();
            _roadSegmentsTree.BulkLoad(segments);
        }

        /// <summary>
        /// Nodes are saved with a flag telling NavNodes from plain nodes; the roads are not saved.
        /// </summary>
        protected override void SerializeExtraInfo(GraphSerializationContext ctx)
        {
            ctx.writer.Write(nodeCount);
            for (int i = 0; i < nodeCount; i++)
            {
                ctx.writer.Write(nodes[i] is NavNode);
                nodes[i].SerializeNode(ctx);
            }
        }

        protected override void DeserializeExtraInfo(GraphSerializationContext ctx)
        {
            nodeCount = ctx.reader.ReadInt32();
            nodes = new PointNode[nodeCount];
            for (int i = 0; i < nodeCount; i++)
            {
                nodes[i] = ctx.reader.ReadBoolean() ? new NavNode(this, active) : new PointNode(active);
                nodes[i].GraphIndex = graphIndex;
                nodes[i].DeserializeNode(ctx);
            }
        }
    }
}
