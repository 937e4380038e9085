// Stands in for the A* Pathfinding Project package's Pathfinding.Serialization.GraphSerializationContext (binary graph and node data).
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Pathfinding.Serialization
{
    /// <summary>The reader or writer a graph and its nodes (de)serialize with; node references are ids within one save.</summary>
    public class GraphSerializationContext
    {
        public readonly BinaryReader reader;
        public readonly BinaryWriter writer;
        public uint graphIndex;

        private readonly Dictionary<GraphNode, int> _nodeIds;
        private readonly List<GraphNode> _nodes;

        public GraphSerializationContext(BinaryWriter writer, Dictionary<GraphNode, int> nodeIds = null)
        {
            this.writer = writer;
            _nodeIds = nodeIds ?? new Dictionary<GraphNode, int>();
        }

        public GraphSerializationContext(BinaryReader reader, List<GraphNode> nodes = null)
        {
            this.reader = reader;
            _nodes = nodes ?? new List<GraphNode>();
        }

        public void SerializeNodeReference(GraphNode node) => writer.Write(node == null ? -1 : _nodeIds[node]);

        public GraphNode DeserializeNodeReference()
        {
            int id = reader.ReadInt32();
            return id < 0 ? null : _nodes[id];
        }

        public void SerializeInt3(Int3 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }

        public Int3 DeserializeInt3() => new Int3(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
    }
}
