using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Elevation;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Generators.Runners;
using MapOperator.Runtime.Generators.Trees;
using MapOperator.Runtime.Generators.Vehicles;
using MapOperator.Runtime.Generators.Weather;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Loaders;
using MapOperator.Runtime.MapEditor;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Serializers;
using UnityEngine;
using MapConfig = MapOperator.Runtime.TileSelector.MapConfig;

namespace MapOperator.Samples
{
    /// <summary>
    /// Start of the sample map: generates the map around a picked tile with the generators the
    /// config's toggles switch on.
    /// </summary>
    public class SampleMap : MonoBehaviour
    {
        public MapConfig config;

        /// <summary>
        /// Save mode writes the generated lamps and vehicles into the map data as points and saves it to the cache of the
        /// SaveDataTileConfig; load mode reads the map data from there and places lamps and vehicles only at its points.
        /// </summary>
        public bool saveMode;
        public bool loadMode;

        public MapGenerator Generator { get; private set; }

        public async Task Generate(GoogleTile pickedTile, CancellationTokenSource cancellation = null)
        {
            cancellation ??= new CancellationTokenSource();
            var padding = config.Padding;
            var tileGrid = new TileGrid(pickedTile.OffsetTile(-padding, padding),
                new Vector2Int(2 * padding + 1, 2 * padding + 1),
                new Vector2Int(config.borderSize, config.borderSize), TileGridAlignment.LeftBottom);
            var mapper = WebMercatorMapper.Create(tileGrid.StartingTile, config.tileConfig.MeterPerUnit);

            var mapData = new MapData(new RequestsDispatcher(config.serversConfig));
            var tileProvider = config.mapGeneratorConfigs.OfType<TileProviderConfig>().First();
            if (!loadMode) await mapData.Load(tileGrid, tileProvider, cancellation.Token);
            else if (!await mapData.Load(tileGrid, SavedDataCache(), SerializerType.MessagePack, cancellation.Token, true))
                throw new InvalidOperationException($"No saved map data for {tileGrid}");
            if (config.mapGeneratorConfigs.HasConfig<MapEditorConfig>())
                new EditedMapData(new CacheParameters(config.mapGeneratorConfigs.GetConfig<MapEditorConfig>().cacheConfig)).ApplyTo(mapData);

            var builder = new MapGeneratorBuilder(config.mapGeneratorConfigs, mapData, mapper,
                    config.serversConfig, new EmptyUsedPoiProvider())
                .BindGenerator<LandsGenerator>()
                .BindGenerator<WaterMeshGenerator>()
                .BindGenerator<WeatherDataGenerator>()
                .BindGenerator<RoadsDataGenerator>()
                .BindGenerator<RoadsGraphGenerator>()
                .BindGenerator<RoadMeshGenerator>()
                .BindGenerator<RoadsLinesGenerator>()
                .BindGenerator<CrossingGenerator>()
                .BindGenerator<TunnelsGenerator>()
                .BindGenerator<StreetNamesGenerator>();
            if (config.navMesh) builder.BindGenerator<NavigationGenerator>();
            if (config.graveyards) builder.BindGenerator<GraveyardGenerator>();
            if (config.decorations) builder.BindGenerator<DecorationsGenerator>();
            if (config.barriers) builder.BindGenerator<BarriersGenerator>();
            if (config.tracks) builder.BindGenerator<TracksGenerator>();
            if (config.trees) builder.BindGenerator<TreesGenerator>();
            if (config.streetlights) builder.BindGenerator<StreetLightGenerator>();
            if (config.osmPoints) builder.BindGenerator<OsmPointsObjectsLoader>();
            if (config.vehicles) builder.BindGenerator<VehiclesGenerator>();
            if (config.mapGeneratorConfigs.HasConfig<Runtime.Configs.PitchGeneratorConfig>()) builder.BindGenerator<PitchGenerator>();
            if (saveMode) builder.ActivateSaveMode();
            if (loadMode) builder.ActivateLoadMode();
            Generator = builder.Build();
            Generator.OnProgressUpdated += progress => Debug.Log($"Generation progress: {progress:P0}");
            Generator.OnGeneratorFinish += _ => Debug.Log("Generation finished");
            await Generator.GenerateAsync(cancellation);
            if (saveMode)
                // The generation disposed its cancellation source, so the save is not cancellable.
                await Generator.GetInstance<MapDataEditor>().GetMapData().Save(SavedDataCache(), SerializerType.MessagePack, CancellationToken.None);
        }

        private CacheParameters SavedDataCache()
        {
            return new CacheParameters(config.mapGeneratorConfigs.GetConfig<SaveDataTileConfig>().CacheConfig);
        }
    }
}
