using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Elevation;
using MapOperator.Runtime.Generators.Runners;
using MapOperator.Runtime.Generators.Weather;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.Poi;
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
            await mapData.Load(tileGrid, tileProvider, cancellation.Token);

            var builder = new MapGeneratorBuilder(config.mapGeneratorConfigs, mapData, mapper,
                    config.serversConfig, new EmptyUsedPoiProvider())
                .BindGenerator<LandsGenerator>()
                .BindGenerator<WaterMeshGenerator>()
                .BindGenerator<WeatherDataGenerator>();
            Generator = builder.Build();
            Generator.OnProgressUpdated += progress => Debug.Log($"Generation progress: {progress:P0}");
            Generator.OnGeneratorFinish += _ => Debug.Log("Generation finished");
            await Generator.GenerateAsync(cancellation);
        }
    }
}
