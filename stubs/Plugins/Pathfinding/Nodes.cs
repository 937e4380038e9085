// Stands in for the A* Pathfinding Project package's nodes (Pathfinding.GraphNode, PointNode, GridNode, Connection).
using System;
using System.Threading;
using Pathfinding.Serialization;

namespace Pathfinding
{
    /// <summary>A one-way link to another node with a cost in Int3 units (1000 per world unit).</summary>
    public struct Connection
    {
        public GraphNode node;
        public uint cost;

        public Connection(GraphNode node, uint cost)
        {
            this.node = node;
            this.cost = cost;
        }

        public override string ToString() => "Connection(" + node + ", " + cost + ")";
    }

    public abstract class GraphNode
    {
        public const int DestroyedNodeIndex = -1;
        private static int s_NextNodeIndex;

        public Int3 position;

        protected GraphNode(AstarPath astar)
        {
            // The astar argument is ignored and may be null. Indices come from a static counter
            // that starts at 1 and is never reused. In the package, the constructor registers the
            // node with that AstarPath, which hands out the index, and it throws when astar is
            // null.
            NodeIndex = Interlocked.Increment(ref s_NextNodeIndex);
        }

        public int NodeIndex { get; private set; }
        public bool Destroyed => NodeIndex == DestroyedNodeIndex;
        public uint GraphIndex { get; set; }
        public bool Walkable { get; set; } = true;
        public uint Tag { get; set; }
        public uint Penalty { get; set; }

        /// <summary>Calls the action for each node this node links to.</summary>
        public abstract void GetConnections(Action<GraphNode> action);

        public virtual bool ContainsConnection(GraphNode node)
        {
            bool found = false;
            GetConnections(other => found |= other == node);
            return found;
        }

        /// <summary>Adds a one-way link, or updates its cost if it exists.</summary>
        public abstract void AddPartialConnection(GraphNode node, uint cost);

        public abstract void RemovePartialConnection(GraphNode node);

        /// <summary>Removes all links of this node, and with alsoReverse the links other nodes have to it.</summary>
        public abstract void ClearConnections(bool alsoReverse = true);

        /// <summary>Links two nodes both ways with the same cost.</summary>
        public static void Connect(GraphNode a, GraphNode b, uint cost)
        {
            a.AddPartialConnection(b, cost);
            b.AddPartialConnection(a, cost);
        }

        public virtual void Destroy()
        {
            if (Destroyed) return;
            ClearConnections(true);
            NodeIndex = DestroyedNodeIndex;
        }

        /// <summary>
        /// This stub writes Penalty, Walkable and Tag as three separate values. The package writes
        /// Penalty and its packed Flags value, so the two byte layouts do not match.
        /// </summary>
        public virtual void SerializeNode(GraphSerializationContext ctx)
        {
            ctx.writer.Write(Penalty);
            ctx.writer.Write(Walkable);
            ctx.writer.Write(Tag);
        }

        public virtual void DeserializeNode(GraphSerializationContext ctx)
        {
            Penalty = ctx.reader.ReadUInt32();
            Walkable = ctx.reader.ReadBoolean();
            Tag = ctx.reader.ReadUInt32();
        }

        /// <summary>Writes the links to other nodes; called after every node of every graph has been written.</summary>
        public virtual void SerializeReferences(GraphSerializationContext ctx)
        {
        }

        public virtual void DeserializeReferences(GraphSerializationContext ctx)
        {
        }
    }

    /// <summary>A node of a PointGraph: free position, explicit links (null when there are none).</summary>
    public class PointNode : GraphNode
    {
        public Connection[] connections;

        public PointNode(AstarPath astar) : base(astar)
        {
        }

        public void SetPosition(Int3 value) => position = value;

        public override void GetConnections(Action<GraphNode> action)
        {
            if (connections == null) return;
            for (int i = 0; i < connections.Length; i++) action(connections[i].node);
        }

        public override bool ContainsConnection(GraphNode node) => IndexOf(node) >= 0;

        public override void AddPartialConnection(GraphNode node, uint cost)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));
            int index = IndexOf(node);
            if (index >= 0)
            {
                connections[index].cost = cost;
                return;
            }
            int count = connections?.Length ?? 0;
            var grown = new Connection[count + 1];
            if (count > 0) Array.Copy(connections, grown, count);
            grown[count] = new Connection(node, cost);
            connections = grown;
        }

        public override void RemovePartialConnection(GraphNode node)
        {
            int index = IndexOf(node);
            if (index < 0) return;
            if (connections.Length == 1)
            {
                connections = null;
                return;
            }
            var shrunk = new Connection[connections.Length - 1];
            Array.Copy(connections, shrunk, index);
            Array.Copy(connections, index + 1, shrunk, index, shrunk.Length - index);
            connections = shrunk;
        }

        public override void ClearConnections(bool alsoReverse = true)
        {
            if (alsoReverse && connections != null)
            {
                foreach (Connection connection in connections) connection.node.RemovePartialConnection(this);
            }
            connections = null;
        }

        public override void SerializeNode(GraphSerializationContext ctx)
        {
            base.SerializeNode(ctx);
            ctx.SerializeInt3(position);
        }

        public override void DeserializeNode(GraphSerializationContext ctx)
        {
            base.DeserializeNode(ctx);
            position = ctx.DeserializeInt3();
        }

        public override void SerializeReferences(GraphSerializationContext ctx)
        {
            ctx.writer.Write(connections?.Length ?? -1);
            if (connections == null) return;
            foreach (Connection connection in connections)
            {
                ctx.SerializeNodeReference(connection.node);
                ctx.writer.Write(connection.cost);
            }
        }

        public override void DeserializeReferences(GraphSerializationContext ctx)
        {
            int count = ctx.reader.ReadInt32();
            connections = count < 0 ? null : new Connection[count];
            for (int i = 0; i < count; i++) connections[i] = new Connection(ctx.DeserializeNodeReference(), ctx.reader.ReadUInt32());
        }

        private int IndexOf(GraphNode node)
        {
            if (connections == null) return -1;
            for (int i = 0; i < connections.Length; i++)
            {
                if (connections[i].node == node) return i;
            }
            return -1;
        }
    }

    /// <summary>A cell of a GridGraph: its links are the walkable neighbour cells, found from the grid when asked.</summary>
    public class GridNode : GraphNode
    {
        private static readonly int[] s_Dx = { 0, 1, 0, -1, 1, 1, -1, -1 };
        private static readonly int[] s_Dz = { -1, 0, 1, 0, -1, 1, 1, -1 };

        internal GridGraph graph;

        public GridNode(AstarPath astar) : base(astar)
        {
        }

        public int NodeInGridIndex { get; set; }
        public int XCoordinateInGrid => NodeInGridIndex % graph.width;
        public int ZCoordinateInGrid => NodeInGridIndex / graph.width;

        /// <summary>Neighbours as the package's grid without corner cutting: a diagonal needs both sides walkable.</summary>
        public override void GetConnections(Action<GraphNode> action)
        {
            // The links are worked out on every call from the neighbours' current Walkable values,
            // so a change in walkability shows at once. In the package, grid nodes keep stored
            // connection flags, and those change only when the graph updates them.
            if (!Walkable) return;
            int x = XCoordinateInGrid, z = ZCoordinateInGrid;
            int count = graph.neighbours == NumNeighbours.Four ? 4 : 8;
            for (int i = 0; i < count; i++)
            {
                GridNode other = graph.GetNode(x + s_Dx[i], z + s_Dz[i]);
                if (other == null || !other.Walkable) continue;
                if (i >= 4 && !(IsWalkable(x + s_Dx[i], z) && IsWalkable(x, z + s_Dz[i]))) continue;
                action(other);
            }
        }

        private bool IsWalkable(int x, int z) => graph.GetNode(x, z)?.Walkable == true;

        /// <summary>
        /// This stub throws. The package's grid nodes instead keep such a link as an extra custom
        /// connection beside their grid links.
        /// </summary>
        public override void AddPartialConnection(GraphNode node, uint cost) =>
            throw new NotSupportedException("Grid node links come from the grid.");

        public override void RemovePartialConnection(GraphNode node) =>
            throw new NotSupportedException("Grid node links come from the grid.");

        /// <summary>
        /// The body is empty, so the grid links stay and alsoReverse is ignored. The package's
        /// version removes the node's grid and custom connections.
        /// </summary>
        public override void ClearConnections(bool alsoReverse = true)
        {
        }
    }
}
