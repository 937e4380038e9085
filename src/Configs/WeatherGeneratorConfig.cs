/*
 * Tuning values for weather generation, grouped by temperature, precipitation, wind speed, wind
 * direction, clouds, storms and trend, plus a caching switch. Each min and max pair defaults to a
 * range with min below max, such as 0.5 to 1.5.
 */
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class WeatherGeneratorConfig : GeneratorConfig
    {
        /// <summary>
        /// Temperature settings: a daily increase, a noise scale and delta, a frost decrease, and a
        /// rain ratio limited by maxTempDecreasedByRain.
        /// </summary>
        public float dayTemperatureIncrease = 0.75f;
        public float tempNoiseMultiplier = 10.0f;
        public float tempNoiseDelta = 0.2f;
        public float tempFrostDecrease = 5.0f;
        public float tempRainDecreaseRatio = 0.7f;
        public float maxTempDecreasedByRain = 5.0f;
        
        /// <summary>
        /// Precipitation uses a multiplier range plus its own noise scale and delta. Wind speed and
        /// wind direction below follow the same pattern.
        /// </summary>
        public float minPrecMultiplier = 0.5f;
        public float maxPrecMultiplier = 1.5f;
        public float precNoiseMultiplier = 20f;
        public float precNoiseDelta = 0.15f;
        
        public float minWindSpeedMultiplier = 0.5f;
        public float maxWindSpeedMultiplier = 1.5f;
        public float windSpeedNoiseMultiplier = 20f;
        public float windSpeedNoiseDelta = 0.15f;
        
        public float windDirNoiseMultiplier = 200;
        public float windDirNoiseDelta = 0.25f;
        
        /// <summary>
        /// Cloud settings: a multiplier range, a temperature threshold of 25 with a reduction of
        /// 40, and noise settings.
        /// </summary>
        public float minCloudsMultiplier = 0.5f;
        public float maxCloudsMultiplier = 1.2f;
        public float reducingCloudsTempThreshold = 25f;
        public float highTempCloudsReduction = 40f;
        public float cloudNoiseMultiplier = 100f;
        public float cloudNoiseDeltaMultiplier = 0.1f;

        /// <summary>
        /// Storm settings: temperature and rain thresholds and a chance value.
        /// </summary>
        public float stormTempThreshold = 15f;
        public float stormRainThreshold = 2f;
        public float stormChance = 0.75f;
        
        public float minTrendTempMultiplier = 0.8f;
        public float maxTrendTempMultiplier = 1.2f;
        /// <summary>
        /// Caching of weather is enabled by default.
        /// </summary>
        public bool cacheWeather = true;
        public float minTrendCloudMultiplier = 0.8f;
        public float maxTrendCloudMultiplier = 1.2f;

        /// <summary>
        /// Precipitation cloud additions default to a range from 30 to 50.
        /// </summary>
        public float minPrecCloudAddition = 30f;
        public float maxPrecCloudAddition = 50f;
    }
}
