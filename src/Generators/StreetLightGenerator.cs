/*
 * Places street lights in two passes. The first pass runs on OSM points tagged as street lamps.
 * The second, skipped in load mode, runs along roads whose tags match the config's generateAt
 * list. On roads, lamps are stepped along the path at a random spacing drawn once per road, and
 * they alternate sides on two-way roads. A road candidate is dropped if it lies near a roads-graph
 * intersection or within that spacing of an OSM lamp. Every lamp goes through AddMapObject, and
 * accepted ones enter the RTree returned by GetResult. In save mode, road lamps are also written
 * back to the map data editor as OSM points carrying rotation and prefab tags.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Databases;
using MapOperator.Runtime.Drafts.StreetLights;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapEditor;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using Pathfinding.Util;
using RBush;
using Unity.Mathematics;
using UnityEngine;
using float2 = Unity.Mathematics.float2;
using float3 = Unity.Mathematics.float3;
using float4 = Unity.Mathematics.float4;
using Random = Unity.Mathematics.Random;
using Rect = UnityEngine.Rect;
using GeometryUtility = MapOperator.Runtime.Utils.Geometry.GeometryUtility;

namespace MapOperator.Runtime.Generators
{
    public class StreetLightGenerator : CollidingMapObjectsGenerator, IHasResult<RTree<StreetLight>>
    {
        [GeneratorInject(false)] private MapConfig _mapConfig;
        [GeneratorInject(false)] private readonly MapData _mapData;
        [GeneratorInject(true)] private MapDataEditor _mapDataEditor;
        [GeneratorInject(false)] private readonly RoadsDataGenerator _roadsDataGenerator;
        [GeneratorInject(true)] private readonly Navigation.RoadsGraphGenerator _roadsGraphGenerator;
        [GeneratorInject(true)] private IDatabase<GameObject> _gameObjectsDatabase;

        private readonly StreetLightConfig _config;
        private readonly Transform _lightsParent;
        private readonly IPositionMapper _positionMapper;

        /// <summary>
        /// The three spacing values are converted from metres to world units once, here.
        /// </summary>
        private readonly float _minDistance;
        private readonly float _maxDistance;
        private readonly float _distanceFromJunction;

        /// <summary>
        /// A single interpolator is shared by every road and reset with SetPath at the start of
        /// each CreateLamps call.
        /// </summary>
        private readonly PathInterpolator _pathInterpolator = new PathInterpolator();
        /// <summary>
        /// A buffer reused for every junction query; it is cleared before each search.
        /// </summary>
        private List<NavNode> _closeNodesBuffer = new List<NavNode>();
        private RTree<StreetLight> _rTree = new RTree<StreetLight>();
        /// <summary>
        /// Holds only lamps that came from OSM points. Road lamps are tested against this tree in
        /// IsOverlappingAnyLamp, not against each other.
        /// </summary>
        private RTree<StreetLight> _osmStreetLights = new RTree<StreetLight>();

        public StreetLightGenerator(StreetLightConfig config, IPositionMapper positionMapper,
            MapObjectsHolder mapObjectsHolder) : base(config)
        {
            _config = config;
            _lightsParent = mapObjectsHolder.GetParent<StreetLight>();
            _positionMapper = positionMapper;

            _minDistance = positionMapper.MetricUnits.MeterToWorldUnits(config.DistanceBetween);
            _maxDistance = positionMapper.MetricUnits.MeterToWorldUnits(config.MaxDistanceBetween);
            _distanceFromJunction = positionMapper.MetricUnits.MeterToWorldUnits(config.DistanceFromJunction);
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            // OSM lamps are placed first so the overlap tree is filled before any road lamp is
            // checked against it.
            GenerateAtAmenities();
            if (!_mapConfig.LoadMode)
            {
                foreach (RoadData roadData in _roadsDataGenerator.GetResult())
                {
                    if (!IsValid(roadData)) continue;
                    CreateLamps(roadData);
                }
            }

            return Task.CompletedTask;
        }

        private void CreateLamps(RoadData roadData)
        {
            _pathInterpolator.SetPath(roadData.Positions);

            PathInterpolator.Cursor cursor = _pathInterpolator.start;
            // One spacing per road serves both as the step along the path and as the overlap
            // radius. For example, with a spacing of 25, candidates fall at 25, 50, 75 and so on
            // while distance remains.
            float distanceFromLamp = roadData.GetRandom().NextFloat(_minDistance, _maxDistance);
            cursor.distance += distanceFromLamp;
            bool left = true;
            while (cursor.remainingDistance > 0)
            {
                // A candidate near a junction is skipped without toggling the side, so the next
                // placed lamp stays on the same side.
                if (!IsCloseToJunction(cursor.position))
                {
                    CreateLamp(cursor, roadData, left, distanceFromLamp);

                    // On one-way roads left stays true, so every lamp goes on the same side.
                    if (!roadData.IsOneWay) left = !left;
                }

                cursor.distance += distanceFromLamp;
            }
        }

        private bool IsValid(RoadData roadData)
        {
            // Bridges and tunnels are excluded. Otherwise a single matching generateAt tag is
            // enough, and an empty list yields no road lamps.
            if (roadData.IsBridge || roadData.IsTunnel) return false;

            foreach (OsmTag tag in _config.generateAt)
            {
                if (roadData.Tags.ContainsOsmTag(tag))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsCloseToJunction(Vector3 position)
        {
            // The search area is a square of side _distanceFromJunction centred on the position; a
            // value of 10 gives ±5 in x and z.
            float halfDistance = _distanceFromJunction / 2;
            var bounds = new Rect(position.x - halfDistance, position.z - halfDistance,
                _distanceFromJunction, _distanceFromJunction);
            _closeNodesBuffer.Clear();
            _roadsGraphGenerator.GetNodesQuadTree().FindObjects(bounds, ref _closeNodesBuffer);
            foreach (NavNode node in _closeNodesBuffer)
            {
                if (node.IsAnIntersection())
                {
                    return true;
                }
            }

            return false;
        }

        private void CreateLamp(PathInterpolator.Cursor cursor, RoadData roadData, bool left, float distanceFromLamp)
        {
            Vector3 position = cursor.position;

            // The offset from the path point comes from the tangent in XZ and the road thickness,
            // and it is negated for the left side.
            Vector3 normal = cursor.tangent.ToVector2XZ().GetDistanceToEdge(roadData.GetRoadThickness()).ToVector3XZ();
            if (left) normal = -normal;
            Vector3 lampPosition = position + normal;

            // The lamp's own spacing serves as the radius, so a road lamp closer than one step to
            // an OSM lamp is not placed.
            if (IsOverlappingAnyLamp(lampPosition, distanceFromLamp)) return;

            Random random = roadData.GetRandom();

            // The rotation is taken from the lamp toward the path point it was offset from, before
            // any save-mode adjustment of the position.
            Quaternion rotation = lampPosition.LookAt(position);
            // A saved lamp stands at the point it is stored as, so a load-mode run places it where it was checked.
            if (_mapConfig.SaveMode) lampPosition = _positionMapper.ToUnitySpace(_positionMapper.ToGeoMeterCoordinate(lampPosition));

            AddLamp(lampPosition, rotation, random, _mapConfig.SaveMode);
        }

        private bool IsOverlappingAnyLamp(Vector3 position, float radius)
        {
            // The rectangle search narrows candidates, and the squared-distance test then keeps
            // only those within the actual radius.
            var bounds = RectExtensions.FromPosition(position.ToVector2XZ(), radius);

            IReadOnlyList<StreetLight> searchResults = _osmStreetLights.Search(ref bounds);
            float sqrRadius = radius * radius;
            foreach (StreetLight streetLight in searchResults)
            {
                if ((streetLight.Position - position).sqrMagnitude <= sqrRadius) return true;
            }

            return false;
        }

        private void GenerateAtAmenities()
        {
            // Points are matched with the key "any" and the value "street_lamp" through
            // ContainsOsmTag.
            var streetLampTag = new OsmTag("any", "street_lamp");
            foreach (OsmPoint amenity in _mapData.GetDataTileSet().Points)
            {
                if (!amenity.Tags.ContainsOsmTag(streetLampTag)) continue;

                Vector3 position = _positionMapper.ToUnitySpace(amenity.Point);
                Quaternion rotation = CalculateRotation(amenity, position);

                // The database is optionally injected; with no database or no prefab, AddLamp
                // falls back to a random draft.
                GameObject prefab = _gameObjectsDatabase == null ? null : amenity.GetGameObject(_gameObjectsDatabase);
                // The false argument keeps lamps that came from map data from being written back
                // to it.
                StreetLight streetLamp = AddLamp(position, rotation, amenity.GetRandom(), false, prefab);
                if (streetLamp != null)
                {
                    // Only lamps that AddMapObject accepted take the OSM ID and enter the overlap
                    // tree.
                    streetLamp.ID = amenity.ID;
                    _osmStreetLights.Insert(streetLamp);
                }
            }
        }

        private Quaternion CalculateRotation(OsmPoint osmAmenity, Vector3 position)
        {
            // A "rotation" tag is parsed with the invariant culture as Y degrees. If it is missing
            // or unparseable, the lamp instead faces the nearest point on the line through the
            // nearest road segment.
            if (!osmAmenity.TryGetOsmValue("rotation",
                    (string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value),
                    out float rotation))
            {
                var pos2D = position.ToVector2XZ();
                Segment2 nearestRoad = _roadsGraphGenerator.RoadGraph.GetNearestRoadSegment(position).ToSegment2XZ();
                Vector2 nearestPointOnLine = GeometryUtility.NearestPointOnLine(nearestRoad.a,
                    nearestRoad.Direction, pos2D);
                return position.LookAt(nearestPointOnLine.ToVector3XZ());
            }

            return Quaternion.Euler(0, rotation, 0);
        }

        private StreetLight AddLamp(Vector3 position, Quaternion rotation, Random random, bool addToMapData,
            GameObject prefab = null)
        {
            StreetLightDraft streetLightDraft = null;
            // A draft tied to the prefab is preferred; if the config has none, or no prefab is
            // given, a random draft is drawn from the config.
            if (prefab != null)
            {
                streetLightDraft = _config.GetDraft(prefab);
            }

            if (streetLightDraft == null)
            {
                streetLightDraft = _config.Drafts.GetRandom(ref random);
            }

            var streetLight = new StreetLight(streetLightDraft, position, rotation, _positionMapper.MetricUnits)
            {
                GameObjectParent = _lightsParent
            };
            // A lamp rejected by AddMapObject returns null and is neither stored in the tree nor
            // saved.
            if (!AddMapObject(streetLight, false)) return null;

            _rTree.Insert(streetLight);
            if (addToMapData)
            {
                SaveInMapData(streetLight, position, rotation, streetLightDraft.PrefabName);
            }

            return streetLight;
        }

        private void SaveInMapData(StreetLight streetLight, Vector3 position, Quaternion rotation,
            string prefabName)
        {
            // The rotation is written as the Y Euler angle with the invariant culture, the same
            // form CalculateRotation parses.
            var lamp = new OsmPoint
            {
                Point = _positionMapper.ToGeoMeterCoordinate(position),
                Tags = new Dictionary<string, string>
                {
                    { "highway", "street_lamp" },
                    { "rotation", rotation.eulerAngles.y.ToString(CultureInfo.InvariantCulture) },
                    { "prefab", prefabName }
                }
            };

            // The target tile is found at the starting tile's zoom, and the lamp takes the new
            // point's ID only when the editor accepts it.
            int zoom = _mapData.TileGrid.StartingTile.Zoom;
            if (_mapDataEditor.Add(lamp.Point.GetTile(zoom), lamp)) streetLight.ID = lamp.ID;
        }

        public RTree<StreetLight> GetResult()
        {
            return _rTree;
        }
    }
}
