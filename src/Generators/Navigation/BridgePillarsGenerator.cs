/*
 * Places bridge pillars along the elevated road lines produced by EasyRoadsGenerator.
 * GenerateAsync converts the configured metre spacings to world units. It then walks each line
 * point by point, summing horizontal distance since the last pillar, and tries a pillar only where
 * the step is not too steep and the spacing has been reached. The spacings live in fields, so
 * GetStopSpawningIndex and CheckRoadsInterection see zero until GenerateAsync has run. The
 * easy-roads result must already be generated, because its list is iterated directly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    public partial class BridgePillarsGenerator : CollidingMapObjectsGenerator
    {
        [GeneratorInject(false)] private EasyRoadsGenerator _easyRoads;
        [GeneratorInject(false)] private IPositionMapper _positionMapper;
        [GeneratorInject(false)] private RoadsDataGenerator _roadsDataGenerator;
        [GeneratorInject(false)] private RoadsGraphGenerator _roadsGraphGenerator;
        private BridgePillarsConfig _config;
        private Transform _parent;
        private float MinDistanceBetween;
        private float MinDistanceFromRoad;

        public BridgePillarsGenerator(BridgePillarsConfig collidingObjectConfig,
            MapObjectsHolder mapObjectsHolder) : base(collidingObjectConfig)
        {
            _config = collidingObjectConfig;
            _parent = mapObjectsHolder.GetParent<BridgePillar>();
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            List<EasyRoadDraft> draftRoads = _easyRoads.GetResult();
            var roadSegmentsTree = _roadsGraphGenerator.RoadGraph.RoadSegmentsTree;
            // Both spacings are stored in world units, because everything below compares them with
            // XZ distances between world positions.
            MinDistanceBetween =
                _positionMapper.MetricUnits.MeterToWorldUnits(new Utils.Metrics.Meter(
                    _config.MinDistanceBetween));
            MinDistanceFromRoad =
                _positionMapper.MetricUnits.MeterToWorldUnits(new Utils.Metrics.Meter(
                    _config.MinDistanceFromRoads));

            foreach (EasyRoadDraft currentDraft in draftRoads)
            {
                // Each draft counts its own distance from its start.
                float distanceSinceLastSpawn = 0;
                token.ThrowIfCancellationRequested();
                // Pillars are tried only at indices 1..stop, which keeps the last stretch of the
                // line, at least MinDistanceBetween long, free of pillars.
                int stopSpawningIndex = GetStopSpawningIndex(currentDraft.Points);
                for (int i = 1; i <= stopSpawningIndex; i++)
                {
                    distanceSinceLastSpawn += Vector2.Distance(
                        currentDraft.Points[i - 1].ToVector2XZ(),
                        currentDraft.Points[i].ToVector2XZ());

                    // The tests short-circuit, so SpawnPillar runs only after slope and spacing
                    // pass. If it refuses, the counter is not reset and keeps growing, so the next
                    // point tries again.
                    if (!IsNotHighSlope(currentDraft.Points[i - 1], currentDraft.Points[i]) ||
                        distanceSinceLastSpawn < MinDistanceBetween ||
                        !SpawnPillar(currentDraft, i, roadSegmentsTree))
                    {
                        continue;
                    }

                    distanceSinceLastSpawn = 0;
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Walks back from the end adding XZ segment lengths and returns the first index whose tail
        /// reaches MinDistanceBetween. With points 2 units apart at indices 0..4 and a spacing of
        /// 5, the sums are 2, 4, 6, so it returns 1. A line shorter than the spacing, or one with
        /// fewer than two points, gives 0, and the caller's loop then does nothing.
        /// </summary>
        public int GetStopSpawningIndex(List<Vector3> points)
        {
            var distance = 0f;
            for (int i = points.Count - 2; i >= 0; i--)
            {
                distance += Vector2.Distance(points[i].ToVector2XZ(),
                    points[i + 1].ToVector2XZ());
                if (distance >= MinDistanceBetween)
                {
                    return i;
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns false as soon as a segment of a road outside this line's UsedRoads lies closer
        /// in XZ than pillar.Size times MinDistanceFromRoad; for size 2 and 1.5 that limit is 3
        /// units. Roads belonging to the line itself are skipped.
        /// </summary>
        public bool CheckRoadsInterection(EasyRoadDraft currentDraft, BridgePillar pillar,
            IReadOnlyList<RoadSegment> roadSegments)
        {
            for (int i = 0; i < roadSegments.Count; i++)
            {
                if (!currentDraft.UsedRoads.Any(r => r.Equals(roadSegments[i].RoadData)) &&
                    Distance.PointSegment(pillar.Position.ToVector2XZ(), roadSegments[i].Segment) <
                    pillar.Size * MinDistanceFromRoad)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the step with its horizontal projection, which gives its angle above or below
        /// the ground plane; steps at or above MaxSlopeAngle are refused.
        /// </summary>
        public bool IsNotHighSlope(Vector3 p1, Vector3 p2)
        {
            Vector3 dir = p2 - p1;
            return Vector3.Angle(dir.SetY(0), dir) < _config.MaxSlopeAngle;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }
    }
}
