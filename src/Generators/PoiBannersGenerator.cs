using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    /// <summary>
    /// Puts the names of points of interest on their buildings as text banners: side by side on
    /// the longest wall when it is long enough, else flat on the roof. It runs before the
    /// buildings (BuildingsGenerator injects it) and is reached through Instance while they are
    /// made; WorldObjectsGenerator clears Instance when the objects are created.
    /// </summary>
    public class PoiBannersGenerator : MapObjectsGenerator
    {
        private const string NameTag = "name";

        private readonly PoiBannersConfig _config;
        private readonly IPositionMapper _positionMapper;
        private readonly Transform _parent;

        public static PoiBannersGenerator Instance { get; set; }

        public PoiBannersGenerator(PoiBannersConfig config, IPositionMapper positionMapper, MapObjectsHolder mapObjectsHolder)
        {
            _config = config;
            _positionMapper = positionMapper;
            _parent = mapObjectsHolder.GetParent<PoiBanner>();
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            Instance = this;
            Progress = 1;
            return Task.CompletedTask;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        /// <summary>
        /// Adds one banner for each point of interest with a name; returns the banners added.
        /// </summary>
        public List<PoiBanner> AddBanners(BuildingData building, IEnumerable<PoiData> pointsOfInterest)
        {
            var named = pointsOfInterest
                .Where(p => p.Tags != null && p.Tags.TryGetValue(NameTag, out var name) && !string.IsNullOrWhiteSpace(name))
                .ToList();
            var banners = new List<PoiBanner>();
            Polygon foundation = building.UnitySpacePosition?.FoundationPolygon;
            if (named.Count == 0 || foundation == null || foundation.Nodes.Count < 3)
            {
                return banners;
            }

            MetricUnits metricUnits = _positionMapper.MetricUnits;
            Segment2 wall = foundation.GetLongestEdge();
            Vector2 center = foundation.GetCenter();
            Vector2 along = wall.Direction;
            Vector2 outward = new Vector2(along.y, -along.x);
            if (Vector2.Dot(outward, wall.Center - center) < 0)
            {
                outward = -outward;
            }

            float spacing = metricUnits.MeterToWorldUnits(_config.Spacing);
            float lineHeight = metricUnits.MeterToWorldUnits(new Meter(_config.FontSize)) * 1.5f;
            float top = _config.Altitude < 0
                ? building.Height
                : Mathf.Min(metricUnits.MeterToWorldUnits(new Meter(_config.Altitude)), building.Height);
            float height = top * _config.NormalizedVerticalPosition;
            bool onWall = (float)metricUnits.WorldUnitsToMeter(wall.Length) >= _config.WallLengthThresholdForOnWall;

            for (int i = 0; i < named.Count; i++)
            {
                PoiData poi = named[i];
                Vector3 position;
                Quaternion rotation;
                Vector2 size;
                if (onWall)
                {
                    // The wall is split into one slot per banner; text faces away from the wall.
                    float slot = wall.Length / named.Count;
                    Vector2 point = wall.a + along * (slot * (i + 0.5f)) + outward * (spacing * 0.1f);
                    position = point.ToVector3XZ().SetY(height);
                    rotation = Quaternion.LookRotation(-outward.ToVector3XZ(), Vector3.up);
                    size = new Vector2(Mathf.Max(slot - spacing, spacing), lineHeight);
                }
                else
                {
                    // Lines stacked across the roof, readable from above.
                    float offset = (i - (named.Count - 1) * 0.5f) * (lineHeight + spacing);
                    Vector2 point = center + outward * offset;
                    position = point.ToVector3XZ().SetY(building.Height + spacing * 0.1f);
                    rotation = Quaternion.LookRotation(Vector3.down, along.ToVector3XZ());
                    size = new Vector2(Mathf.Max(foundation.GetInscribedCircleRadius() * 2f, spacing), lineHeight);
                }

                TMPro.TextMeshPro prefab = onWall ? _config.OnWallPrefab : _config.OnRoofPrefab;
                var banner = new PoiBanner(prefab, _config.FontSize, poi, poi.Tags[NameTag], position, rotation, size,
                    metricUnits)
                {
                    GameObjectParent = _parent
                };
                AddMapObject(banner);
                banners.Add(banner);
            }

            return banners;
        }
    }
}
