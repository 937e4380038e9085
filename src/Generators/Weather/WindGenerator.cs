/*
 * Generates one day of wind as DIV-entry series. Speed is the monthly climate mean scaled by a
 * random factor, plus noise weighted toward mid-array, with negatives clamped to zero. Direction
 * is a random heading plus noise, wrapped into 0 to 360.
 */
using System;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Collections;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Weather
{
    public class WindGenerator
    {
        private CityClimate climate;
        private WeatherGeneratorConfig config;

        public WindGenerator(CityClimate climate, WeatherGeneratorConfig config)
        {
            this.climate = climate;
            this.config = config;
        }

        public float[] GetWindSpeed(int monthIndex, Random rng)
        {
            var avgValue = climate.WindSpeed[monthIndex];
            avgValue *= rng.NextFloat(config.minWindSpeedMultiplier, config.maxWindSpeedMultiplier);
            
            var arr = FloatArrays.CreateAndFill(DailyWeather.DIV, avgValue);
            
            arr.ApplyNoise(config.windSpeedNoiseDelta, rng.NextFloat(0, 1000), rng.NextFloat(0, 1000),
                (x) => config.windSpeedNoiseMultiplier * DailyFunc(x));

            for (var i = 0; i < arr.Length; i++)
            {
                if (arr[i] < 0)
                {
                    arr[i] = 0;
                }
            }
            
            return arr;
        }

        public float DailyFunc(int x)
        {
            // Computes 1 - ((x - mid) / 13)^4, where mid is the array centre: 1 at the centre,
            // 0.9375 at 6.5 entries away and 0 at 13 away.
            return -Mathf.Pow(Mathf.Pow((x - (DailyWeather.DIV - 1f) / 2) / 13f, 2), 2) + 1;
        }
        
        public float[] GetWindDirection(Random rng)
        {
            // NextInt excludes 360, so headings start in 0 to 359.
            var avgValue = rng.NextInt(0, 360);
            avgValue = rng.NextInt(0, 360);
            
            var arr = FloatArrays.CreateAndFill(DailyWeather.DIV, avgValue);
            
            arr.ApplyNoise(config.windDirNoiseDelta, rng.NextFloat(0, 1000), rng.NextFloat(0, 1000),(x) => config.windDirNoiseMultiplier);

            // Noise can push headings outside 0 to 360, so they are wrapped back.
            NormalizeDirections(arr);

            return arr;
        }

        public void NormalizeDirections(float[] dirs)
        {
            for (var i = 0; i < dirs.Length; i++)
            {
                dirs[i] = NormalizedDirection(dirs[i]);
            }
        }

        /// <summary>
        /// Adds or subtracts 360 recursively until the value lies in [0, 360), so -30 becomes 330
        /// and 725 becomes 5.
        /// </summary>
        public float NormalizedDirection(float direction)
        {
            if (direction < 0)
            {
                return NormalizedDirection(direction + 360);
            }

            if (direction >= 360)
            {
                return NormalizedDirection(direction - 360);
            }

            return direction;
        }
    }
}
