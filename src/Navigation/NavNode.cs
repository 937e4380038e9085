/*
 * A point node of the road graph that records the roads meeting at it and takes a layer from them.
 * It exposes a unit box around its XZ position so it can sit in an RBush spatial tree.
 * AddRoadConnection fills the road set, and SetLayer is called after that. Layer is written after
 * the base node data and read back in the same order.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using Pathfinding;
using Pathfinding.Serialization;
using RBush;
using UnityEngine;
using static System.Linq.Enumerable;

namespace MapOperator.Runtime.Navigation
{
    public class NavNode : PointNode, IBoundingBoxUser, ISpatialData
    {
        private Rect _aabb;
        
        public int Layer { get; private set; }
        
        public IReadOnlyCollection<RoadData> RoadConnections => _roadConnections;
        
        private readonly HashSet<RoadData> _roadConnections = new HashSet<RoadData>();

        public NavNode(RoadGraph roadGraph, AstarPath astar) : base(astar)
        {
            GraphIndex = roadGraph.graphIndex;
        }

        // The position is set after construction (AddNode), so the box follows the position.
        public Rect AABB => ((Vector3)position).ToVector2XZ().FromPosition(Vector2.one);

        public Rect Envelope => AABB;
        
        /// <summary>
        /// Walks from road to road through junctions, meaning nodes joined to more than one road.
        /// When a road is already in result, the walk skips it, so cycles end. Every road of this
        /// node is added even when the node itself has only one road.
        /// </summary>
        public void GetRoadsRecursively(ref HashSet<RoadData> result)
        {
            foreach (RoadData road in _roadConnections)
            {
                bool added = result.Add(road);
                if (!added)
                    continue;

                foreach (PointNode pointNode in road.Nodes)
                {
                    if (pointNode is NavNode navNode && pointNode != this && navNode.RoadConnections.Count > 1)
                    {
                        navNode.GetRoadsRecursively(ref result);
                    }
                    
                }
            }
        }

        public void SetLayer()
        {
            // Needs at least one road connection, because Min throws on an empty set. Negative
            // layers clamp to 0: roads on layers -1 and 2 give 0.
            Layer = Mathf.Max(_roadConnections.Min(r => r.Layer), 0);
        }

        public override void SerializeNode(GraphSerializationContext ctx)
        {
            base.SerializeNode(ctx);
            // Written after the base data, which is the order DeserializeNode reads it back in.
            ctx.writer.Write(Layer);
        }

        public override void DeserializeNode(GraphSerializationContext ctx)
        {
            base.DeserializeNode(ctx);
            Layer = ctx.reader.ReadInt32();
        }

        public void AddRoadConnection(RoadData roadData)
        {
            _roadConnections.Add(roadData);
        }
    }
}
