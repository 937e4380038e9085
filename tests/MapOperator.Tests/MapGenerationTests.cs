/*
 * Tests map generation in two ways. GeneratedTown generates the sample map once, and xUnit shares
 * it across the collection. Tests read its progress, its lands, its picture tiles and its climate
 * data. Other tests build small MapGenerators through Builder, which adds the town's MapData, the
 * GenerationMapConfig and a RunLog. They bind generator classes declared at the end of the file
 * and run them in the player loop. Generators record the order they run in through the injected
 * RunLog, which the ordering test then checks.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Example;
using MapOperator.Runtime;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Runners;
using MapOperator.Runtime.Generators.Weather;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.MapObjects.Graphics;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Samples;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    /// <summary>The sample map generated once around the town's tile, through the start and the stand-in servers.</summary>
    public sealed class GeneratedTown : IDisposable
    {
        /// <summary>
        /// The servers start when the fixture is created and are stopped only in Dispose, after
        /// every test in the collection has run.
        /// </summary>
        public readonly StandInServers Servers = StandInServers.Start();
        public readonly SettingsAssets Assets = StandInServers.Settings();
        public readonly SampleMap SampleMap;
        public float Progress;
        public bool Finished;

        public GeneratedTown()
        {
            PlayerLoop.Install();
            SampleMap = Servers.StartSampleMap(Assets);
            // Generation is started first, because Generator is only assigned once Generate
            // begins. The loop yields until it exists, then subscribes to progress and finish
            // before awaiting the run.
            StandInServers.RunInPlayerLoop(async () =>
            {
                var generation = SampleMap.Generate(StandInServers.TownStartTile);
                while (SampleMap.Generator == null) await Task.Yield();
                SampleMap.Generator.OnProgressUpdated += p => Progress = p;
                SampleMap.Generator.OnGeneratorFinish += _ => Finished = true;
                await generation;
            });
        }

        public MapData MapData => SampleMap.Generator.GetInstance<MapData>();

        public void Dispose() => Servers.Dispose();
    }

    /// <summary>
    /// Binds the name used by [Collection] to the GeneratedTown fixture.
    /// </summary>
    [CollectionDefinition(nameof(GeneratedTown))]
    public class GeneratedTownCollection : ICollectionFixture<GeneratedTown>
    {
    }

    /// <summary>
    /// All tests here receive the same GeneratedTown instance.
    /// </summary>
    [Collection(nameof(GeneratedTown))]
    public class MapGenerationTests
    {
        private readonly GeneratedTown _town;

        public MapGenerationTests(GeneratedTown town) => _town = town;

        [Fact]
        public void TheStartGeneratesALandForEachLandAreaOfTheData()
        {
            // These values are set by the generator's events during the run in the constructor.
            Assert.True(_town.Finished);
            Assert.Equal(1f, _town.Progress);
            // Each land area of the data is expected to give a Land named "land_" plus its OsmId.
            // Both lists are sorted before they are compared.
            var areas = _town.MapData.GetDataTileSet().Areas.Select(a => "land_" + a.OsmId).OrderBy(n => n).ToList();
            Assert.NotEmpty(areas);
            var lands = _town.SampleMap.Generator.GetInstance<MapObjectsHolder>().GetParent<Land>();
            Assert.Equal(areas, Enumerable.Range(0, lands.childCount).Select(i => lands.GetChild(i).name).OrderBy(n => n));
        }

        [Fact]
        public void EachTileOfTheGridAndBorderGetsAPictureTileWithThePictureTheServerSentForIt()
        {
            var tiles = _town.SampleMap.Generator.GetResult<GraphicTile[]>();
            var grid = _town.MapData.TileGrid;
            // There is one GraphicTile for every cell of the grid including its border, each with
            // a different GoogleTile.
            Assert.Equal(grid.WidthWithBorder * grid.HeightWithBorder, tiles.Length);
            Assert.Equal(tiles.Length, _town.SampleMap.Generator.GetInstance<MapObjectsHolder>().GetParent<GraphicTile>().childCount);
            Assert.Equal(tiles.Length, tiles.Select(t => t.UnityTile.GoogleTile.ToString()).Distinct().Count());
            foreach (var tile in tiles)
            {
                var texture = (Texture2D)((GraphicTileObject)tile.GraphicObject).TileRenderer.material.mainTexture;
                // The pixel at column 16, row 16, read from the row-major array, must be the
                // colour that PictureTileEndpoints.TileColour computes for that tile and style.
                Color32 pixel = texture.GetPixels32()[16 * texture.width + 16];
                var at = tile.UnityTile.GoogleTile;
                Assert.Equal(MapOperator.Servers.PictureTileEndpoints.TileColour(at.Zoom, at.Tx, at.Ty, "go-maps-city"), (pixel.r, pixel.g, pixel.b));
            }
        }

        [Fact]
        public void APictureTileWhosePictureTheServerHasNotIsNotShownAsLoaded()
        {
            var generator = _town.SampleMap.Generator;
            var parameters = generator.GetInstance<Runtime.Configs.Parameters.GraphicTileParameters>();
            var tile = UnityEngine.Object.Instantiate(parameters.TilePrefab);
            // A tile past the map's east edge: the picture server answers 404.
            tile.Initialize(new Runtime.Geography.Tiles.GoogleTile(1 << 17, 0, 17),
                new Runtime.Providers.TileTextureProvider.Builder(parameters, generator.GetInstance<Runtime.Providers.Downloaders.GraphicRequestsDispatcher>()));
            StandInServers.RunInPlayerLoop(() => tile.LoadTexture());
            Assert.False(tile.IsTextureLoaded);
        }

        [Fact]
        public void WeatherRepeatsForTheSameSeedAndDateAndFollowsTheMonthsClimate()
        {
            var july = new DateTime(2024, 7, 15);
            var january = new DateTime(2024, 1, 15);
            // Two separate runs of only the weather generator with the same config must give equal
            // July temperatures and clouds.
            var first = GenerateOnly<WeatherDataGenerator>().GetResult<WeatherData>();
            var second = GenerateOnly<WeatherDataGenerator>().GetResult<WeatherData>();

            Assert.Equal(first.GetWeatherForDay(july).Temperature, second.GetWeatherForDay(july).Temperature);
            Assert.Equal(first.GetWeatherForDay(july).Clouds, second.GetWeatherForDay(july).Clouds);
            // The climate the data-tile server sent (stubs/Servers/data/climate.csv): a day's mean lies within its month's range.
            var climate = _town.MapData.GetDataTileSet().Climate.Temperature;
            float Mean(DateTime day) => first.GetWeatherForDay(day).Temperature.Average();
            Assert.True(Mean(july) > Mean(january));
            foreach (var day in new[] { january, july })
                Assert.InRange(Mean(day), climate.AvgMin[day.Month - 1] - climate.DailyAmp[day.Month - 1], climate.AvgMax[day.Month - 1] + climate.DailyAmp[day.Month - 1]);
        }

        [Fact]
        public void AWetDaysPrecipitationStaysWithinTheAmountTheClimateGivesIt()
        {
            var climate = _town.MapData.GetDataTileSet().Climate;
            var config = _town.SampleMap.config.mapGeneratorConfigs.OfType<WeatherGeneratorConfig>().First();
            for (uint seed = 1; seed <= 10; seed++)
            {
                // January's amount for one wet day at the drawn multiplier; the hours are fitted to it, then tapered.
                float amount = climate.Precipitation.NormP[0] * 31 / climate.Precipitation.WetDays[0]
                    * new Unity.Mathematics.Random(seed).NextFloat(config.minPrecMultiplier, config.maxPrecMultiplier);
                float[] hours = new PrecipitationGenerator(climate, config).GetPrecipitation(0, new Unity.Mathematics.Random(seed), 1, 1);
                Assert.InRange(hours.Sum(), 0, amount * 1.001f);
            }
        }

        [Fact]
        public void DependenciesAndCollidingPrioritiesOrderTheRun()
        {
            // Late is bound before early, so any order the run shows comes from priority and not
            // from binding order.
            var late = Config<LateConfig>(2);
            var early = Config<EarlyConfig>(1);
            var generator = Builder(late, early)
                .BindGenerator<DependentGenerator>()
                .BindGenerator<LateGenerator>()
                .BindGenerator<EarlyGenerator>()
                .Build();
            StandInServers.RunInPlayerLoop(() => generator.GenerateAsync(new CancellationTokenSource()));

            var runs = generator.GetInstance<RunLog>().Runs.ToList();
            // SourceGenerator is never bound, yet DependentGenerator injects it. Source logs only
            // after a 20 ms delay and Dependent logs at once, so Source comes first only if
            // Dependent waited for it.
            Assert.True(runs.IndexOf(nameof(SourceGenerator)) < runs.IndexOf(nameof(DependentGenerator)));
            Assert.True(runs.IndexOf(nameof(EarlyGenerator)) < runs.IndexOf(nameof(LateGenerator)));
        }

        [Fact]
        public void AGeneratorWithoutItsConfigIsDroppedAndALoopIsReported()
        {
            // No EarlyConfig is passed, so EarlyGenerator is left out of the chain while
            // SourceGenerator stays.
            var generator = Builder().BindGenerator<EarlyGenerator>().BindGenerator<SourceGenerator>().Build();
            var types = generator.GeneratorChainsFactory.GetAllChainParts().Select(p => p.Generator.GetType()).ToList();
            Assert.DoesNotContain(typeof(EarlyGenerator), types);
            Assert.Contains(typeof(SourceGenerator), types);

            // LoopGenerator and LoopPartner inject each other. Build throws StackOverflowException
            // with a message that names LoopGenerator.
            var loop = Assert.Throws<StackOverflowException>(() => Builder().BindGenerator<LoopGenerator>().Build());
            Assert.Contains(nameof(LoopGenerator), loop.Message);
        }

        [Fact]
        public void ATruncatedGenerationCacheIsDroppedAndSavedAnew()
        {
            var first = GenerateOnly<StoredGenerator>();
            var cache = new CacheParameters(_town.Assets.Get<MapOperator.Runtime.Configs.MapConfig>("GenerationMapConfig").LocalDataCache, new Version(0, 1));
            // The cache file sits in GenerationMapConfig's LocalDataCache with Version 0.1 and is
            // named by the run's GenerationID.
            var path = Path.Combine(cache.GetCachePath(), cache.GetFileName(first.GetInstance<GenerationID>().ToString()));
            var whole = File.ReadAllBytes(path);
            // Dropping the last byte leaves a truncated cache. The next run must replace it with
            // the full three bytes.
            File.WriteAllBytes(path, whole[..^1]);

            GenerateOnly<StoredGenerator>();
            Assert.Equal(whole, File.ReadAllBytes(path));
        }

        [Fact]
        public void SubtypesOfTheGridAndOfTheWorldObjectsGeneratorStandForTheirBaseTypes()
        {
            // OwnGrid is a subtype of TileGrid. Asking for TileGrid must return this very
            // instance, and OwnWorldObjectsGenerator must be the only chain part.
            var grid = new OwnGrid(StandInServers.TownStartTile);
            var mapData = new MapData(new RequestsDispatcher(_town.SampleMap.config.serversConfig));
            StandInServers.RunInPlayerLoop(() => mapData.Load(grid, _town.SampleMap.config.mapGeneratorConfigs.OfType<TileProviderConfig>().First(), CancellationToken.None));
            var generator = Builder(mapData).BindGenerator<OwnWorldObjectsGenerator>().Build();

            Assert.Same(grid, generator.GetInstance<TileGrid>());
            Assert.IsType<OwnWorldObjectsGenerator>(Assert.Single(generator.GeneratorChainsFactory.GetAllChainParts()).Generator);
        }

        private MapGenerator GenerateOnly<T>() where T : Generator
        {
            // The weather config is always passed, so WeatherDataGenerator can be built. Other
            // generators ignore it.
            var generator = Builder(_town.SampleMap.config.mapGeneratorConfigs.OfType<WeatherGeneratorConfig>().First())
                .BindGenerator<T>().Build();
            StandInServers.RunInPlayerLoop(() => generator.GenerateAsync(new CancellationTokenSource()));
            return generator;
        }

        private MapGeneratorBuilder Builder(params GeneratorConfig[] configs) => Builder(_town.MapData, configs);

        private MapGeneratorBuilder Builder(MapData mapData, params GeneratorConfig[] configs)
        {
            // GenerationMapConfig comes first, then the given configs. The position mapper is
            // built from the grid's starting tile, and RunLog is bound so generators can inject
            // it.
            var list = ScriptableObject.CreateInstance<MapGeneratorConfigs>();
            list.Configs.Add(_town.Assets.Get<MapOperator.Runtime.Configs.MapConfig>("GenerationMapConfig"));
            list.Configs.AddRange(configs);
            return new MapGeneratorBuilder(list, mapData, WebMercatorMapper.Create(mapData.TileGrid.StartingTile, 1),
                _town.SampleMap.config.serversConfig, new EmptyUsedPoiProvider()).BindInstance(new RunLog());
        }

        private static T Config<T>(int priority) where T : CollidingObjectConfig
        {
            var config = ScriptableObject.CreateInstance<T>();
            // Sets only collidingPriority on the new config.
            JsonUtility.FromJsonOverwrite($"{{\"collidingPriority\":{priority}}}", config);
            return config;
        }

        public class RunLog
        {
            /// <summary>
            /// The order of enqueues is the run order that the tests read.
            /// </summary>
            public readonly ConcurrentQueue<string> Runs = new ConcurrentQueue<string>();
        }

        public class SourceGenerator : Generator
        {
            /// <summary>
            /// The builder fills fields marked GeneratorInject.
            /// </summary>
            [GeneratorInject] private RunLog _log;

            protected override async Task GenerateAsync(CancellationToken token)
            {
                await Task.Delay(20, token);
                _log.Runs.Enqueue(GetType().Name);
            }
        }

        public class DependentGenerator : Generator
        {
            [GeneratorInject] private RunLog _log;
            /// <summary>
            /// This field is never read; injecting it is what makes SourceGenerator a dependency.
            /// </summary>
            [GeneratorInject] private SourceGenerator _source;

            protected override Task GenerateAsync(CancellationToken token)
            {
                _log.Runs.Enqueue(GetType().Name);
                return Task.CompletedTask;
            }
        }

        public class StoredGenerator : Generator, ISerializedGenerator
        {
            /// <summary>
            /// Three fixed bytes, so the cache file's contents are known to the truncation test.
            /// </summary>
            public byte[] SerializeGenerator() => new byte[] { 1, 2, 3 };

            public void DeserializeGenerator(byte[] bytes) { }

            protected override Task GenerateAsync(CancellationToken token) => Task.CompletedTask;
        }

        public class EarlyConfig : CollidingObjectConfig { }

        public class LateConfig : CollidingObjectConfig { }

        public abstract class LoggingCollidingGenerator : CollidingMapObjectsGenerator
        {
            private readonly CollidingObjectConfig _config;
            [GeneratorInject] private RunLog _log;

            /// <summary>
            /// The config is kept and returned by GetConfig, and the priority is read from it.
            /// </summary>
            protected LoggingCollidingGenerator(CollidingObjectConfig config) : base(config) => _config = config;

            protected override MapObjectsGeneratorConfig GetConfig() => _config;

            protected override async Task GenerateAsync(CancellationToken token)
            {
                await Task.Delay(20, token);
                _log.Runs.Enqueue(GetType().Name);
            }
        }

        public class EarlyGenerator : LoggingCollidingGenerator
        {
            public EarlyGenerator(EarlyConfig config) : base(config) { }
        }

        public class LateGenerator : LoggingCollidingGenerator
        {
            public LateGenerator(LateConfig config) : base(config) { }
        }

        /// <summary>
        /// A one-tile grid with no border, aligned left-bottom.
        /// </summary>
        public class OwnGrid(GoogleTile start) : TileGrid(start, Vector2Int.one, Vector2Int.zero, TileGridAlignment.LeftBottom);

        public class OwnWorldObjectsGenerator : WorldObjectsGenerator { }

        public class LoopGenerator : Generator
        {
            /// <summary>
            /// Each of this pair injects the other, which forms the loop that Build reports.
            /// </summary>
            [GeneratorInject] private LoopPartner _partner;

            protected override Task GenerateAsync(CancellationToken token) => Task.CompletedTask;
        }

        public class LoopPartner : Generator
        {
            [GeneratorInject] private LoopGenerator _loop;

            protected override Task GenerateAsync(CancellationToken token) => Task.CompletedTask;
        }
    }
}
