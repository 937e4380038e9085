/*
 * Builds an hourly cloud-cover series for one day of DailyWeather.DIV values. It starts from a
 * linear ramp between a start and an end value, each taken from the monthly climate figure times a
 * random multiplier unless the caller supplies one. Wind-scaled Perlin noise is then added, a
 * fixed amount is removed on hours above a temperature threshold, and a random amount is added on
 * hours with precipitation. Finally every value is clamped to 0–100. The temp, prec and windSpeed
 * arrays are indexed by hour and must be at least as long as the clouds array. Random is a struct,
 * so each method works on a copy of the state Generate received.
 */
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Weather
{
    public class CloudsGenerator
    {
        private CityClimate climate;
        private WeatherGeneratorConfig config;

        public CloudsGenerator(CityClimate climate, WeatherGeneratorConfig config)
        {
            this.climate = climate;
            this.config = config;
        }

        public float[] Generate(int monthIndex, float[] temp, float[] prec, float[] windSpeed, Random rng,
            float? startingValue = null, float? endingValue = null)
        {
            var clouds = GetBaseClouds(monthIndex, rng, startingValue, endingValue);
            ApplyNoise(clouds, config.cloudNoiseMultiplier, config.cloudNoiseDeltaMultiplier, windSpeed, rng);
            ApplyOtherConditions(clouds, temp, prec, rng);
            return clouds;
        }

        private float[] GetBaseClouds(int monthIndex, Random rng, float? startingValue = null,
            float? endingValue = null)
        {
            float value = climate.Clouds[monthIndex] * rng.NextFloat(config.minCloudsMultiplier,
                config.maxCloudsMultiplier);
            float start = startingValue ?? value;
            // The step spreads the change over DIV hours. For example, start 40 and end 64 give a
            // step of 1 per hour, and with no ending value the step is 0, so the series is flat.
            float delta = ((endingValue ?? value) - start) / DailyWeather.DIV;
            return FloatArrays.CreateAndFill(DailyWeather.DIV, start, delta);
        }

        public void ApplyOtherConditions(float[] clouds, float[] temp, float[] prec, Random rng)
        {
            ApplyTemp(clouds, temp);
            ApplyPrecipitation(clouds, prec, rng);

            for (int i = 0; i < clouds.Length; i++)
            {
                // The clamp comes last, so noise, temperature and rain adjustments can push values
                // out of range only temporarily.
                clouds[i] = Mathf.Clamp(clouds[i], 0f, 100f);
            }
        }

        public void ApplyNoise(float[] array, float multiplier, float speedMultiplier, float[] windSpeed, Random rng)
        {
            float randomX = rng.NextFloat(0f, 1000f);
            float randomY = rng.NextFloat(0f, 1000f);

            for (int h = 0; h < array.Length; h++)
            {
                // Perlin output is roughly 0 to 1, so subtracting it from 0.5 centres the noise
                // near zero at about ±multiplier/2. The x sample advances with the hour times the
                // speed multiplier times that hour's wind speed, while y stays fixed for the day.
                array[h] += multiplier * (0.5f -
                                          Mathf.PerlinNoise(randomX + h * speedMultiplier * windSpeed[h],
                                              randomY));
            }
        }

        private void ApplyTemp(float[] clouds, float[] temp)
        {
            for (int h = 0; h < clouds.Length; h++)
            {
                // The test is strictly above the threshold, so an hour exactly at it keeps its
                // clouds.
                if (temp[h] > config.reducingCloudsTempThreshold)
                    clouds[h] -= config.highTempCloudsReduction;
            }
        }

        private void ApplyPrecipitation(float[] clouds, float[] prec, Random rng)
        {
            for (int h = 0; h < clouds.Length; h++)
            {
                // If rain, add additional clouds
                if (prec[h] > 0)
                    clouds[h] += rng.NextFloat(config.minPrecCloudAddition, config.maxPrecCloudAddition);
            }
        }
    }
}
