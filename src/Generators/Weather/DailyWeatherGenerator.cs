/*
 * Builds one day of weather as per-slot series for precipitation, temperature, wind speed, wind
 * direction and clouds, using four component generators that share the same climate and config. A
 * day is made in one of two ways. As a standalone day, it serves as a trend endpoint. As an
 * interior day of a WeatherTrend, its temperature and clouds are interpolated between the
 * endpoints and its precipitation is sliced from the trend's precomputed series. Precipitation
 * comes first because temperature and clouds read it, and clouds also read temperature and wind
 * speed.
 */
using System;
using System.Linq;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Extensions;
using Unity.Mathematics;

namespace MapOperator.Runtime.Generators.Weather
{
    public class DailyWeatherGenerator
    {
        private WeatherGeneratorConfig _config;
        private CityClimate _climate;
        private uint _seed;

        private TemperatureGenerator _tempGenerator;
        private PrecipitationGenerator _precGenerator;
        private WindGenerator _windGenerator;
        private CloudsGenerator _cloudsGenerator;

        /// <summary>
        /// Exposed so WeatherTrend can generate its multi-day precipitation series with the same
        /// climate and config.
        /// </summary>
        public PrecipitationGenerator PrecipitationGenerator => _precGenerator;
        public uint Seed => _seed;

        public DailyWeatherGenerator(WeatherGeneratorConfig config, CityClimate climate, uint seed)
        {
            _config = config;
            _climate = climate;
            _seed = seed;
            _tempGenerator = new TemperatureGenerator(climate, config);
            _precGenerator = new PrecipitationGenerator(climate, config);
            _windGenerator = new WindGenerator(climate, config);
            _cloudsGenerator = new CloudsGenerator(climate, config);
        }

        public DailyWeather GetUnrelatedWeatherForDay(DateTime day)
        {
            // Unity.Mathematics.Random is a struct, so windRng is copied into both wind calls, and
            // speed and direction each start from the same state.
            var windRng = day.GetRngForDay(_seed);
            // The month index is zero-based, and the final argument asks for one day's worth of
            // precipitation.
            var prec = _precGenerator.Generate(day.Month - 1, day.GetRngForDay(_seed), 1);
            var temp = _tempGenerator.Generate(day.Month - 1, prec, day.GetRngForDay(_seed));
            var windSpeed = _windGenerator.GetWindSpeed(day.Month - 1, windRng);
            var windDir = _windGenerator.GetWindDirection(windRng);
            var clouds = _cloudsGenerator.Generate(day.Month - 1, temp, prec, windSpeed, day.GetRngForDay(_seed));
            
            return new DailyWeather(day)
            {
                Precipitation = prec,
                Temperature = temp,
                WindSpeed = windSpeed,
                WindDir = windDir,
                Clouds = clouds
            };
        }

        public DailyWeather GetWeatherFromTrend(WeatherTrend weatherTrend, int day)
        {
            // day counts from the trend's start, so 0 is the starting endpoint. The targets
            // computed for day and day + 1 become the start and end of this day's temperature and
            // cloud ramps.
            var date = weatherTrend.StartingWeather.Day.AddDays(day);
            var startingTemp = StartingTemp(weatherTrend, day);
            var endingTemp = StartingTemp(weatherTrend, day + 1);
            var windRng = date.GetRngForDay(_seed);
            var startingClouds = StartingClouds(weatherTrend, day);
            var endingClouds = StartingClouds(weatherTrend, day + 1);

            // The series covers only interior days, so day 1 takes the first DIV entries and day 3
            // skips 2 * DIV entries.
            var prec = weatherTrend.TrendPrecipitation.Skip((day - 1) * DailyWeather.DIV).Take(DailyWeather.DIV).ToArray();
            var temp =  _tempGenerator.Generate(date.Month - 1, prec, windRng, startingTemp, endingTemp);
            var windSpeed = _windGenerator.GetWindSpeed(date.Month - 1, windRng);
            var windDir = _windGenerator.GetWindDirection(windRng);
            var clouds = _cloudsGenerator.Generate(date.Month - 1, temp, prec, windSpeed, windRng, startingClouds, endingClouds);

            return new DailyWeather(date)
            {
                Precipitation = prec,
                Temperature = temp,
                WindSpeed = windSpeed,
                WindDir = windDir,
                Clouds = clouds
            };
        }
        
        /// <summary>
        /// Draws a line through (1, last starting temperature) and (TotalDays, first ending
        /// temperature), then scales the value by a random factor from the target date's RNG.
        /// Example: a = 10, b = 20 and TotalDays = 5 give slope 2.5 and intercept c = 7.5, so day 1
        /// yields 10, day 3 yields 15 and day 5 yields 20 before the factor.
        /// </summary>
        public float StartingTemp(WeatherTrend weatherTrend, int day)
        {
            var a = weatherTrend.StartingWeather.Temperature.Last();
            var b = weatherTrend.EndingWeather.Temperature.First();
            
            var x1 = 1f;
            var x2 = weatherTrend.TotalDays;
            var y1 = a;
            var y2 = b;

            var c = ((x2 * y1) - (x1 * y2)) / (x2 - x1);
            var value = ((y2 - y1) / (x2 - x1)) * day + c;
            
            var tempRng = weatherTrend.StartingWeather.Day.AddDays(day).GetRngForDay(_seed);
            value *= tempRng.NextFloat(_config.minTrendTempMultiplier, _config.maxTrendTempMultiplier);
            
            return value;
        }
        
        /// <summary>
        /// Uses the same line fit as StartingTemp, but over the endpoints' cloud series and with
        /// the cloud multiplier range.
        /// </summary>
        public float StartingClouds(WeatherTrend weatherTrend, int day)
        {
            var a = weatherTrend.StartingWeather.Clouds.Last();
            var b = weatherTrend.EndingWeather.Clouds.First();
            
            var x1 = 1f;
            var x2 = weatherTrend.TotalDays;
            var y1 = a;
            var y2 = b;

            var c = ((x2 * y1) - (x1 * y2)) / (x2 - x1);
            var value = ((y2 - y1) / (x2 - x1)) * day + c;
            
            var tempRng = weatherTrend.StartingWeather.Day.AddDays(day).GetRngForDay(_seed);
            value *= tempRng.NextFloat(_config.minTrendCloudMultiplier, _config.maxTrendCloudMultiplier);
            
            return value;
        }
    }
}
