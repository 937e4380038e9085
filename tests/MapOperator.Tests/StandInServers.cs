// Test fixture: the stand-in servers started in-process on 127.0.0.1 (port 0), and the settings of src/Settings loaded as the engine loads its assets.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Samples;
using MapOperator.Servers;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    public sealed class StandInServers : IDisposable
    {
        /// <summary>The town of stubs/Servers/data spans zoom-17 tiles x 69752..69755, y 43920..43923.</summary>
        public const int TownZoom = 17;

        /// <summary>The south-west tile of the town's middle 2x2 grid (x 69753..69754, y 43921..43922): the grid's start with LeftBottom alignment.</summary>
        public static readonly GoogleTile TownStartTile = new GoogleTile(69753, 43922, TownZoom);

        public static string RepositoryRoot { get; } = FindRepositoryRoot();
        public static string SettingsFolder => Path.Combine(RepositoryRoot, "src", "Settings");
        public static string DataFolder => Path.Combine(RepositoryRoot, "stubs", "Servers", "data");

        private readonly WebApplication _app;

        /// <summary>http://127.0.0.1:{port}/</summary>
        public string BaseUrl { get; }

        private StandInServers(WebApplication app)
        {
            _app = app;
            BaseUrl = app.Urls.First().TrimEnd('/') + "/";
        }

        public static StandInServers Start(string dataFolder = null)
        {
            return new StandInServers(Program.Start("http://127.0.0.1:0", dataFolder ?? DataFolder));
        }

        /// <summary>The town's middle 2x2 tiles with a 1-tile border.</summary>
        public static TileGrid TownGrid()
        {
            return new TileGrid(TownStartTile, new Vector2Int(2, 2), new Vector2Int(1, 1), TileGridAlignment.LeftBottom);
        }

        /// <summary>The settings assets of src/Settings, as the host example loads them.</summary>
        public static MapOperator.Example.SettingsAssets Settings() => new MapOperator.Example.SettingsAssets(SettingsFolder);

        /// <summary>Moves every server of the config to this instance.</summary>
        public ServersConfig PointAtThis(ServersConfig config)
        {
            foreach (ServerSpecification server in config.GenerateServers.Concat(config.StorageServers))
            {
                server.Url = BaseUrl;
            }

            return config;
        }

        /// <summary>ServersConfig.json with every server moved to this instance.</summary>
        public ServersConfig LoadServersConfig() => PointAtThis(Settings().Get<ServersConfig>());

        /// <summary>The start with its servers set to this instance and fresh tile caches, as the host's inspector would set them.</summary>
        public SampleMap StartSampleMap(MapOperator.Example.SettingsAssets assets)
        {
            SampleMap sampleMap = MapOperator.Example.Program.Start(assets);
            PointAtThis(sampleMap.config.serversConfig);

            foreach (TileProviderConfig config in sampleMap.config.mapGeneratorConfigs.OfType<TileProviderConfig>())
            {
                UseFreshCache(config);
            }

            return sampleMap;
        }

        /// <summary>Points the provider's cache at a new empty folder, so a test downloads instead of reading an old cache.</summary>
        public static string UseFreshCache(TileProviderConfig config)
        {
            string folder = NewFolder();
            config.Cache = new CacheConfig(new DirectoryPath(DirectoryType.System, folder), "", config.Cache.FileExtension);
            return folder;
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MapOperator.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>A loopback URL nobody listens on.</summary>
        public static string UnusedUrl()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        /// <summary>Starts the work on the engine's main thread and runs frames until it ends; returns its result or throws its exception.</summary>
        public static T RunInPlayerLoop<T>(Func<Task<T>> work)
        {
            PlayerLoop.Install();
            Task<T> task = work();
            Assert.True(PlayerLoop.RunUntil(() => task.IsCompleted, 200_000));
            return task.GetAwaiter().GetResult();
        }

        public static void RunInPlayerLoop(Func<Task> work)
        {
            RunInPlayerLoop(async () =>
            {
                await work();
                return true;
            });
        }

        public void Dispose()
        {
            // Off this thread: it may carry the engine's main-thread context, which runs posts only during frames.
            Task.Run(async () =>
            {
                await _app.StopAsync();
                await _app.DisposeAsync();
            }).GetAwaiter().GetResult();
        }

        /// <summary>Two folders above this source file (the build may sit elsewhere, e.g. with --artifacts-path), else above the current folder.</summary>
        private static string FindRepositoryRoot([CallerFilePath] string sourceFile = "")
        {
            string fromSource = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile) ?? ".", "..", ".."));
            if (File.Exists(Path.Combine(fromSource, "MapOperator.sln")))
            {
                return fromSource;
            }

            for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent)
            {
                if (File.Exists(Path.Combine(dir.FullName, "MapOperator.sln")))
                {
                    return dir.FullName;
                }
            }

            throw new DirectoryNotFoundException("MapOperator.sln not found");
        }
    }
}
