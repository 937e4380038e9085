using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Building;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using RBush;
using UnityEngine;
using GeometryUtility = MapOperator.Runtime.Utils.Geometry.GeometryUtility;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators
{
    /// <summary>
    /// Adds buildings where the map data has too few of them: when the map has at least MinRoads
    /// roads but fewer buildings than max(MinBuildings, roads × MinBuildingsPerRoad), rectangular
    /// buildings are added along the roads until that count is reached. Candidate spots are drawn
    /// along every road (RandomPointsPerUnit per world unit of road, on either side), each building
    /// stands MinDistanceFromRoad from the road's edge, mostly parallel to it, with a width between
    /// MinBuildingWidth and MaxBuildingWidth and a surface of the existing buildings' average
    /// scaled by the multipliers. A spot is dropped when the building would leave the map, touch
    /// another building or come nearer to a road. The buildings get "building=yes" and the
    /// config's tags, are converted like OSM buildings (heights and roofs from BuildingsConfig) and
    /// are placed as Building objects under the buildings' parent.
    /// </summary>
    public class MissingBuildingsGenerator : CollidingMapObjectsGenerator
    {
        /// <summary>
        /// Ids of the added buildings count down from here, clear of OSM ids.
        /// </summary>
        private const long FirstId = -2_000_000_000L;

        [GeneratorInject(false)] private readonly BuildingsGenerator _buildingsGenerator;
        [GeneratorInject(false)] private readonly RoadsGraphGenerator _roadsGraphGenerator;

        private readonly MissingBuildingsConfig _config;
        private readonly BuildingsConfig _buildingsConfig;
        private readonly IPositionMapper _positionMapper;
        private readonly IUsedPoiProvider _usedPoiProvider;
        private readonly Rect _mapBound;
        private readonly Transform _parent;
        private readonly List<Building> _buildings = new List<Building>();
        private readonly RTree<Building> _tree = new RTree<Building>();

        public MissingBuildingsGenerator(MissingBuildingsConfig config, BuildingsConfig buildingsConfig,
            IPositionMapper positionMapper, IMapBoundProvider mapBoundProvider, IUsedPoiProvider usedPoiProvider,
            MapObjectsHolder mapObjectsHolder) : base(config)
        {
            _config = config;
            _buildingsConfig = buildingsConfig;
            _positionMapper = positionMapper;
            _usedPoiProvider = usedPoiProvider;
            _mapBound = mapBoundProvider.GetBound();
            _parent = mapObjectsHolder.GetParent<Building>();
        }

        /// <summary>
        /// How many buildings are missing: none when there are fewer than MinRoads roads (the area
        /// is not mapped enough to tell), else what is lacking to max(MinBuildings,
        /// roads × MinBuildingsPerRoad).
        /// </summary>
        private static int GetMissingCount(MissingBuildingsConfig config, int buildingsCount, int roadsCount)
        {
            if (roadsCount < config.MinRoads)
            {
                return 0;
            }

            int target = Mathf.Max(config.MinBuildings, Mathf.CeilToInt(roadsCount * config.MinBuildingsPerRoad));
            return Mathf.Max(0, target - buildingsCount);
        }

        protected override MapObjectsGeneratorConfig GetConfig() => _config;

        protected override Task GenerateAsync(CancellationToken token)
        {
            List<RoadData> roads = _roadsGraphGenerator.RoadGraph?.GetRoads() ?? new List<RoadData>();
            int missing = GetMissingCount(_config, _buildingsGenerator.GetBuildingCount(), roads.Count);
            if (missing == 0)
            {
                Progress = 1;
                return Task.CompletedTask;
            }

            var converter = new OsmTaggedGeometryToBuildingConverter(_buildingsConfig, _positionMapper, _usedPoiProvider);
            float averageSurface = GetAverageSurface();
            var tagCounts = new int[_config.Tags?.Length ?? 0];
            List<Candidate> candidates = GetCandidates(roads);
            for (int i = 0; i < candidates.Count && _buildings.Count < missing; i++)
            {
                token.ThrowIfCancellationRequested();
                Candidate candidate = candidates[i];
                Random random = candidate.Random;
                List<Vector2> corners = GetFootprint(candidate, averageSurface, ref random);
                if (!IsFree(corners))
                {
                    continue;
                }

                long id = FirstId - _buildings.Count;
                Dictionary<string, string> tags = GetTags(tagCounts, ref random);
                BuildingData data = converter.Convert(CreateOsmBuilding(id, tags, corners));
                var building = new Building(data, _buildingsConfig.BuildingsMaterial)
                {
                    ID = id,
                    GameObjectParent = _parent
                };
                if (AddMapObject(building))
                {
                    CountTags(tags, tagCounts);
                    _buildings.Add(building);
                    _tree.Insert(building);
                }

                Progress = (float)_buildings.Count / missing;
            }

            Progress = 1;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Average footprint surface of the data's buildings in world units; without any, a square of
        /// the middle width.
        /// </summary>
        private float GetAverageSurface()
        {
            IReadOnlyList<Building> buildings = _buildingsGenerator.Buildings;
            if (buildings.Count == 0)
            {
                float side = (_config.MinBuildingWidth + _config.MaxBuildingWidth) * 0.5f;
                return side * side;
            }

            return buildings.Average(b => b.Data.UnitySpacePosition.FoundationPolygon.Surface);
        }

        /// <summary>
        /// Spots along every road segment, each with its own seed from the road, in a shuffled order
        /// so the added buildings spread over all roads.
        /// </summary>
        private List<Candidate> GetCandidates(List<RoadData> roads)
        {
            var candidates = new List<Candidate>();
            foreach (RoadData road in roads.OrderBy(r => r.Id))
            {
                Random random = road.GetRandom();
                for (int i = 0; i < road.Positions.Count - 1; i++)
                {
                    var segment = new Segment2(road.Positions[i].ToVector2XZ(), road.Positions[i + 1].ToVector2XZ());
                    // Rounding by chance keeps the expected count for short segments.
                    int count = Mathf.FloorToInt(segment.Length * _config.RandomPointsPerUnit + random.NextFloat());
                    for (int j = 0; j < count; j++)
                    {
                        Vector2 point = segment.GetPoint(random.NextFloat());
                        float side = random.NextBool() ? 1f : -1f;
                        candidates.Add(new Candidate(road, segment, point, side,
                            new Random(random.NextUInt() | 1u)));
                    }
                }
            }

            var order = new Random((uint)(candidates.Count * 2654435761L % uint.MaxValue) | 1u);
            return candidates.Shuffle(ref order);
        }

        /// <summary>
        /// The rectangle's corners: width along the road, depth toward it from the surface, the near
        /// side MinDistanceFromRoad from the road's edge.
        /// </summary>
        private List<Vector2> GetFootprint(Candidate candidate, float averageSurface, ref Random random)
        {
            float width = random.NextFloat(_config.MinBuildingWidth, _config.MaxBuildingWidth);
            float surface = averageSurface *
                            random.NextFloat(_config.MinAvgBuildingSizeMultiplier, _config.MaxAvgBuildingSizeMultiplier);
            float depth = Mathf.Clamp(surface / width, _config.MinBuildingWidth, _config.MaxBuildingWidth);
            Vector2 along = candidate.Segment.Direction;
            Vector2 normal = along.RotateCcw90() * candidate.Side;
            float distance = candidate.Road.GetRoadThickness() + _config.MINDistanceFromRoad.AsWorldUnits(_positionMapper);
            Vector2 center = candidate.Point + normal * (distance + depth * 0.5f);
            if (random.NextFloat() >= _config.ParallelToRoadChance)
            {
                along = along.RotateAroundPivot(Vector2.zero, random.NextFloat(0, 180));
            }

            Vector2 across = along.RotateCcw90();
            Vector2 halfWidth = along * (width * 0.5f);
            Vector2 halfDepth = across * (depth * 0.5f);
            return new List<Vector2>
            {
                center - halfWidth - halfDepth,
                center + halfWidth - halfDepth,
                center + halfWidth + halfDepth,
                center - halfWidth + halfDepth,
            };
        }

        /// <summary>
        /// Inside the map, clear of every building (theirs and ours, by bounds) and no nearer to a
        /// road than its edge plus MinDistanceFromRoad (a small tolerance lets the road it was placed
        /// from pass).
        /// </summary>
        private bool IsFree(List<Vector2> corners)
        {
            Rect bounds = GeometryUtility.GetRect(corners);
            if (!corners.All(_mapBound.Contains))
            {
                return false;
            }

            if (_buildingsGenerator.GetBuildingsTree().Search(bounds).Count > 0 || _tree.Search(bounds).Count > 0)
            {
                return false;
            }

            var roadGraph = _roadsGraphGenerator.RoadGraph;
            if (roadGraph == null)
            {
                return true;
            }

            float minDistance = _config.MINDistanceFromRoad.AsWorldUnits(_positionMapper) * 0.99f;
            var footprint = new Polygon(corners);
            Segment2[] edges = corners.GetSegments();
            float range = minDistance + 50f;
            Rect searchBounds = Rect.MinMaxRect(bounds.xMin - range, bounds.yMin - range, bounds.xMax + range,
                bounds.yMax + range);
            foreach (RoadSegment road in roadGraph.RoadSegmentsTree.Search(searchBounds))
            {
                float allowed = road.RoadData.GetRoadThickness() + minDistance;
                if (footprint.ContainsPointInfo(road.Segment.a) != PointContainsInfo.Outside ||
                    edges.Any(edge => Distance.SegmentSegment(edge, road.Segment) < allowed))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// "building=yes", then each configured tag with its percentage chance while its MaxAmount
        /// is not reached (a later tag of the same key wins).
        /// </summary>
        private Dictionary<string, string> GetTags(int[] tagCounts, ref Random random)
        {
            var tags = new Dictionary<string, string> { { "building", "yes" } };
            for (int i = 0; i < tagCounts.Length; i++)
            {
                MissingBuildingsConfig.TagConfig tag = _config.Tags[i];
                if (tag == null || string.IsNullOrEmpty(tag.Key) || tagCounts[i] >= tag.MaxAmount)
                {
                    continue;
                }

                if (random.NextFloat(0, 100) < tag.OnPercentOfBuildings)
                {
                    tags[tag.Key] = tag.Value;
                }
            }

            return tags;
        }

        private void CountTags(Dictionary<string, string> tags, int[] tagCounts)
        {
            for (int i = 0; i < tagCounts.Length; i++)
            {
                MissingBuildingsConfig.TagConfig tag = _config.Tags[i];
                if (tag != null && tag.Key != null && tags.TryGetValue(tag.Key, out string value) && value == tag.Value)
                {
                    tagCounts[i]++;
                }
            }
        }

        private OsmBuilding CreateOsmBuilding(long id, Dictionary<string, string> tags, List<Vector2> corners)
        {
            return new OsmBuilding
            {
                ID = id,
                OsmId = id,
                Tags = tags,
                Geometry = new[]
                {
                    new OsmPolygon
                    {
                        Polygon = new OsmGeometry { Points = corners.ToGeoMetersCoordinates(_positionMapper) },
                        Holes = new OsmGeometry[0]
                    }
                }
            };
        }

        private readonly struct Candidate
        {
            public readonly RoadData Road;
            public readonly Segment2 Segment;
            public readonly Vector2 Point;
            public readonly float Side;
            public readonly Random Random;

            public Candidate(RoadData road, Segment2 segment, Vector2 point, float side, Random random)
            {
                Road = road;
                Segment = segment;
                Point = point;
                Side = side;
                Random = random;
            }
        }
    }
}
