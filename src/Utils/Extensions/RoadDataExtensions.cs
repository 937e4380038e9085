using System;
using System.Collections.Generic;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Navigation;
using Pathfinding;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class RoadDataExtensions
    {
        public static float AngleBetweenRoads(this RoadData road, RoadData other, NavNode throughNode)
        {
            Vector3 roadDir = road.GetDirectionFromNode(throughNode);
            Vector3 otherDir = other.GetDirectionFromNode(throughNode);

            // Measured around world up; negative results wrap into the positive range, so -90
            // becomes 270.
            float angle = Vector3.SignedAngle(roadDir, otherDir, Vector3.up);
            if (angle < 0)
            {
                angle = 360 + angle;
            }
            
            return angle;
        }
        
        public static Vector3 GetDirectionFromNode(this RoadData road, NavNode node)
        {
            // Not normalized; its length is the distance to the next point.
            return (Vector3)road.GetNextNode(node).position - (Vector3)node.position;
        }

        /// <summary>
        /// Get the PointNode that comes next, going from currentNode to either FromNavNode or ToNavNode.
        /// </summary>
        public static PointNode GetNextNode(this RoadData road, PointNode currentNode)
        {
            // Only Nodes is searched, and the first match wins; from the last node (ToNavNode) the
            // next one goes back towards FromNavNode.
            for (int i = 0; i < road.Nodes.Count; i++)
            {
                if (road.Nodes[i] == currentNode)
                {
                    return i + 1 < road.Nodes.Count ? road.Nodes[i + 1] : road.GetSecondLastPoint();
                }
            }

            throw new ArgumentOutOfRangeException($"Node {currentNode} is not part of road {road}");
        }
        
        /// <summary>
        /// Gets all points of this road starting from the given node and ending in the end node.
        /// </summary>
        /// <param name="node">Needs to be either the starting or ending node of this road.</param>
        public static List<Vector3> GetPointsOrdered(this RoadData road, NavNode node)
        {
            // Room for the inner points plus both end nodes; Nodes itself begins and ends with the
            // end nodes, so only its inner points are copied.
            var points = new List<Vector3>((road.Nodes?.Count ?? 0) + 2);

            // If FromNavNode and ToNavNode are the same node, this branch always wins.
            if (node == road.FromNavNode)
            {
                points.Add((Vector3)node.position);
                for (int i = 1; i < road.Nodes.Count - 1; i++)
                {
                    points.Add((Vector3)road.Nodes[i].position);
                }

                points.Add((Vector3)road.ToNavNode.position);
            }
            else if (node == road.ToNavNode)
            {
                // Reversed so the list still begins at the given node and ends at the opposite
                // end.
                points.Add((Vector3)road.ToNavNode.position);
                for (int i = road.Nodes.Count - 2; i >= 1; i--)
                {
                    points.Add((Vector3)road.Nodes[i].position);
                }
                points.Add((Vector3)road.FromNavNode.position);
            }
            else
            {
                throw new ArgumentOutOfRangeException($"Node {node} is not part of road {road}");
            }

            return points;
        }
    }
}
