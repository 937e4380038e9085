/*
 * Builds the WeatherData service from the map's climate using an RNG obtained for this generator,
 * and exposes it as the result. The work is synchronous, so progress is set to 1 and a completed
 * task is returned. GetResult is null until GenerateAsync has run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Attributes;
using Unity.Mathematics;

namespace MapOperator.Runtime.Generators.Weather
{
    public class WeatherDataGenerator : Generator, IHasResult<WeatherData>
    {
        [GeneratorInject(false)] private MapData _mapData;
        [GeneratorInject(false)] private WeatherGeneratorConfig _config;
        [GeneratorInject(false)] private RNGProvider _rng;

        private WeatherData _weatherData;
        
        protected override Task GenerateAsync(CancellationToken token)
        {
            var rng = _rng.GetRNG(this);
            _weatherData = new WeatherData(_mapData.GetDataTileSet().Climate, rng, _config);
            Progress = 1;
            
            return Task.CompletedTask;
        }

        public WeatherData GetResult() => _weatherData;
    }
}
