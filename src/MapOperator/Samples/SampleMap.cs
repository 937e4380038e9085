/*
 * Drives the sample from a city name to a generated map. ShowCity looks the city up and opens the
 * tile selector over its first match. Update then waits for a click that does not drag, closes the
 * selector and starts Generate for the picked tile once. Generate loads the map data around that
 * tile, from the tile provider or from the saved cache, and applies stored edits. It then binds
 * the always-on generators and those the config switches on, runs them, and in save mode writes
 * the map data back.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.Generators.Elevation;
using MapOperator.Runtime.Generators.Entrances;
using MapOperator.Runtime.Generators.GraphicTiles;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Generators.RoofElements;
using MapOperator.Runtime.Generators.Runners;
using MapOperator.Runtime.Generators.TrashContainer;
using MapOperator.Runtime.Generators.Trees;
using MapOperator.Runtime.Generators.Vehicles;
using MapOperator.Runtime.Generators.Weather;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.Loaders;
using MapOperator.Runtime.MapEditor;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Serializers;
using MapOperator.Runtime.TileSelector;
using MapOperator.Runtime.Utils.Async;
using UnityEngine;
using CityFinder = MapOperator.Runtime.TileSelector.CityFinder.CityFinder;
using MapConfig = MapOperator.Runtime.TileSelector.MapConfig;

namespace MapOperator.Samples
{
    /// <summary>
    /// Start of the sample map: shows the tile selector over a city, and generates the map around
    /// the tile a click picks, with the generators the config's toggles switch on.
    /// </summary>
    public class SampleMap : MonoBehaviour
    {
        public MapConfig config;
        public TilerConfig tilerConfig;

        /// <summary>
        /// Save mode writes the generated lamps and vehicles into the map data as points and saves it to the cache of the
        /// SaveDataTileConfig; load mode reads the map data from there and places lamps and vehicles only at its points.
        /// </summary>
        public bool saveMode;
        /// <summary>
        /// The two flags are read independently, and each switches on its own builder mode.
        /// </summary>
        public bool loadMode;

        public MapGenerator Generator { get; private set; }
        /// <summary>
        /// Holds the running generation. Once set, Update returns at once, so only the first pick
        /// starts a map.
        /// </summary>
        public Task Generation { get; private set; }
        /// <summary>
        /// Screen position of the last mouse press, compared on release to tell a click from a
        /// drag.
        /// </summary>
        private Vector3 _pressedAt;

        /// <summary>
        /// Shows the tile selector at the settings' starting zoom over the city found by name;
        /// false when no city is found.
        /// </summary>
        public async Task<bool> ShowCity(string cityName, string language)
        {
            var finder = new CityFinder(new RequestsDispatcher(config.serversConfig), new CacheParameters(config.citySuggestionCacheConfig));
            var cities = await finder.FindCityAsync(cityName, language, new UnityCancellationTokenSource());
            // With no match, the selector is not shown. Only the first match is used.
            if (cities.Length == 0) return false;
            // The match's center is read as longitude first, then latitude.
            var center = new GeoCoordinate(new Longitude(cities[0].center[0]), new Latitude(cities[0].center[1]));
            // The tile is taken at the largest tile value among the tiler's layers, then converted
            // to Google tile numbering for the tiler.
            var tile = MercatorGrid.IdentityGrid.LatLonToTile(center, tilerConfig.Layers.Max(layer => layer.tile));
            // The zoom is set before Create, so the selector opens at the configured starting
            // zoom.
            Tiler.Zoom = config.startingZoom;
            Tiler.Instance.Create(MercatorGrid.ConvertToGoogleTileCoordinate(tile));
            return true;
        }

        private void Update()
        {
            // Input is ignored while a generation exists, or while the selector is absent or not
            // ready.
            if (Generation != null || Tiler.Instance == null || !Tiler.Instance.TilerViewReady) return;
            if (Input.GetMouseButtonDown(0)) _pressedAt = Input.mousePosition;
            // A click that does not drag picks the tile under the mouse.
            if (!Input.GetMouseButtonUp(0) || Input.mousePosition != _pressedAt) return;
            // The tile is read at the selector zoom, and the same zoom names the tile handed to
            // Generate.
            var picked = Tiler.Instance.GetCurrentTileCoordinatesUnderMouse(tilerConfig.selectorZoom);
            // The selector is destroyed before generation starts.
            Tiler.Instance.Destroy();
            Generation = Generate(new GoogleTile(picked.x, picked.y, tilerConfig.selectorZoom));
        }

        public async Task Generate(GoogleTile pickedTile, CancellationTokenSource cancellation = null)
        {
            // Without a caller's source, a fresh one is made, so the generation cannot be
            // cancelled from outside.
            cancellation ??= new CancellationTokenSource();
            var padding = config.Padding;
            // A square of 2 * padding + 1 tiles per side, with the picked tile in the middle. The
            // starting tile is shifted by -padding in x and +padding in y; with padding 2, the
            // grid is 5 by 5 and starts two tiles left and two tiles along +y of the pick.
            var tileGrid = new TileGrid(pickedTile.OffsetTile(-padding, padding),
                new Vector2Int(2 * padding + 1, 2 * padding + 1),
                new Vector2Int(config.borderSize, config.borderSize), TileGridAlignment.LeftBottom);
            // World positions are measured from the grid's starting tile, at the tile config's
            // meters per unit.
            var mapper = WebMercatorMapper.Create(tileGrid.StartingTile, config.tileConfig.MeterPerUnit);

            var mapData = new MapData(new RequestsDispatcher(config.serversConfig));
            // The first TileProviderConfig is taken; First throws if the configs hold none.
            var tileProvider = config.mapGeneratorConfigs.OfType<TileProviderConfig>().First();
            // In load mode the provider is not used; a failed read from the saved cache stops
            // generation with an exception.
            if (!loadMode) await mapData.Load(tileGrid, tileProvider, cancellation.Token);
            else if (!await mapData.Load(tileGrid, SavedDataCache(), SerializerType.MessagePack, cancellation.Token, true))
                throw new InvalidOperationException($"No saved map data for {tileGrid}");
            // Stored edits are applied over the loaded data only when a MapEditorConfig exists.
            if (config.mapGeneratorConfigs.HasConfig<MapEditorConfig>())
                new EditedMapData(new CacheParameters(config.mapGeneratorConfigs.GetConfig<MapEditorConfig>().cacheConfig)).ApplyTo(mapData);

            // These generators are bound on every run; the ones after them depend on the config's
            // toggles or on whether their configs exist.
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
                .BindGenerator<StreetNamesGenerator>()
                .BindGenerator<PoisDataGenerator>()
                .BindGenerator<BuildingsGenerator>()
                .BindGenerator<BuildingCollisionGenerator>();
            if (config.navMesh) builder.BindGenerator<NavigationGenerator>();
            if (config.entrances) builder.BindGenerator<EntrancesGenerator>();
            if (config.driveways) builder.BindGenerator<DrivewaysGenerator>();
            if (config.roofElements) builder.BindGenerator<RoofElementsGenerator>();
            // The buildings config is told whether roof elements are on, matching the toggle
            // above.
            if (config.mapGeneratorConfigs.HasConfig<Runtime.Configs.Building.BuildingsConfig>())
                config.mapGeneratorConfigs.GetConfig<Runtime.Configs.Building.BuildingsConfig>().SetRoofElementsGeneration(config.roofElements);
            if (config.balconies) builder.BindGenerator<BalconiesGenerator>();
            if (config.banners) builder.BindGenerator<PoiBannersGenerator>();
            if (config.bins) builder.BindGenerator<TrashContainerGenerator>();
            if (config.missingBuildings) builder.BindGenerator<MissingBuildingsGenerator>();
            if (config.mapGeneratorConfigs.HasConfig<GraphicTileConfig>()) builder.BindGenerator<GraphicTilesGenerator>();
            if (config.graveyards) builder.BindGenerator<GraveyardGenerator>();
            if (config.decorations) builder.BindGenerator<DecorationsGenerator>();
            if (config.barriers) builder.BindGenerator<BarriersGenerator>();
            if (config.tracks) builder.BindGenerator<TracksGenerator>();
            if (config.trees) builder.BindGenerator<TreesGenerator>();
            if (config.streetlights) builder.BindGenerator<StreetLightGenerator>();
            if (config.osmPoints) builder.BindGenerator<OsmPointsObjectsLoader>();
            if (config.vehicles) builder.BindGenerator<VehiclesGenerator>();
            if (config.mapGeneratorConfigs.HasConfig<Runtime.Configs.PitchGeneratorConfig>()) builder.BindGenerator<PitchGenerator>();
            var configs = config.mapGeneratorConfigs;
            // Terrain needs both the toggle and an ElevationConfig. Without elevation the terrain
            // is made flat, and the merged elevation and offset generators are bound only with
            // elevation and a TerrainOffsetConfig.
            if (config.UseTerrain && configs.HasConfig<ElevationConfig>())
            {
                configs.GetConfig<ElevationConfig>().FlatTerrain = !config.UseTerrainElevation;
                builder.BindGenerator<ElevationTilesGenerator>();
                if (config.UseTerrainElevation && configs.HasConfig<Runtime.Configs.TerrainOffsetConfig>())
                    builder.BindGenerator<MergedElevationGenerator>().BindGenerator<TerrainOffsetGenerator>();
            }
            // With an EasyRoadConfig, road graph elevation is bound as well; bridge pillars also
            // need their own config.
            if (configs.HasConfig<Runtime.Configs.EasyRoadConfig>())
            {
                builder.BindGenerator<EasyRoadsGenerator>().BindGenerator<Runtime.Generators.Elevation.NavigationElevation.RoadGraphElevation>();
                if (configs.HasConfig<Runtime.Configs.BridgePillarsConfig>()) builder.BindGenerator<BridgePillarsGenerator>();
            }
            // MeshesDrawersGenerator is bound after every other generator, whatever the toggles.
            builder.BindGenerator<MeshesDrawersGenerator>();
            if (saveMode) builder.ActivateSaveMode();
            if (loadMode) builder.ActivateLoadMode();
            Generator = builder.Build();
            // Progress is logged as a whole percentage, so 0.25 prints as 25 percent.
            Generator.OnProgressUpdated += progress => Debug.Log($"Generation progress: {progress:P0}");
            Generator.OnGeneratorFinish += _ => Debug.Log("Generation finished");
            await Generator.GenerateAsync(cancellation);
            // The map data is saved to the same cache that load mode reads, in the same
            // MessagePack format.
            if (saveMode)
                // The generation disposed its cancellation source, so the save is not cancellable.
                await Generator.GetInstance<MapDataEditor>().GetMapData().Save(SavedDataCache(), SerializerType.MessagePack, CancellationToken.None);
        }

        private CacheParameters SavedDataCache()
        {
            // Save and load both take their cache from the SaveDataTileConfig, so GetConfig must
            // find one whenever either mode is on.
            return new CacheParameters(config.mapGeneratorConfigs.GetConfig<SaveDataTileConfig>().CacheConfig);
        }
    }
}
