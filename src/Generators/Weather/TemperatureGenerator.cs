/*
 * Builds one day of temperature from monthly climate data, in a fixed order. The steps are: a base
 * value ramped linearly across the day, a daily amplitude curve with day and night shapes, noise
 * weighted toward mid-array, an occasional frost day, and cooling by precipitation. Trend callers
 * pass start and end values to chain days together; without them the base is flat.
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
    public class TemperatureGenerator
    {
        public const int DAY_START = 5;
        public const int DAY_END = 21;

        private CityClimate climate;
        private WeatherGeneratorConfig config;

        public TemperatureGenerator(CityClimate climate, WeatherGeneratorConfig config)
        {
            this.climate = climate;
            this.config = config;
        }

        /// <summary>
        /// prec is indexed in parallel with the temperature series, so it needs at least DIV
        /// entries.
        /// </summary>
        public float[] Generate(int monthIndex, float[] prec, Random rng, float? startingValue = null, float? endingValue = null)
        {
            var amp = climate.Temperature.DailyAmp[monthIndex];
            // rng is passed by ref, so the base draw advances it and the noise offsets are taken
            // from later values.
            var tmp = GetBaseTemperature(monthIndex, ref rng, startingValue, endingValue);

            ApplyAmplitude(tmp, amp);
            tmp.ApplyNoise(config.tempNoiseDelta, rng.NextFloat(0, 1000), rng.NextFloat(0, 1000),
                (x) => config.tempNoiseMultiplier * FrostApplyFunc(x));
            ApplyFrostDay(monthIndex, tmp, rng);
            ApplyPercipitationToTemperature(tmp, prec);
            
            return tmp;
        }

        private void ApplyAmplitude(float[] tmp, float amp)
        {
            for (var i = 0; i < tmp.Length; i++)
            {
                // Indexes after DAY_END are shifted by -DIV, which makes them negative since they
                // lie below the array length. This continues the night curve into the early
                // indexes.
                if (i < DAY_START || i > DAY_END)
                {
                    tmp[i] = AmpModifier(tmp[i], amp, i > DAY_END ? i - DailyWeather.DIV : i, NightFunc);
                }
                else
                {
                    tmp[i] = AmpModifier(tmp[i], amp, i, DayFunc);
                }
            }
        }

        private float[] GetBaseTemperature(int monthIndex, ref Random rng, float? startingValue = null, float? endingValue = null)
        {
            var value = rng.NextFloat(climate.Temperature.AvgMin[monthIndex], climate.Temperature.AvgMax[monthIndex]);
            // Lowers the drawn value by DailyAmp times (1 - dayTemperatureIncrease), offsetting
            // the non-negative amounts that DayFunc and NightFunc add later.
            value -= climate.Temperature.DailyAmp[monthIndex] * (1 - config.dayTemperatureIncrease);

            var start = startingValue ?? value;
            var step = ((endingValue ?? value) - start)/DailyWeather.DIV;

            return FloatArrays.CreateAndFill(DailyWeather.DIV, start, step);
        }

        private float AmpModifier(float tmp, float amp, int i, Func<int, float> ampFunc)
        {
            var mod = ampFunc(i);
            tmp += amp * mod;
            return tmp;
        }

        /// <summary>
        /// A parabola that peaks at 1 when x = 13; at DAY_START and DAY_END (5 and 21) it gives
        /// about 0.24.
        /// </summary>
        private float DayFunc(int x)
        {
            return -Mathf.Pow((x - 3.8f) / 9.2f - 1, 2) +
                   1;
        }

        private float NightFunc(int x)
        {
            // Equals |(x - 1) / 6|^3.4, which is 0 at x = 1, about 0.095 at x = 4 and 1 at x = -5.
            return Mathf.Pow(Mathf.Pow((x + 5) / 6f - 1, 2), 1.7f);
        }

        private void ApplyFrostDay(int monthIndex, float[] tmp, Random rng)
        {
            // Frost occurs with probability FrostDays over the month length, and the decrease is
            // largest mid-array.
            if (rng.NextFloat(0, 1) < climate.Temperature.FrostDays[monthIndex] / DateTime.DaysInMonth(2020, monthIndex + 1))
            {
                for (var i = 0; i < tmp.Length; i++)
                {
                    tmp[i] -= config.tempFrostDecrease * FrostApplyFunc(i);
                }
            }
        }

        private float FrostApplyFunc(int x)
        {
            // Computes 1 - (x / h - 1)^4 with h = (DIV - 1) / 2, giving 0 at the first and last
            // index and 1 in the middle.
            return -Mathf.Pow(Mathf.Pow(x / ((DailyWeather.DIV - 1) / 2f) - 1, 2), 2) + 1;
        }
        
        private void ApplyPercipitationToTemperature(float[] temp, float[] prec)
        {
            for (var i = 0; i < temp.Length; i++)
            {
                // Prec 4 with ratio 0.5 and a cap of 1.5 subtracts 1.5.
                temp[i] -= Mathf.Clamp(prec[i] * config.tempRainDecreaseRatio, 0, config.maxTempDecreasedByRain);
            }
        }
    }
}
