// Stands in for the A* Pathfinding Project package's graphs (Pathfinding.NavGraph, PointGraph, GridGraph, LayerGridGraph, RecastGraph, Progress, GraphUpdateObject).
using System;
using System.Collections.Generic;
using Pathfinding.Serialization;
using UnityEngine;

namespace Pathfinding
{
    /// <summary>How far a scan has come (0..1) and what it is doing.</summary>
    public readonly struct Progress
    {
        public readonly float progress;
        public readonly string description;

        public Progress(float progress, string description)
        {
            this.progress = progress;
            this.description = description;
        }

        public override string ToString() => progress.ToString("0.0") + " " + description;
    }

    /// <summary>A change applied to the nodes inside bounds by AstarPath.UpdateGraphs.</summary>
    public class GraphUpdateObject
    {
        public Bounds bounds;
        public bool modifyWalkability;
        public bool setWalkability;
        public int addPenalty;
        public bool modifyTag;
        public int setTag;

        public GraphUpdateObject()
        {
        }

        public GraphUpdateObject(Bounds b)
        {
            bounds = b;
        }

        public virtual void Apply(GraphNode node)
        {
            if (modifyWalkability) node.Walkable = setWalkability;
            node.Penalty = (uint)(node.Penalty + addPenalty);
            if (modifyTag) node.Tag = (uint)setTag;
        }
    }

    public abstract class NavGraph
    {
        [NonSerialized] public AstarPath active;
        [NonSerialized] public uint graphIndex;
        public string name;

        public virtual int CountNodes()
        {
            int count = 0;
            GetNodes(_ => count++);
            return count;
        }

        public abstract void GetNodes(Action<GraphNode> action);

        /// <summary>Scans this graph through its AstarPath, as AstarPath.Scan(graph).</summary>
        public void Scan() => active.Scan(this);

        /// <summary>Builds or rebuilds the nodes, yielding progress between steps (each step may take a frame).</summary>
        protected abstract IEnumerable<Progress> ScanInternal();

        protected virtual void DestroyAllNodes() => GetNodes(node => node.Destroy());

        protected virtual void OnDestroy() => DestroyAllNodes();

        /// <summary>Applies a graph update to the nodes whose position is inside its bounds.</summary>
        protected virtual void UpdateArea(GraphUpdateObject o)
        {
            GetNodes(node =>
            {
                if (o.bounds.Contains((Vector3)node.position)) o.Apply(node);
            });
        }

        /// <summary>Writes the nodes (the graph's public settings are written by AstarData as JSON).</summary>
        protected virtual void SerializeExtraInfo(GraphSerializationContext ctx)
        {
        }

        protected virtual void DeserializeExtraInfo(GraphSerializationContext ctx)
        {
        }

        protected virtual void PostDeserialization(GraphSerializationContext ctx)
        {
        }

        internal IEnumerable<Progress> ScanCall() => ScanInternal();
        internal void DestroyCall() => OnDestroy();
        internal void UpdateAreaCall(GraphUpdateObject o) => UpdateArea(o);
        internal void SerializeExtraInfoCall(GraphSerializationContext ctx) => SerializeExtraInfo(ctx);
        internal void DeserializeExtraInfoCall(GraphSerializationContext ctx) => DeserializeExtraInfo(ctx);
        internal void PostDeserializationCall(GraphSerializationContext ctx) => PostDeserialization(ctx);
    }

    /// <summary>
    /// Nodes at free positions. There is no scene to collect them from: nodes come from AddNode, and the scan keeps
    /// them and links every valid pair (maxDistance 0 = any distance, negative = no automatic links).
    /// </summary>
    public class PointGraph : NavGraph
    {
        [NonSerialized] public PointNode[] nodes;
        [NonSerialized] public int nodeCount;
        public float maxDistance;
        public Vector3 limits;
        public bool optimizeForSparseGraph;

        public override int CountNodes() => nodeCount;

        public override void GetNodes(Action<GraphNode> action)
        {
            for (int i = 0; i < nodeCount; i++) action(nodes[i]);
        }

        public PointNode AddNode(Int3 position) => AddNode(new PointNode(active), position);

        public T AddNode<T>(T node, Int3 position) where T : PointNode
        {
            if (nodes == null || nodeCount == nodes.Length)
            {
                Array.Resize(ref nodes, Math.Max(16, nodeCount * 2));
            }
            node.SetPosition(position);
            node.GraphIndex = graphIndex;
            node.Walkable = true;
            nodes[nodeCount++] = node;
            return node;
        }

        protected virtual PointNode[] CreateNodes(int count)
        {
            var created = new PointNode[count];
            for (int i = 0; i < count; i++) created[i] = new PointNode(active);
            return created;
        }

        protected override IEnumerable<Progress> ScanInternal()
        {
            yield return new Progress(0, "Collecting nodes");
            if (maxDistance >= 0)
            {
                yield return new Progress(0.5f, "Connecting nodes");
                ConnectNodes();
            }
        }

        /// <summary>Links every pair of nodes IsValidConnection accepts, both ways, cost = distance in Int3 units.</summary>
        public virtual void ConnectNodes()
        {
            for (int i = 0; i < nodeCount; i++)
            {
                for (int j = i + 1; j < nodeCount; j++)
                {
                    if (IsValidConnection(nodes[i], nodes[j], out float distance))
                    {
                        GraphNode.Connect(nodes[i], nodes[j], (uint)Mathf.RoundToInt(distance * Int3.FloatPrecision));
                    }
                }
            }
        }

        /// <summary>Both walkable, within limits (per axis, 0 = none) and within maxDistance (0 = any). No physics, so no raycast.</summary>
        public virtual bool IsValidConnection(GraphNode a, GraphNode b, out float dist)
        {
            dist = 0;
            if (!a.Walkable || !b.Walkable) return false;
            var dir = (Vector3)(b.position - a.position);
            if ((limits.x != 0 && Math.Abs(dir.x) > limits.x) || (limits.y != 0 && Math.Abs(dir.y) > limits.y)
                || (limits.z != 0 && Math.Abs(dir.z) > limits.z)) return false;
            dist = dir.magnitude;
            return maxDistance == 0 || dist < maxDistance;
        }

        protected override void DestroyAllNodes()
        {
            base.DestroyAllNodes();
            nodes = null;
            nodeCount = 0;
        }

        protected override void SerializeExtraInfo(GraphSerializationContext ctx)
        {
            ctx.writer.Write(nodeCount);
            for (int i = 0; i < nodeCount; i++) nodes[i].SerializeNode(ctx);
        }

        protected override void DeserializeExtraInfo(GraphSerializationContext ctx)
        {
            nodeCount = ctx.reader.ReadInt32();
            nodes = CreateNodes(nodeCount);
            for (int i = 0; i < nodeCount; i++)
            {
                nodes[i].GraphIndex = graphIndex;
                nodes[i].DeserializeNode(ctx);
            }
        }
    }

    public enum NumNeighbours
    {
        Four,
        Eight,
        Six
    }

    /// <summary>
    /// A width x depth grid of square cells centred on center, at the height of center (no physics: every node starts
    /// walkable; the caller marks them). Links are the walkable neighbours (see GridNode).
    /// </summary>
    public class GridGraph : NavGraph
    {
        public int width;
        public int depth;
        public float nodeSize = 1;
        public Vector3 center;
        public Vector2 unclampedSize;
        public NumNeighbours neighbours = NumNeighbours.Eight;
        [NonSerialized] public GridNode[] nodes;

        public void SetDimensions(int width, int depth, float nodeSize)
        {
            this.width = width;
            this.depth = depth;
            this.nodeSize = nodeSize;
            unclampedSize = new Vector2(width * nodeSize, depth * nodeSize);
        }

        public override int CountNodes() => nodes?.Length ?? 0;

        public override void GetNodes(Action<GraphNode> action)
        {
            if (nodes == null) return;
            foreach (GridNode node in nodes) action(node);
        }

        public GridNode GetNode(int x, int z) =>
            nodes != null && x >= 0 && z >= 0 && x < width && z < depth ? nodes[z * width + x] : null;

        /// <summary>The world centre of cell (x, z).</summary>
        public Vector3 CellCenter(int x, int z) =>
            center + new Vector3((x + 0.5f - width * 0.5f) * nodeSize, 0, (z + 0.5f - depth * 0.5f) * nodeSize);

        protected override IEnumerable<Progress> ScanInternal()
        {
            DestroyAllNodes();
            yield return new Progress(0, "Creating nodes");
            nodes = CreateNodes(width * depth);
            for (int i = 0; i < nodes.Length; i++) nodes[i].position = (Int3)CellCenter(i % width, i / width);
        }

        private GridNode[] CreateNodes(int count)
        {
            var created = new GridNode[Math.Max(0, count)];
            for (int i = 0; i < created.Length; i++)
            {
                created[i] = new GridNode(active) { graph = this, NodeInGridIndex = i, GraphIndex = graphIndex };
            }
            return created;
        }

        protected override void DestroyAllNodes()
        {
            base.DestroyAllNodes();
            nodes = null;
        }

        protected override void SerializeExtraInfo(GraphSerializationContext ctx)
        {
            ctx.writer.Write(nodes?.Length ?? -1);
            if (nodes == null) return;
            foreach (GridNode node in nodes)
            {
                node.SerializeNode(ctx);
                ctx.SerializeInt3(node.position);
            }
        }

        protected override void DeserializeExtraInfo(GraphSerializationContext ctx)
        {
            int count = ctx.reader.ReadInt32();
            if (count < 0) return;
            nodes = CreateNodes(count);
            foreach (GridNode node in nodes)
            {
                node.DeserializeNode(ctx);
                node.position = ctx.DeserializeInt3();
            }
        }
    }

    /// <summary>The package's multi-level grid, made here as a single-level grid.</summary>
    public class LayerGridGraph : GridGraph
    {
    }

    /// <summary>The package's navmesh builder is not rebuilt: the forced bounds are covered with a grid of cellSize cells.</summary>
    public class RecastGraph : GridGraph
    {
        public Vector3 forcedBoundsCenter;
        public Vector3 forcedBoundsSize = new Vector3(100, 40, 100);
        public float cellSize = 0.5f;
        public LayerMask mask = -1;

        protected override IEnumerable<Progress> ScanInternal()
        {
            center = forcedBoundsCenter;
            SetDimensions(Mathf.Max(1, Mathf.CeilToInt(forcedBoundsSize.x / cellSize)),
                Mathf.Max(1, Mathf.CeilToInt(forcedBoundsSize.z / cellSize)), cellSize);
            return base.ScanInternal();
        }
    }
}
