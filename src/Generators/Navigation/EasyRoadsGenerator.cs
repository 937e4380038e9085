/*
 * Turns elevated roads (layer 1 and up) into continuous polylines for bridge meshes. GenerateAsync
 * takes the road list from RoadsGraphGenerator. GetRoadLines then starts a line at each unvisited
 * elevated road, densifies and lifts its points, and extends it both ways through nodes where
 * exactly two roads meet. A shared HashSet marks every road placed in a line, so each road lands
 * in one line only. The drafts are kept for GetResult and also wrapped in an EasyRoadsMesh added
 * to the collision world objects, and building a line sets IsBridge on every road it uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    public class EasyRoadsGenerator : Generator, IHasResult<List<EasyRoadDraft>>
    {
        [GeneratorInject(false)] private RoadsGraphGenerator _roads;
        [GeneratorInject(false)] private EasyRoadConfig _config;
        [GeneratorInject(false)] private Collision.WorldObjects _worldObjects;
        /// <summary>
        /// Null until GenerateAsync has run.
        /// </summary>
        private List<EasyRoadDraft> _roadDrafts;

        protected override Task GenerateAsync(CancellationToken token)
        {
            List<RoadData> roads = _roads.GetResult();
            _roadDrafts = GetRoadLines(roads, token);
            _worldObjects.Add(new MapObjects.EasyRoadsMesh(_roadDrafts));
            return Task.CompletedTask;
        }

        public List<EasyRoadDraft> GetRoadLines(List<RoadData> roads, CancellationToken token)
        {
            HashSet<RoadData> checkedRoad = new();
            List<EasyRoadDraft> lines = new();
            for (int i = 0; i < roads.Count; i++)
            {
                // A road already absorbed into an earlier line is skipped so that it is not built
                // twice. The root road is marked too, so a ring of roads stops when it comes back.
                if (roads[i].Layer < 1 || !checkedRoad.Add(roads[i])) continue;

                EasyRoadDraft currentLine = new EasyRoadDraft(roads[i]);
                currentLine.Points.AddRange(GetBridgeMesh(roads[i]));

                // The backward chain starts at the root's FromNavNode and prepends, while the
                // forward chain starts at ToNavNode and appends, so Points run in the root road's
                // own direction.
                ChainRoadLine(currentLine, checkedRoad, roads[i], roads[i].FromNavNode, true);
                ChainRoadLine(currentLine, checkedRoad, roads[i], roads[i].ToNavNode, false);
                currentLine.Points.RemoveHashDuplicates();

                lines.Add(currentLine);
                token.ThrowIfCancellationRequested();
            }

            return lines;
        }

        /// <summary>
        /// Recursively follows a run of roads through nodes where exactly two roads meet; a
        /// junction of three or more roads, or a dead end, stops it. Each step keeps the line
        /// continuous. When prepending, the new points run from the far node toward currentNode;
        /// when appending, they run from currentNode outward. Recursion then continues from the far
        /// node.
        /// </summary>
        public void ChainRoadLine(EasyRoadDraft currentLine, HashSet<RoadData> checkedRoads,
            RoadData lastRoad, NavNode currentNode, bool isPreviousRoad)
        {
            if (currentNode.RoadConnections.Count != 2)
            {
                return;
            }

            RoadData nextRoad =
                currentNode.RoadConnections.FirstOrDefault(r => r != lastRoad);

            // A road already in a line ends the chain, so a closed ring of roads stops.
            if (nextRoad == null || nextRoad.Layer < 1 || checkedRoads.Contains(nextRoad))
            {
                return;
            }

            // Roads added here are marked as checked, like the root road.
            checkedRoads.Add(nextRoad);
            NavNode nextNode = nextRoad.GetOtherNode(currentNode);
            if (isPreviousRoad)
            {
                currentLine.Points.InsertRange(0, GetRoadPointsFromNode(nextRoad, nextNode));
            }
            else
            {
                currentLine.Points.AddRange(GetRoadPointsFromNode(nextRoad, currentNode));
            }

            currentLine.UsedRoads.Add(nextRoad);
            ChainRoadLine(currentLine, checkedRoads, nextRoad, nextNode, isPreviousRoad);
        }

        /// <summary>
        /// Orders a road's bridge points so they start at fromNode: natural order from FromNavNode,
        /// reversed from ToNavNode. A node at neither end throws.
        /// </summary>
        private IEnumerable<Vector3> GetRoadPointsFromNode(RoadData road, NavNode fromNode)
        {
            if (fromNode == road.FromNavNode)
            {
                return GetBridgeMesh(road);
            }

            if (fromNode == road.ToNavNode)
            {
                return GetBridgeMesh(road).Reverse();
            }

            throw new ArgumentOutOfRangeException(
                $"Node {fromNode} is not part of road {road}");
        }

        /// <summary>
        /// Copies the road's positions, bisects long gaps, then adds height by layer. If both end
        /// nodes sit on other layers, the first half ramps from the From layer to the road layer
        /// and the second half on to the To layer. If only one end differs, the whole road ramps.
        /// If neither differs, every point is raised by Layer times LayerHeight. Heights are added
        /// on top of the existing Y values.
        /// </summary>
        private Vector3[] GetBridgeMesh(RoadData road)
        {
            List<Vector3> points = road.Positions.ToList();
            AddRoadPoints(points);
            // This mutates the shared RoadData, so the flag is visible to anything reading the
            // road later.
            road.IsBridge = true;
            if (road.Layer != road.FromNavNode.Layer)
            {
                if (road.Layer != road.ToNavNode.Layer)
                {
                    // With 10 points, From layer 0, road layer 2 and To layer 1, indices 0-4 ramp
                    // from 0 to 2 and indices 5-9 from 2 down to 1; an odd count puts the extra
                    // point in the second half.
                    ApplyCurve(points, 0, points.Count / 2, road.FromNavNode.Layer,
                        road.Layer);
                    ApplyCurve(points, points.Count / 2, points.Count, road.Layer,
                        road.ToNavNode.Layer);
                }
                else
                {
                    ApplyCurve(points, 0, points.Count, road.FromNavNode.Layer, road.Layer);
                }
            }
            else if (road.Layer != road.ToNavNode.Layer)
            {
                ApplyCurve(points, 0, points.Count, road.Layer, road.ToNavNode.Layer);
            }
            else
            {
                RaisePoints(points, road.Layer);
            }

            return points.ToArray();
        }

        private void RaisePoints(List<Vector3> points, int layer)
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i] += new Vector3(0, _config.LayerHeight * layer, 0);
            }
        }

        /// <summary>
        /// Reduces a ramp to the lower layer plus a count of layers to climb. A rising ramp uses
        /// the curve forward, and a falling one uses it mirrored as Evaluate(1 - t).
        /// </summary>
        private void ApplyCurve(List<Vector3> points, int startingIndex, int endingIndex,
            int startingLayer, int endingLayer)
        {
            if (startingLayer > endingLayer)
            {
                ApplyCurve(points, startingIndex, endingIndex, startingLayer - endingLayer,
                    endingLayer, EvaluateDecreasingCurve);
            }
            else
            {
                ApplyCurve(points, startingIndex, endingIndex, endingLayer - startingLayer,
                    startingLayer, EvaluateIncreasingCurve);
            }
        }

        /// <summary>
        /// Each point gets botLayer * LayerHeight plus layers * LayerHeight * eval(t), with t going
        /// from 0 at startingIndex to 1 at endingIndex - 1. For 5 points rising from layer 0 to 2
        /// with LayerHeight 5, t is 0, 0.25, 0.5, 0.75 and 1, and the added height is 10 *
        /// curve(t).
        /// </summary>
        private void ApplyCurve(List<Vector3> points, int startingIndex, int endingIndex,
            int layers, int botLayer, Func<float, float> eval)
        {
            float iterator = 0;
            // This is the divisor for t from 0 to 1 over the range. A range of a single point
            // takes t = 0.
            int iteratorCount = Mathf.Max(1, endingIndex - startingIndex - 1);
            for (int i = startingIndex; i < endingIndex; i++)
            {
                points[i] += new Vector3(0,
                    botLayer * _config.LayerHeight +
                    layers * (eval(iterator / iteratorCount) * _config.LayerHeight));
                iterator++;
            }
        }

        private float EvaluateIncreasingCurve(float t)
        {
            return _config.RampCurver.Evaluate(t);
        }

        private float EvaluateDecreasingCurve(float t)
        {
            return _config.RampCurver.Evaluate(1 - t);
        }

        /// <summary>
        /// Repeatedly splits the currently longest gap at its midpoint until no gap exceeds
        /// ControlPointsDistance. A single 10-unit gap with a limit of 3 becomes 5+5, then four
        /// gaps of 2.5.
        /// </summary>
        private void AddRoadPoints(List<Vector3> points)
        {
            while (GetLongestDistanceIndex(points, out int index))
            {
                points.Insert(index + 1, (points[index] + points[index + 1]) / 2);
            }
        }

        /// <summary>
        /// Finds the first pair with the largest 3D gap, with ties keeping the earlier index, and
        /// reports whether that gap is too long. With fewer than two points the maximum stays
        /// negative infinity, so nothing is split.
        /// </summary>
        private bool GetLongestDistanceIndex(List<Vector3> points, out int index)
        {
            float maxDistance = float.NegativeInfinity;
            index = 0;

            for (int i = 0; i < points.Count - 1; i++)
            {
                float distance = Vector3.Distance(points[i], points[i + 1]);

                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    index = i;
                }
            }

            return maxDistance > _config.ControlPointsDistance;
        }

        public List<EasyRoadDraft> GetResult()
        {
            return _roadDrafts;
        }
    }

    /// <summary>
    /// One line of chained roads. RootRoad starts it, UsedRoads holds the root plus each road
    /// chained onto it, and Points holds their merged, lifted positions in line order.
    /// </summary>
    public class EasyRoadDraft
    {
        public EasyRoadDraft(RoadData rootRoad)
        {
            RootRoad = rootRoad;
            Points = new List<Vector3>();
            UsedRoads = new List<RoadData> { rootRoad };
        }

        public RoadData RootRoad { get; }

        public List<Vector3> Points { get; }
        public List<RoadData> UsedRoads { get; }
        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public EasyRoads3Dv3.ERRoad RoadMesh { get; set; }
    }
}
