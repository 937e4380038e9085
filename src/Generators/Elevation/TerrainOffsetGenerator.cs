/*
 * Places created map objects on the merged terrain. The config holds parallel lists of map object
 * type names and elevation strategy type names, and each pair becomes a strategy wrapper. Every
 * created object goes to each wrapper whose type equals or is a base of its own type. Objects that
 * match none go to a default MoveUpOnlyElevationStrategy. GenerateAsync runs the wrappers in
 * config order with the default last, then writes the merged heights to the tiles.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.CityAttributes.Transport;
using MapOperator.Runtime.Collision;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Elevation.ObjectElevationStrategy;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Terrain;
using MapOperator.Runtime.Generators.Terrain.HeightMap;
using MapOperator.Runtime.Generators.Terrain.TerrainMap;
using MapOperator.Runtime.Geography.CoordinateSystems;
using MapOperator.Runtime.Geography.Erros;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Osm;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Json;
using OsmSharp;
using Stitchscape;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Logger = MapOperator.Runtime.Geography.Erros.Logger;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace MapOperator.Runtime.Generators.Elevation
{
    public class TerrainOffsetGenerator : Generator
    {
        [GeneratorInject(false)] private readonly MergedElevationGenerator _mergedElevation;
        [GeneratorInject(false)] private readonly WorldObjectsGenerator _worldObjectsGenerator;
        [GeneratorInject(false)] private readonly WorldObjects _worldObjects;
        [GeneratorInject(false)] private readonly TerrainOffsetConfig _config;

        protected override bool RunOnMainThread => true;

        public MergedElevationGenerator MergedElevation => _mergedElevation;

        /// <summary>
        /// A field, unlike the wrappers built from config on each GetStrategies call, so objects
        /// added to it remain for the generator's lifetime.
        /// </summary>
        private MapObjectElevationStrategy _defaultStrategy =
            new(new MoveUpOnlyElevationStrategy());

        protected override Task GenerateAsync(CancellationToken token)
        {
            var strategies = GetStrategies();

            foreach (var strategy in strategies)
            {
                strategy.Elevate(_mergedElevation);
            }

            // The strategies edit the merged heights (water beds, building feet): the tiles get them.
            _mergedElevation.SetTerrainElevationValues();
            return Task.CompletedTask;
        }

        public List<Tuple<Type, MapObjectElevationStrategy>> GetStrategiesList()
        {
            var strategies = new List<Tuple<Type, MapObjectElevationStrategy>>();

            // Entry i of MapObjectTypes pairs with entry i of ElevationStrategies. A pair that
            // fails to resolve or construct is logged and skipped, and the other pairs still run.
            for (int i = 0; i < _config.MapObjectTypes.Count; i++)
            {
                try
                {
                    strategies.Add(GetStrategy(_config.MapObjectTypes[i], _config.ElevationStrategies[i]));
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Failed to create elevation strategy for types " +
                                     _config.MapObjectTypes[i] + " and " +
                                     string.Format("{0} - {1}", _config.ElevationStrategies[i], e));
                }
            }

            return strategies;
        }

        public Tuple<Type, MapObjectElevationStrategy> GetStrategy(string type, string strategy)
        {
            // Both strings must be type names that Type.GetType can resolve (else this throws), and
            // the strategy type needs a parameterless constructor.
            var mapObjectType = Type.GetType(type, true);
            var elevationStrategy = Activator.CreateInstance(Type.GetType(strategy)) as IObjectElevationStrategy;

            return new Tuple<Type, MapObjectElevationStrategy>(mapObjectType, new MapObjectElevationStrategy(elevationStrategy));
        }

        /// <summary>
        /// The returned list keeps config order and ends with the default wrapper, which runs last.
        /// </summary>
        public List<MapObjectElevationStrategy> GetStrategies()
        {
            var strategies = GetStrategiesList();

            foreach (var mapObject in _worldObjects.CreatedObjects)
            {
                if (!AddToStrategies(strategies, mapObject))
                {
                    _defaultStrategy.AddObject(mapObject);
                }
            }

            var resultStrategies = strategies
                .Select(s => s.Item2)
                .ToList();

            resultStrategies.Add(_defaultStrategy);

            return resultStrategies;
        }

        public bool AddToStrategies(List<Tuple<Type, MapObjectElevationStrategy>> strategies, [NotNull] MapObject mapObject)
        {
            var moType = mapObject.GetType();

            bool added = false;
            
            for (int i = 0; i < strategies.Count; i++)
            {
                // Matches exact types and subclasses and keeps checking after a hit, so one object
                // can be elevated by several strategies, e.g. one for a base type and one for its
                // subclass.
                if (strategies[i].Item1 == moType || moType.IsSubclassOf(strategies[i].Item1))
                {
                    strategies[i].Item2.AddObject(mapObject);
                    added = true;
                }
            }

            return added;
        }
    }

    /// <summary>
    /// Pairs one strategy with the objects assigned to it. Elevate applies the strategy in the
    /// order the objects were added and logs the elapsed time using the strategy's ToString.
    /// </summary>
    public class MapObjectElevationStrategy
    {
        private List<MapObject> _mapObjects;

        public IObjectElevationStrategy Strategy { get; private set; }

        public MapObjectElevationStrategy(IObjectElevationStrategy strategy)
        {
            Strategy = strategy;
            _mapObjects = new List<MapObject>();
        }

        public void AddObject(MapObject mapObject)
        {
            _mapObjects.Add(mapObject);
        }

        public void Elevate(MergedElevationGenerator mergedElevationGenerator)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            foreach (var mapObject in _mapObjects)
            {
                Strategy.Elevate(mapObject, mergedElevationGenerator);
            }

            stopwatch.Stop();
            
            Debug.Log(string.Format("{0} took {1}ms", Strategy, stopwatch.ElapsedMilliseconds));
        }
    }
}
