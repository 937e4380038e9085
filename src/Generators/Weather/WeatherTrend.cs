/*
 * Holds a stretch of weather between two standalone endpoint days and yields any day inside it.
 * Endpoints are returned as stored, and interior days are generated by DailyWeatherGenerator from
 * this trend. Precipitation for the interior days is generated once, at construction.
 */
using System;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Weather
{
    public class WeatherTrend
    {
        private DailyWeatherGenerator _generator;

        public DailyWeather StartingWeather { get; private set; }
        public DailyWeather EndingWeather { get; private set; }
        public float[] TrendPrecipitation { get; private set; } = null;
        /// <summary>
        /// Counts whole days between the endpoints; 24 March to 3 April gives 10, with 9 interior
        /// days.
        /// </summary>
        public int TotalDays => (EndingWeather.Day - StartingWeather.Day).Days;

        public WeatherTrend(DailyWeather startingWeather, DailyWeather endingWeather, DailyWeatherGenerator dailyWeatherGenerator)
        {
            StartingWeather = startingWeather;
            EndingWeather = endingWeather;
            _generator = dailyWeatherGenerator;
            
            SetPreciptiation();
        }

        public void SetPreciptiation()
        {
            // Seeding from the starting day with the ending day's RNG state ties the series to
            // both endpoints.
            var rng = StartingWeather.Day.GetRngForDay(EndingWeather.Day.GetRngForDay(_generator.Seed).state);
            // Uses the starting month's norms even when the trend crosses into the next month.
            TrendPrecipitation = _generator.PrecipitationGenerator.Generate(StartingWeather.Day.Month - 1, rng, TotalDays - 1);
        }

        public DailyWeather GetWeather(DateTime date)
        {
            if (date.IsSameDay(StartingWeather.Day))
            {
                return StartingWeather;
            }

            if (date.IsSameDay(EndingWeather.Day))
            {
                return EndingWeather;
            }
            
            return EvaluateWeather(date);
        }

        public DailyWeather EvaluateWeather(DateTime date)
        {
            if (date < StartingWeather.Day || date > EndingWeather.Day)
            {
                Debug.LogError("Incorrect day in WeatherTrend, returning default weather");
                return DailyWeather.GetDefault(date);
            }
            
            // Measures the offset from the start, so 27 March in a trend starting 24 March is day
            // 3.
            var day = (date - StartingWeather.Day).Days;
            return  _generator.GetWeatherFromTrend(this, day);
        }
    }
}
