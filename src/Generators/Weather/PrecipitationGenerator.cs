/*
 * Produces a precipitation series of DIV entries per day from monthly climate norms. It rolls how
 * many of the requested days are wet and scales the per-wet-day amount into a total. It then
 * builds a noisy chart whose positive entries sum to that total and tapers it to zero at both
 * ends. With no wet days it returns an all-zero series.
 */
using System;
using System.Linq;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Collections;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Weather
{
    public class PrecipitationGenerator
    {
        private CityClimate climate;
        private WeatherGeneratorConfig config;

        public PrecipitationGenerator(CityClimate climate, WeatherGeneratorConfig config)
        {
            this.climate = climate;
            this.config = config;
        }

        public float[] Generate(int monthIndex, Random rng, int days)
        {
            // 2020 is a leap year, so February counts 29 days here.
            var daysInMonth = DateTime.DaysInMonth(2020, monthIndex + 1);

            var wetDays = 0;
            for (var i = 0; i < days; i ++)
            {
                // Each day is wet with probability WetDays over the month length, so 10 wet days
                // in a 31-day month gives about 0.32.
                if (rng.NextFloat(0, 1) < climate.Precipitation.WetDays[monthIndex] / daysInMonth)
                {
                    wetDays++;
                }  
            }
            
            if (wetDays > 0)
            {
                return GetPrecipitation(monthIndex, rng, days, wetDays);
            }

            return FloatArrays.CreateAndFill(DailyWeather.DIV * days, 0);
        }

        public float[] GetPrecipitation(int monthIndex, Random rng, int days, int wetDays)
        {
            var daysInMonth = DateTime.DaysInMonth(2020, monthIndex + 1);
            // This is the mean amount per wet day: NormP 2 over 30 days with 10 wet days gives 6.
            // After the random multiplier it is multiplied by the wet-day count to form the total.
            var avgValue = climate.Precipitation.NormP[monthIndex] * daysInMonth / climate.Precipitation.WetDays[monthIndex];
            avgValue *= rng.NextFloat(config.minPrecMultiplier, config.maxPrecMultiplier);
            avgValue *= wetDays;

            return PrecipitationChart(avgValue, rng, days);
        }

        private float[] PrecipitationChart(float totalPrec, Random rng, int days)
        {
            var prec = FloatArrays.CreateAndFill(DailyWeather.DIV * days, 10);

            prec.ApplyNoise(config.precNoiseDelta, rng.NextFloat(0, 1000), rng.NextFloat(0, 1000),
                (x) => config.precNoiseMultiplier);

            FitChartToPrecipitation(prec, totalPrec);
            PrecDailyFunc(prec);

            return prec;
        }

        private void FitChartToPrecipitation(float[] prec, float totalPrec)
        {
            // Spreads the gap between the positive sum and the target equally over the positive
            // entries. Entries pushed below zero are zeroed on the recursive pass, which refits
            // the rest until a pass leaves none negative. Example: [10, 12, 8] with target 12
            // subtracts 6 to give [4, 6, 2].
            var decreaseValue = (prec.Where(p => p > 0).Sum() - totalPrec) / prec.Where(p => p > 0).Count();
            var decreased = false;

            for (var i = 0; i < prec.Length; i++)
            {
                if (prec[i] <= 0)
                {
                    prec[i] = 0;
                    continue;
                }
                
                prec[i] -= decreaseValue;
                if (prec[i] < 0)
                {
                    decreased = true;
                }
            }

            if (decreased) FitChartToPrecipitation(prec, totalPrec);
        }
        
        private void PrecDailyFunc(float[] prec)
        {
            // Multiplies each entry by 1 - (i / half - 1)^8, which is 0 at both ends and near 1
            // across the middle. Because this runs after fitting, the returned sum can fall below
            // the target.
            var half = (prec.Length - 1) / 2f;

            for (var i = 0; i < prec.Length; i++)
            {
                prec[i] *= -Mathf.Pow(i / half - 1, 8) + 1;
            }
        }
    }
}
