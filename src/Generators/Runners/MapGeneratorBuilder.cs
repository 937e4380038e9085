/*
 * Collects what a MapGenerator needs before it is built: instances keyed by type and a set of
 * generator types. The constructor registers the map data, the configs, the POI provider and a
 * request dispatcher. A map data editor is added when the MAP_EDITOR PlayerPrefs key exists.
 * Fluent methods add more bindings or switch the map config into load or save mode, and Build
 * passes the whole builder to MapGenerator.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.MapEditor;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.Poi;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Runners
{
    public class MapGeneratorBuilder
    {
        private readonly MapData _mapData;
        public TileGrid TileGrid { get; }
        public IPositionMapper PosMapper { get; }
        public HashSet<Type> GeneratorTypes { get; }
        /// <summary>
        /// Dictionary.Add throws when a key is bound twice, so only one instance can exist per
        /// type.
        /// </summary>
        public Dictionary<Type, object> InstantiatedTypes { get; }
        public MapGeneratorConfigs Configs { get; }

        public MapGeneratorBuilder(MapGeneratorConfigs configs,MapData mapData, IPositionMapper posMapper,
        ServersConfig serversConfig, IUsedPoiProvider usedPoiProvider)
        {
            _mapData = mapData;
            this.Configs = configs;
            TileGrid = mapData.TileGrid;
            PosMapper = posMapper;

            GeneratorTypes = new HashSet<Type>();
            InstantiatedTypes = new Dictionary<Type, object>();

            BindInstance(mapData);
            BindInstances(this.Configs);
            // Overload resolution picks the generic BindInstance here, so the provider is keyed by
            // IUsedPoiProvider rather than its runtime type.
            BindInstance(usedPoiProvider);
            BindInstance(new RequestsDispatcher(serversConfig));

            if (PlayerPrefs.HasKey("MAP_EDITOR"))
            {
                BindInstance(new MapDataEditor(_mapData));
            }
        }

        public MapGeneratorBuilder ActivateLoadMode()
        {
            // Sets the flag on the MapConfig object held in Configs, so anything sharing that
            // object sees the change.
            var mapConfig = this.Configs.GetConfig<MapConfig>();
            mapConfig.LoadMode = true;
            return this;
        }
        
        public MapGeneratorBuilder ActivateSaveMode()
        {
            var mapConfig = this.Configs.GetConfig<MapConfig>();
            mapConfig.SaveMode = true;

            // Needed because the constructor may already have bound an editor, and a second Add
            // would throw.
            if (!InstantiatedTypes.ContainsKey(typeof(MapDataEditor)))
            {
                BindInstance(new MapDataEditor(_mapData));
            }
            return this;
        }
        
        public MapGeneratorBuilder BindCustomDataProvider(IProvider<DataTileSet> dataTileProvider)
        {
            // Keyed by the interface type and added directly, so it skips the null and Generator
            // checks and throws if that key is already bound.
            InstantiatedTypes.Add(typeof(IProvider<DataTileSet>),dataTileProvider);
            return this;
        }

        /// <summary>
        /// Allow to bind a Generator to the MapGenerator, to specify safe dependencies ;)
        /// </summary>
        public MapGeneratorBuilder BindGenerator<T>() where T : Generator
        {
            // A HashSet, so binding the same generator type twice has no effect.
            GeneratorTypes.Add(typeof(T));
            return this;
        }
        
        public MapGeneratorBuilder BindInstances(params object[] instances)
        {
            foreach (var o in instances)
            {
                // With o typed as object, the non-generic overload wins, so each instance is keyed
                // by its runtime type.
                BindInstance(o);
            }

            return this;
        }

        public MapGeneratorBuilder BindInstances(IEnumerable<object> instances)
        {
            foreach (var o in instances)
            {
                BindInstance(o);
            }

            return this;
        }
        
        public MapGeneratorBuilder BindInstance(object instance)
        {
            ThrowIfNotValid(instance);
            
            // A subclass instance is registered under its own type, not under a base type or
            // interface.
            InstantiatedTypes.Add(instance.GetType(),instance);
            return this;
        }

        public MapGeneratorBuilder BindInstance<T>(T instance)
        { 
            ThrowIfNotValid(instance);
             
            // Keyed by the static type T; for example, BindInstance<IPositionMapper>(mapper)
            // registers it under the interface.
            InstantiatedTypes.Add(typeof(T),instance);
            return this;
        }
        
        private void ThrowIfNotValid(object instance)
        {
            if(instance == null)
            {
                throw new ArgumentException("BindInstance arguments can't be null");
            }
            if (instance is Generator)
            {
                // The type name is passed as the paramName argument of ArgumentException.
                throw new ArgumentException("BindInstance can't be used on Generator, use BindGenerator instead",instance.GetType().Name);
            }
        }

        public MapGenerator Build()
        {
            // MapGenerator receives the builder itself, so it reads the registries as they stand
            // at this call.
            return new MapGenerator(this);
        }
    }
}
