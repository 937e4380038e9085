/*
 * Fills the map with vehicles and keeps them in an R-tree, which GetResult hands out. Each run
 * clears the tree and first places vehicles at OSM points that carry the configured tag. Unless
 * the map is in load mode, it then walks the roads reachable in the road graph. For each sampled
 * road, a randomly chosen matching VehicleSet builds a strategy that places vehicles along it. In
 * save mode, accepted road vehicles are moved to their stored position and written back as OSM
 * points through the map data editor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Drafts.Vehicles;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Generators.TileStats;
using MapOperator.Runtime.Generators.Vehicles.Strategy;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapEditor;
using MapOperator.Runtime.Databases;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using Unity.Mathematics;
using UnityEngine;
using RTreeLib = RBush.RTree<MapOperator.Runtime.MapObjects.Vehicle>;
using static MapOperator.Runtime.Data.DTOExtensions;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Vehicles
{
    public class VehiclesGenerator : CollidingMapObjectsGenerator, IHasResult<RTreeLib>
    {

        /// <summary>
        /// Shared with every strategy built here, which search and insert into it. Vehicles from
        /// all roads and OSM points therefore collide against one another.
        /// </summary>
        private readonly RTreeLib _tree = new RTreeLib();

        private readonly Transform _carsParent;
        private readonly VehiclesGeneratorConfig _config;
        private readonly MetricUnits _metricUnits;
        private readonly IPositionMapper _positionMapper;

        [GeneratorInject] private readonly MapData _mapData;
        [GeneratorInject(false)] private MapConfig _mapConfig;
        [GeneratorInject(true)] private MapDataEditor _mapDataEditor;
        [GeneratorInject] private readonly RoadsGraphGenerator _roadsGraphGenerator;
        [GeneratorInject] private readonly TileStatsGenerator _tileStatsGenerator;
        [GeneratorInject(true)] private IDatabase<GameObject> _gameObjectsDatabase;

        /// <summary>
        /// Not readonly because GetRandom takes it by ref and advances it.
        /// </summary>
        private Random _random;

        public VehiclesGenerator(IPositionMapper positionMapper, MapObjectsHolder mapObjectsHolder,
            VehiclesGeneratorConfig vehiclesGeneratorConfig, RNGProvider rngProvider) : base(vehiclesGeneratorConfig)
        {
            _carsParent = mapObjectsHolder.GetParent<Vehicle>();
            _config = vehiclesGeneratorConfig;
            _metricUnits = positionMapper.MetricUnits;
            _positionMapper = positionMapper;
            _random = rngProvider.GetRNG(this);
        }


        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            // An empty graph ends the run with a warning. GenerateVehicles also needs element [0]
            // of this list as its root.
            if (_roadsGraphGenerator.GetResult().Count == 0)
            {
                Debug.LogWarning("Road graph have zero roads");
                return Task.CompletedTask;
            }

            GenerateCars();
            return Task.CompletedTask;
        }

        private void GenerateCars()
        {
            // Cleared first so a repeat run does not test against earlier vehicles. OSM-point
            // vehicles go in before road vehicles, so road placement avoids them.
            _tree.Clear();
            GenerateVehiclesFromOsmPoint();
            GenerateVehicles();
        }

        private void GenerateVehicles()
        {
            // Load mode keeps only the OSM-point vehicles placed earlier in this run.
            if (_mapConfig.LoadMode)
                return;

            HashSet<RoadData> availableRoads = new();
            var root = _roadsGraphGenerator.GetResult()[0].FromNavNode;
            // The set holds whatever roads GetRoadsRecursively collects from the start node of the
            // first graph entry, each road only once.
            root.GetRoadsRecursively(ref availableRoads);
            // Computed once for the whole map and passed to every strategy factory call.
            float chanceForSpawnFromTile = GetFromTileChanceForSpawn();

            float processed = 0;
            foreach (RoadData roadData in availableRoads)
            {
                processed++;
                // Only every RoadsInterval-th road is used. With an interval of 3 that means roads
                // 3, 6, 9 and so on, and the roads in between skip the progress update.
                if (processed % _config.RoadsInterval != 0)
                    continue;

                List<VehicleSet> availableSets = GetAvailableSets(roadData);
                if (availableSets.Count == 0)
                    continue;

                // One set is picked per road from those whose road types match. The factory may
                // return null, and the road is then skipped.
                VehicleGenerationStrategy vehicleGenerationStrategy = availableSets.GetRandom(ref _random)
                    .GetVehicleGenerationStrategy(_tree, roadData, _metricUnits,
                        _carsParent, _random, chanceForSpawnFromTile,
                        _positionMapper.MetricUnits.MeterToWorldUnits(_config.DistanceFromIntersection)
                    );

                if (vehicleGenerationStrategy is null)
                    continue;

                foreach (Vehicle generated in vehicleGenerationStrategy.Generate())
                {
                    // A vehicle that AddMapObject rejects is not inserted in the tree and is not
                    // saved. The strategy has put each vehicle in the tree already.
                    if (generated is null) continue;
                    // In save mode the vehicle is replaced by a copy at its stored position before
                    // AddMapObject checks it.
                    Vehicle vehicle = _mapConfig.SaveMode ? AtStoredPoint(generated) : generated;
                    if (AddMapObject(vehicle))
                    {
                        if (_mapConfig.SaveMode)
                        {
                            SaveVehicle(vehicle);
                        }
                    }
                    else _tree.Delete(vehicle);
                }

                // processed is a float, so the division does not truncate, and this phase fills
                // progress up to 0.5. Example: 40 of 80 roads gives 0.25.
                Progress = processed / availableRoads.Count * 0.5f;
            }
        }

        /// <summary>
        /// OSM-point vehicles enter the tree only once AddMapObject accepts them. Road vehicles are
        /// the reverse: the strategies insert them first, and they are deleted if rejected.
        /// </summary>
        private bool AddVehicle(Vehicle vehicle)
        {
            if (AddMapObject(vehicle) == false)
                return false;
            _tree.Insert(vehicle);
            return true;
        }

        /// <summary>
        /// A saved vehicle stands at the point it is stored as, so a load-mode run places it where it was checked.
        /// </summary>
        private Vehicle AtStoredPoint(Vehicle vehicle)
        {
            // The original is removed before the copy goes in, so the tree never holds both.
            _tree.Delete(vehicle);
            // Converting to geo-meter coordinates and back yields the position that a later load
            // will compute from the stored point.
            Vector3 position = _positionMapper.ToUnitySpace(_positionMapper.ToGeoMeterCoordinate(vehicle.Position));
            var stored = new Vehicle(vehicle.Draft, position, vehicle.Rotation, _carsParent);
            _tree.Insert(stored);
            return stored;
        }

        private void SaveVehicle(Vehicle vehicle)
        {
            // Vehicles whose draft is not marked save are placed but never written.
            if (vehicle.Draft.save == false)
                return;
            // The rotation is written in the invariant culture and parsed the same way in
            // GenerateVehiclesFromOsmPoint, so it reads back under any system locale.
            OsmPoint osmPoint = new OsmPoint
            {
                Point = _positionMapper.ToGeoMeterCoordinate(vehicle.Position),
                Tags = new Dictionary<string, string>
                {
                    {"custom", "vehicle"},
                    {
                        "rotation", vehicle.Rotation.eulerAngles.y
                            .ToString(System.Globalization.CultureInfo.InvariantCulture)
                    },
                    {"prefab", vehicle.Draft.prefabName}
                }
            };
            // The point is filed under the tile that contains it at the starting tile's zoom.
            int zoom = _mapData.TileGrid.StartingTile.Zoom;
            if (_mapDataEditor.Add(osmPoint.Point.GetTile(zoom), osmPoint))
            {
                // The vehicle takes the point's ID only when the editor accepts the point.
                vehicle.ID = osmPoint.ID;
            }
        }

        private void GenerateVehiclesFromOsmPoint()
        {
            // Only the first VehicleFromOsmPointData entry is read. Its tag selects the points,
            // and its vehicle set supplies the fallback drafts.
            VehicleFromOsmPointData data = _config.VehicleFromOsmPointData[0];
            float[] probabilities = data.VehicleSet.VehicleConfigs.Select(v => v.Probability).ToArray();
            foreach (OsmPoint point in _mapData.GetDataTileSet().Points)
            {
                if (point.Tags.ContainsOsmTag(data.OsmPointSet.Tag) == false)
                    continue;

                // Each point draws from its own generator rather than _random, so one point's
                // draws do not shift another's.
                Random random = point.GetRandom();
                Vector3 position = _positionMapper.ToUnitySpace(point.Point);
                // A parsable rotation tag becomes the yaw. Otherwise the yaw is random in 0–360,
                // and with probability Aligned2RoadFraction it is replaced by a road-aligned
                // angle.
                if (point.TryGetOsmValue<float>("rotation", (string text, out float value) => float.TryParse(text,
                        System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value),
                        out float angle) == false)
                {
                    angle = random.NextFloat(0, 360);
                    if (random.NextFloat() < data.OsmPointSet.Aligned2RoadFraction)
                    {
                        angle = _roadsGraphGenerator.GetRotationAligned2Road(position,
                            data.OsmPointSet.RoadAlignmentAngle);
                    }
                }

                // The draft comes from the point's game object when a database is present and the
                // config maps that object to a draft. Otherwise a weighted random draft is taken
                // from the set.
                GameObject gameObject = _gameObjectsDatabase == null ? null : point.GetGameObject(_gameObjectsDatabase);
                VehicleDraft vehicleDraft = null;
                if (gameObject != null)
                    vehicleDraft = _config.GetDraft(gameObject);

                if (vehicleDraft == null)
                    vehicleDraft = data.VehicleSet.VehicleConfigs.GetRandom(probabilities, random).VehicleDraft;
                var vehicle = new Vehicle(vehicleDraft, position, Quaternion.Euler(0, angle, 0), _carsParent)
                {
                    ID = point.ID
                };
                // The result is not checked; a point that AddMapObject rejects is simply left out.
                AddVehicle(vehicle);
            }
        }

        private List<VehicleSet> GetAvailableSets(RoadData roadData)
        {
            List<VehicleSet> availableSets = new List<VehicleSet>();

            VehicleSet[] roadsVehicleSet = _config.VehicleSets;
            // A road without a highway tag leaves roadType null, so only sets that list "any"
            // match it.
            roadData.Tags.TryGetValue("highway", out string roadType);

            foreach (VehicleSet vehicleSet in roadsVehicleSet)
            {
                if (vehicleSet.roadTypes.Any(t => t.Equals("any", System.StringComparison.OrdinalIgnoreCase)))
                {
                    availableSets.Add(vehicleSet);
                    continue;
                }

                if (vehicleSet.roadTypes.Any(t => t.Equals(roadType, System.StringComparison.OrdinalIgnoreCase)))
                {
                    availableSets.Add(vehicleSet);
                }
            }

            return availableSets;
        }

        private float GetFromTileChanceForSpawn()
        {
            int buildingsCount = 0;
            foreach (MapOperator.Runtime.Data.Dto.TileStats tileStats in _tileStatsGenerator.GetResult().Values)
                buildingsCount += tileStats.buildings.count;

            float tilesAvg = (float)buildingsCount / _tileStatsGenerator.GetResult().Count;

            // Example: 300 buildings over 10 tiles average 30. With a maximum of 60 the chance is
            // 30 × 1/60 = 0.5, and any average at or above the maximum gives 1.
            if (_config.MaxVehicalsDensityBuildingsCount <= tilesAvg)
                return 1;

            return tilesAvg * (1 / _config.MaxVehicalsDensityBuildingsCount);
        }

        public RTreeLib GetResult()
        {
            // Returns the live tree, which the next run clears and refills.
            return _tree;
        }
    }
}
