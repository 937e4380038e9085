using System;
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using Pathfinding;
using UnityEngine;

namespace MapOperator.Runtime.Data.ConvertedData
{
    /// <summary>
    /// One OSM road converted to a world-space polyline with the flags read from its tags. The road
    /// graph gives it its nodes: Nodes runs from FromNavNode (first position) to ToNavNode (last
    /// position), one node per distinct position; they stay empty and null until the road is added
    /// to a RoadGraph and the graph is scanned. Two roads are equal when their ids are (the data set
    /// holds one road per id).
    /// </summary>
    public class RoadData : IOsmData, IEquatable<RoadData>
    {
        /// <summary>
        /// The values the converter reads from the road's tags.
        /// </summary>
        public readonly struct ConvertedOsmRoadData
        {
            public readonly int ForwardLanes;
            public readonly int BackwardLanes;
            public readonly bool IsOneWay;
            public readonly bool IsTunnel;
            public readonly bool IsBridge;
            public readonly int Layer;

            public ConvertedOsmRoadData(int forwardLanes, int backwardLanes, bool isOneWay, bool isTunnel,
                bool isBridge, int layer)
            {
                ForwardLanes = forwardLanes;
                BackwardLanes = backwardLanes;
                IsOneWay = isOneWay;
                IsTunnel = isTunnel;
                IsBridge = isBridge;
                Layer = layer;
            }
        }

        private readonly List<PointNode> _nodes = new List<PointNode>();
        private readonly float _thickness;

        public RoadData(OsmRoad osm, List<Vector3> worldPositions, ConvertedOsmRoadData data, float costMultiplier,
            IPositionMapper mapper, Meter thickness)
        {
            Id = osm.ID;
            OsmId = osm.OsmId;
            Tags = osm.Tags ?? new Dictionary<string, string>();
            Positions = worldPositions;
            ForwardLanes = data.ForwardLanes;
            BackwardLanes = data.BackwardLanes;
            IsOneWay = data.IsOneWay;
            IsTunnel = data.IsTunnel;
            IsBridge = data.IsBridge;
            // A tunnel's depth is its own (the tunnel elevation lowers it below its entrances), so
            // it keeps the ground layer; other roads below ground stay on their negative layer.
            Layer = data.IsTunnel ? Math.Max(data.Layer, 0) : data.Layer;
            CostMultiplier = costMultiplier;

            // The configured thickness is the distance from the centre line to the edge for one
            // lane; an untagged road counts two lanes, or one when it is one-way.
            int lanes = Math.Max(ForwardLanes + BackwardLanes, IsOneWay ? 1 : 2);
            _thickness = mapper.MetricUnits.MeterToWorldUnits(thickness) * lanes;

            for (int i = 1; i < Positions.Count; i++)
            {
                Length += Vector3.Distance(Positions[i - 1], Positions[i]);
            }
        }

        public long Id { get; }

        public long OsmId { get; }

        public Dictionary<string, string> Tags { get; }

        /// <summary>
        /// World positions from the first to the last point of the road.
        /// </summary>
        public List<Vector3> Positions { get; }

        public int ForwardLanes { get; }

        public int BackwardLanes { get; }

        public bool IsOneWay { get; }

        public bool IsTunnel { get; }

        /// <summary>
        /// Settable: a road built into a bridge mesh is marked as a bridge.
        /// </summary>
        public bool IsBridge { get; set; }

        public int Layer { get; }

        /// <summary>
        /// Multiplies the cost of travelling the road in the graph (lower is preferred).
        /// </summary>
        public float CostMultiplier { get; }

        /// <summary>
        /// Length of the polyline in world units.
        /// </summary>
        public float Length { get; }

        public IReadOnlyList<PointNode> Nodes => _nodes;

        public NavNode FromNavNode { get; private set; }

        public NavNode ToNavNode { get; private set; }

        /// <summary>
        /// Distance from the centre line to the edge of the road, in world units.
        /// </summary>
        public float GetRoadThickness()
        {
            return _thickness;
        }

        /// <summary>
        /// The node at the other end of the road.
        /// </summary>
        public NavNode GetOtherNode(NavNode node)
        {
            if (node == FromNavNode)
            {
                return ToNavNode;
            }

            if (node == ToNavNode)
            {
                return FromNavNode;
            }

            throw new ArgumentOutOfRangeException(nameof(node), $"Node {node} is not an end of road {Id}");
        }

        /// <summary>
        /// The node after FromNavNode.
        /// </summary>
        public PointNode GetSecondPoint()
        {
            return _nodes.Count > 1 ? _nodes[1] : ToNavNode;
        }

        /// <summary>
        /// The node before ToNavNode.
        /// </summary>
        public PointNode GetSecondLastPoint()
        {
            return _nodes.Count > 1 ? _nodes[_nodes.Count - 2] : FromNavNode;
        }

        /// <summary>
        /// The road's segments on the X/Z plane, added to result (a new list when null).
        /// </summary>
        public List<Segment2> GetRawSegments(List<Segment2> result)
        {
            result ??= new List<Segment2>(Math.Max(0, Positions.Count - 1));
            for (int i = 1; i < Positions.Count; i++)
            {
                result.Add(new Segment2(new Vector2(Positions[i - 1].x, Positions[i - 1].z),
                    new Vector2(Positions[i].x, Positions[i].z)));
            }

            return result;
        }

        /// <summary>
        /// The road's segments with distanceFromIntersection (world units) cut off at both ends; empty
        /// when the road is no longer than twice that distance.
        /// </summary>
        public List<Segment3> GetAvailableSegments(float distanceFromIntersection)
        {
            var result = new List<Segment3>();
            float start = Mathf.Max(0, distanceFromIntersection);
            float end = Length - start;
            if (end <= start)
            {
                return result;
            }

            float travelled = 0;
            for (int i = 1; i < Positions.Count; i++)
            {
                Vector3 a = Positions[i - 1];
                Vector3 b = Positions[i];
                float length = Vector3.Distance(a, b);
                float segmentStart = travelled;
                travelled += length;
                if (length <= 0 || travelled <= start || segmentStart >= end)
                {
                    continue;
                }

                float from = Mathf.Max(start - segmentStart, 0) / length;
                float to = Mathf.Min(end - segmentStart, length) / length;
                result.Add(new Segment3(Vector3.Lerp(a, b, from), Vector3.Lerp(a, b, to)));
            }

            return result;
        }

        /// <summary>
        /// Called by the road graph when it builds its nodes; replaces any earlier nodes.
        /// </summary>
        internal void SetNodes(List<PointNode> nodes)
        {
            _nodes.Clear();
            _nodes.AddRange(nodes);
            FromNavNode = nodes.Count > 0 ? (NavNode)nodes[0] : null;
            ToNavNode = nodes.Count > 0 ? (NavNode)nodes[nodes.Count - 1] : null;
        }

        public bool Equals(RoadData other)
        {
            return other is not null && Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is RoadData other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        public override string ToString()
        {
            return $"Road {Id} (osm {OsmId})";
        }
    }
}
