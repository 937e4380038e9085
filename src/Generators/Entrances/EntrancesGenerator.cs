using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using RBush;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Entrances
{
    /// <summary>
    /// Puts entrances on building walls, each knowing the nearest road point it leads to. The OSM
    /// points with one of the config's amenity keys (entrance nodes, shops...) give an entrance on
    /// the nearest wall of the building they lie on or next to; a building left without one gets a
    /// door on its wall nearest to the road. The buildings generator calls both per building, so
    /// this generator's own pass does nothing.
    /// </summary>
    public class EntrancesGenerator : MapObjectsGenerator
    {
        /// <summary>
        /// A point this close to the outline (in world units) counts as on the wall when the
        /// outward side is tested.
        /// </summary>
        private const float SideProbe = 0.05f;

        [GeneratorInject(false)] private readonly MapData _mapData;
        [GeneratorInject(false)] private readonly RoadsGraphGenerator _roadsGraphGenerator;

        private readonly EntrancesConfig _config;
        private readonly IPositionMapper _positionMapper;
        private readonly Transform _parent;
        private readonly WeightedSet<EntranceDraft> _drafts;
        private readonly object _lock = new object();

        public EntrancesGenerator(EntrancesConfig config, IPositionMapper positionMapper,
            MapObjectsHolder mapObjectsHolder)
        {
            _config = config;
            _positionMapper = positionMapper;
            _parent = mapObjectsHolder.GetParent<Entrance>();
            _drafts = new WeightedSet<EntranceDraft>(config.Drafts.Where(d => d != null && d.Weight > 0));
        }

        protected override MapObjectsGeneratorConfig GetConfig() => _config;

        protected override Task GenerateAsync(CancellationToken token)
        {
            Progress = 1;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds an entrance for every OSM point with an amenity key that lies inside a building
        /// standing on the ground or within AmenityMaxDistance of its wall; the entrance goes on the
        /// nearest point of the nearest wall. A point near several buildings takes the nearest.
        /// </summary>
        public void GenerateEntranceFromAmenity(BuildingsGenerator buildingsGenerator)
        {
            if (_drafts.Count == 0)
            {
                return;
            }

            RTree<Building> tree = buildingsGenerator.GetBuildingsTree();
            float maxDistance = _config.AmenityMaxDistance.AsWorldUnits(_positionMapper);
            foreach (OsmPoint point in _mapData.GetDataTileSet().Points)
            {
                if (point.Tags == null || !_config.AmenityKeys.Any(point.Tags.ContainsKey))
                {
                    continue;
                }

                Vector2 position = _positionMapper.ToUnitySpace(point.Point).ToVector2XZ();
                Building nearest = null;
                Segment2 nearestWall = default;
                float nearestDistance = float.MaxValue;
                foreach (Building building in tree.Search(position.FromPosition(2 * maxDistance + 1)))
                {
                    if (!building.Data.IsOnGround)
                    {
                        continue;
                    }

                    Segment2 wall = GetNearestWall(building.Data.UnitySpacePosition.FoundationPolygon, position,
                        out float distance);
                    bool inside = building.Data.ContainsPoint(position);
                    if ((inside || distance <= maxDistance) && distance < nearestDistance)
                    {
                        nearest = building;
                        nearestWall = wall;
                        nearestDistance = distance;
                    }
                }

                if (nearest != null)
                {
                    Random random = point.GetRandom();
                    AddEntrance(nearest, nearestWall, Closest.PointSegment(position, nearestWall), ref random);
                }
            }
        }

        /// <summary>
        /// Gives a building on the ground with at least MinBuildingSurface and no entrance yet a door
        /// on the wall nearest to the nearest road, at the wall's point nearest to that road point
        /// and at least half a door from the corners. Walls shorter than the door are skipped.
        /// </summary>
        public void GenerateEntrances(Building building)
        {
            BuildingData data = building.Data;
            if (_drafts.Count == 0 || building.Entrances.Count > 0 || !data.IsOnGround || data.IsBuildingPart ||
                data.Surface < _config.MinBuildingSurface)
            {
                return;
            }

            Polygon foundation = data.UnitySpacePosition.FoundationPolygon;
            Vector2 center = data.UnitySpacePosition.GameObjectPosition.ToVector2XZ();
            if (!TryGetNearestRoadPoint(center, out Vector2 roadPoint))
            {
                return;
            }

            Random random = data.GetRandom();
            EntranceDraft draft = _drafts.GetRandomElement(ref random);
            Vector3 scale = GetScale(draft, ref random);
            float doorWidth = draft.Bounds.size.x * scale.x;
            Segment2 wall = default;
            float wallDistance = float.MaxValue;
            foreach (Segment2 edge in foundation.GetEdges())
            {
                float distance = Distance.PointSegment(roadPoint, edge);
                if (edge.Length > doorWidth && distance < wallDistance)
                {
                    wall = edge;
                    wallDistance = distance;
                }
            }

            if (wallDistance == float.MaxValue)
            {
                return;
            }

            float margin = doorWidth * 0.5f / wall.Length;
            float t = Vector2.Dot(roadPoint - wall.a, wall.b - wall.a) / (wall.Length * wall.Length);
            Vector2 position = wall.GetPoint(Mathf.Clamp(t, margin, 1 - margin));
            AddEntrance(building, wall, position, draft, scale);
        }

        private void AddEntrance(Building building, Segment2 wall, Vector2 position, ref Random random)
        {
            EntranceDraft draft = _drafts.GetRandomElement(ref random);
            AddEntrance(building, wall, position, draft, GetScale(draft, ref random));
        }

        private void AddEntrance(Building building, Segment2 wall, Vector2 position, EntranceDraft draft,
            Vector3 scale)
        {
            float minDistance = _config.MinDistanceBetween.AsWorldUnits(_positionMapper);
            lock (_lock)
            {
                foreach (Entrance other in building.Entrances)
                {
                    if (Vector2.Distance(other.Position.ToVector2XZ(), position) < minDistance)
                    {
                        return;
                    }
                }

                if (!TryGetNearestRoadPoint(position, out Vector2 roadPoint))
                {
                    roadPoint = position;
                }

                Vector2 outward = GetOutward(building.Data.UnitySpacePosition.FoundationPolygon, wall, position);
                Vector3 worldPosition = position.ToVector3XZ().SetY(building.Data.MinHeight);
                var entrance = new Entrance(draft, worldPosition, Quaternion.LookRotation(outward.ToVector3XZ()),
                    scale, roadPoint.ToVector3XZ())
                {
                    GameObjectParent = _parent
                };
                building.Entrances.Add(entrance);
                AddMapObject(entrance);
            }
        }

        /// <summary>
        /// The door is sized to a random height between the draft's MinHeight and MaxHeight; a
        /// draft without mesh bounds keeps scale 1.
        /// </summary>
        private Vector3 GetScale(EntranceDraft draft, ref Random random)
        {
            float min = (float)draft.MinHeight;
            float height = random.NextFloat(min, Mathf.Max(min, (float)draft.MaxHeight));
            if (draft.Bounds.size.y <= 0)
            {
                return Vector3.one;
            }

            return _positionMapper.MetricUnits.GetLocalScaleFromMeters(new Meter(height), draft.Bounds);
        }

        private bool TryGetNearestRoadPoint(Vector2 position, out Vector2 roadPoint)
        {
            roadPoint = default;
            if (_roadsGraphGenerator.RoadGraph == null || _roadsGraphGenerator.RoadGraph.GetRoads().Count == 0)
            {
                return false;
            }

            Segment3 segment = _roadsGraphGenerator.RoadGraph.GetNearestRoadSegment(position.ToVector3XZ());
            roadPoint = Closest.PointSegment(position,
                new Segment2(segment.a.ToVector2XZ(), segment.b.ToVector2XZ()));
            return true;
        }

        private static Segment2 GetNearestWall(Polygon polygon, Vector2 point, out float distance)
        {
            Segment2 nearest = default;
            distance = float.MaxValue;
            foreach (Segment2 edge in polygon.GetEdges())
            {
                float edgeDistance = Distance.PointSegment(point, edge);
                if (edgeDistance < distance)
                {
                    nearest = edge;
                    distance = edgeDistance;
                }
            }

            return nearest;
        }

        /// <summary>
        /// The normal of the wall that points out of the footprint, whatever the winding.
        /// </summary>
        private static Vector2 GetOutward(Polygon polygon, Segment2 wall, Vector2 position)
        {
            Vector2 normal = wall.Direction.RotateCcw90();
            if (polygon.ContainsPointInfo(position + normal * SideProbe) == PointContainsInfo.Inside)
            {
                normal = -normal;
            }

            return normal;
        }
    }
}
