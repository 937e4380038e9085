using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;
using Random = Unity.Mathematics.Random;
using TrashContainerObject = MapOperator.Runtime.MapObjects.TrashContainer;

namespace MapOperator.Runtime.Generators.TrashContainer
{
    /// <summary>
    /// Puts a trash container beside buildings: each building on the ground gets one with the
    /// config's chance, from a draft picked by weight, standing against one of its walls (facing
    /// out) and off the roads. The building's walls are tried in a random order until the container
    /// fits the collision grid. Everything is drawn from the building's seed, so a map repeats.
    /// </summary>
    public class TrashContainerGenerator : CollidingMapObjectsGenerator
    {
        /// <summary>
        /// Free space left between the wall and the container, in meters.
        /// </summary>
        private const float WallGap = 0.3f;

        /// <summary>
        /// Roads are looked for this far (in meters) around a container, wider than any road.
        /// </summary>
        private const float RoadSearchRange = 20f;

        [GeneratorInject(false)] private readonly BuildingsGenerator _buildingsGenerator;
        [GeneratorInject(false)] private readonly RoadsGraphGenerator _roadsGraphGenerator;

        private readonly TrashContainerConfig _config;
        private readonly IPositionMapper _positionMapper;
        private readonly Transform _parent;

        public TrashContainerGenerator(TrashContainerConfig config, IPositionMapper positionMapper,
            MapObjectsHolder mapObjectsHolder) : base(config)
        {
            _config = config;
            _positionMapper = positionMapper;
            _parent = mapObjectsHolder.GetParent<TrashContainerObject>();
        }

        protected override MapObjectsGeneratorConfig GetConfig() => _config;

        protected override Task GenerateAsync(CancellationToken token)
        {
            var drafts = new WeightedSet<TrashContainerDraft>(
                (_config.Drafts ?? new TrashContainerDraft[0]).Where(d => d != null && d.Prefab != null && d.Weight > 0));
            IReadOnlyList<Building> buildings = _buildingsGenerator.Buildings;
            for (int i = 0; i < buildings.Count && drafts.Count > 0; i++)
            {
                token.ThrowIfCancellationRequested();
                Building building = buildings[i];
                if (building.Data.IsOnGround && !building.Data.IsBuildingPart)
                {
                    // A seed of its own, so the chance does not follow the building's other draws.
                    Random buildingRandom = building.Data.GetRandom();
                    var random = new Random(buildingRandom.NextUInt() ^ 0x2545F491u | 1u);
                    if (random.NextFloat() < _config.ChanceToGenerateOnBuilding)
                    {
                        TryPlace(building, drafts.GetRandomElement(ref random), ref random);
                    }
                }

                Progress = (i + 1f) / buildings.Count;
            }

            return Task.CompletedTask;
        }

        private void TryPlace(Building building, TrashContainerDraft draft, ref Random random)
        {
            MetricUnits metricUnits = _positionMapper.MetricUnits;
            float size = metricUnits.MeterToWorldUnits(draft.Height);
            float gap = metricUnits.MeterToWorldUnits(new Meter(WallGap));
            Polygon foundation = building.Data.UnitySpacePosition.FoundationPolygon;
            List<Segment2> walls = foundation.GetEdges().Where(w => w.Length > 2 * size).ToList().Shuffle(ref random);
            foreach (Segment2 wall in walls)
            {
                float margin = size / wall.Length;
                Vector2 onWall = wall.GetPoint(random.NextFloat(margin, 1 - margin));
                Vector2 outward = wall.Direction.RotateCcw90();
                if (foundation.ContainsPointInfo(onWall + outward * (gap * 0.5f)) == PointContainsInfo.Inside)
                {
                    outward = -outward;
                }

                Vector2 center = onWall + outward * (gap + size * 0.5f);
                if (!IsFree(center, size))
                {
                    continue;
                }

                var container = new TrashContainerObject(draft, building, center.ToVector3XZ(),
                    Quaternion.LookRotation(outward.ToVector3XZ()), metricUnits)
                {
                    GameObjectParent = _parent
                };
                if (AddMapObject(container))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The square footprint must lie outside every building and off every road.
        /// </summary>
        private bool IsFree(Vector2 center, float size)
        {
            Rect footprint = center.FromPosition(size);
            foreach (Building other in _buildingsGenerator.GetBuildingsTree().Search(footprint))
            {
                if (other.Data.ContainsPoint(center) || footprint.Corners().Any(other.Data.ContainsPoint))
                {
                    return false;
                }
            }

            var roadGraph = _roadsGraphGenerator.RoadGraph;
            if (roadGraph == null)
            {
                return true;
            }

            float range = _positionMapper.MetricUnits.MeterToWorldUnits(new Meter(RoadSearchRange));
            foreach (RoadSegment road in roadGraph.RoadSegmentsTree.Search(center.FromPosition(size + 2 * range)))
            {
                if (Distance.PointSegment(center, road.Segment) < road.RoadData.GetRoadThickness() + size * 0.5f)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
