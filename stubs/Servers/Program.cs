// Stand-in servers: one loopback process for the servers the settings point at (each endpoint group says what it stands in for).
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MapOperator.Servers
{
    public static class Program
    {
        public const string DefaultUrls = "http://127.0.0.1:5080";

        /// <summary>Usage: dotnet run --project stubs/Servers -- [--urls http://127.0.0.1:5080] [--data folder]</summary>
        public static void Main(string[] args)
        {
            string urls = DefaultUrls;
            string dataFolder = null;
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--urls")
                {
                    urls = args[++i];
                }
                else if (args[i] == "--data")
                {
                    dataFolder = args[++i];
                }
            }

            WebApplication app = Start(urls, dataFolder ?? FindDefaultDataFolder());
            Console.WriteLine($"Stand-in servers listening on {string.Join(", ", app.Urls)}");
            app.WaitForShutdown();
        }

        /// <summary>
        /// Builds and starts the servers on the given urls (port 0 picks a free port; read it back from app.Urls)
        /// with answers computed from the files of the data folder.
        /// </summary>
        public static WebApplication Start(string urls, string dataFolder)
        {
            StandInData data = StandInData.Load(dataFolder);

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.WebHost.UseUrls(urls);

            WebApplication app = builder.Build();
            OsmMapEndpoints.Map(app, data);
            DataTileEndpoints.Map(app, data);
            ElevationEndpoints.Map(app, dataFolder);
            TileStatsEndpoints.Map(app, data);
            PictureTileEndpoints.Map(app);
            CitySearchEndpoints.Map(app, dataFolder);
            // Started off the caller's thread: a host thread may carry the engine's main-thread context.
            Task.Run(() => app.StartAsync()).GetAwaiter().GetResult();
            return app;
        }

        /// <summary>The data folder of this project, looked up from the current folder and from the program's folder upwards.</summary>
        public static string FindDefaultDataFolder()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string projectData = Path.Combine(dir.FullName, "data");
                    if (File.Exists(Path.Combine(dir.FullName, "Servers.csproj")) && Directory.Exists(projectData))
                    {
                        return projectData;
                    }

                    string repositoryData = Path.Combine(dir.FullName, "stubs", "Servers", "data");
                    if (Directory.Exists(repositoryData))
                    {
                        return repositoryData;
                    }
                }
            }

            throw new DirectoryNotFoundException("No stubs/Servers/data folder found; pass --data <folder>");
        }
    }
}
