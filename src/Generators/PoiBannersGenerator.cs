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
    /// buildings (BuildingsGenerator injects it and calls AddBanners for each building once its
    /// points of interest are attached); Instance points at it meanwhile, and
    /// WorldObjectsGenerator clears Instance when the objects are created.
    /// </summary>
    public class PoiBannersGenerator : MapObjectsGenerator
    {
        private const string NameTag = "name";

        /// <summary>
        /// Height of a line of text per unit of font size.
        /// </summary>
        private const float LineHeightPerFontSize = 1.5f;

        /// <summary>
        /// How far off the wall or roof (in world units) a banner stands.
        /// </summary>
        private const float SideProbe = 0.05f;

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
        /// Adds one banner for each name among the building's points of interest and the building
        /// itself (a point without a name that stands for the building takes the building's name);
        /// returns the banners added. When the building's longest wall is at least WallLengthThresholdForOnWall
        /// meters, the banners stand side by side along it, Spacing apart, facing out, at
        /// NormalizedVerticalPosition of the allowed height (the wall top, or Altitude meters when
        /// that is lower and not negative); else they lie on the roof in rows Spacing apart,
        /// readable from above. Text is FontSize meters high.
        /// </summary>
        public List<PoiBanner> AddBanners(BuildingData building, IEnumerable<PoiData> pointsOfInterest)
        {
            var banners = new List<PoiBanner>();
            Polygon foundation = building.UnitySpacePosition?.FoundationPolygon;
            if (pointsOfInterest == null || foundation?.Nodes == null || foundation.Nodes.Count < 3)
            {
                return banners;
            }

            var named = new List<(PoiData poi, string name)>();
            foreach (PoiData poi in pointsOfInterest)
            {
                string name = GetName(building, poi);
                if (name != null && named.TrueForAll(n => n.name != name))
                {
                    named.Add((poi, name));
                }
            }

            // A named building is a point of interest of its own (a church, a school, a market
            // hall), also when no point stands for it.
            string buildingName = GetName(building);
            if (buildingName != null && named.TrueForAll(n => n.name != buildingName))
            {
                named.Add((new PoiData(building.OsmId, building.Id, building.UnitySpacePosition.GameObjectPosition,
                    building.Tags), buildingName));
            }

            if (named.Count == 0)
            {
                return banners;
            }

            MetricUnits metricUnits = _positionMapper.MetricUnits;
            Segment2 wall = foundation.GetLongestEdge();
            Vector2 center = foundation.GetCenter();
            Vector2 along = wall.Direction;
            Vector2 outward = along.RotateCcw90();
            if (foundation.ContainsPointInfo(wall.Center + outward * SideProbe) == PointContainsInfo.Inside)
            {
                outward = -outward;
            }

            float spacing = metricUnits.MeterToWorldUnits(_config.Spacing);
            float lineHeight = metricUnits.MeterToWorldUnits(new Meter(_config.FontSize)) * LineHeightPerFontSize;
            float wallTop = building.MinHeight + building.Height;
            float top = _config.Altitude < 0
                ? wallTop
                : Mathf.Min(metricUnits.MeterToWorldUnits(new Meter(_config.Altitude)), wallTop);
            float height = Mathf.Max(building.MinHeight, top * _config.NormalizedVerticalPosition);
            float slot = (wall.Length - spacing * (named.Count + 1)) / named.Count;
            bool onWall = IsWallLongEnough(wall) && slot > 0;

            for (int i = 0; i < named.Count; i++)
            {
                Vector3 position;
                Quaternion rotation;
                Vector2 size;
                if (onWall)
                {
                    // Slots of equal length with Spacing before, between and after them; the text
                    // stands just off the wall and faces away from it.
                    Vector2 point = wall.a + along * (spacing * (i + 1) + slot * (i + 0.5f)) + outward * SideProbe;
                    position = point.ToVector3XZ().SetY(height);
                    rotation = Quaternion.LookRotation(-outward.ToVector3XZ(), Vector3.up);
                    size = new Vector2(Mathf.Max(slot, lineHeight), lineHeight);
                }
                else
                {
                    // Rows stacked across the roof around its center.
                    float offset = (i - (named.Count - 1) * 0.5f) * (lineHeight + spacing);
                    Vector2 point = center + outward * offset;
                    position = point.ToVector3XZ().SetY(wallTop + SideProbe);
                    rotation = Quaternion.LookRotation(Vector3.down, along.ToVector3XZ());
                    size = new Vector2(Mathf.Max(foundation.GetInscribedCircleRadius() * 2f, lineHeight), lineHeight);
                }

                TMPro.TextMeshPro prefab = onWall ? _config.OnWallPrefab : _config.OnRoofPrefab;
                var banner = new PoiBanner(prefab, _config.FontSize, named[i].poi, named[i].name, position, rotation,
                    size, metricUnits)
                {
                    GameObjectParent = _parent
                };
                AddMapObject(banner);
                banners.Add(banner);
            }

            return banners;
        }

        /// <summary>
        /// Whether banners go on this wall rather than on the roof.
        /// </summary>
        private bool IsWallLongEnough(Segment2 wall)
        {
            return (float)_positionMapper.MetricUnits.WorldUnitsToMeter(wall.Length) >= _config.WallLengthThresholdForOnWall;
        }

        private static string GetName(BuildingData building, PoiData poi)
        {
            if (poi.Tags != null && poi.Tags.TryGetValue(NameTag, out string name) && !string.IsNullOrWhiteSpace(name))
            {
                return name;
            }

            return poi.OsmId == building.OsmId ? GetName(building) : null;
        }

        private static string GetName(BuildingData building)
        {
            return building.Tags != null && building.Tags.TryGetValue(NameTag, out string name) &&
                   !string.IsNullOrWhiteSpace(name)
                ? name
                : null;
        }
    }
}
