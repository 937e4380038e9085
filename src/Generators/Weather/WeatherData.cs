/*
 * Answers weather for any date by tying it to a trend. Each month gets a seeded list of trend
 * starter days, and a date's trend runs between the starters around it, crossing into the previous
 * or next month at the edges. Starter days get standalone weather and the days between are
 * interpolated. When config.cacheWeather is set, generated days, trend endpoints and trends are
 * all cached.
 */
using System;
using System.Collections.Generic;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Utils.Extensions;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Weather
{
    public class WeatherData
    {
        private readonly uint _seed;
        private readonly bool _cacheWeather;

        private readonly DailyWeatherGenerator _generator;
        private readonly Dictionary<DateTime, DailyWeather> _dailyWeatherCache;
        private readonly List<WeatherTrend> _weatherTrendsCache;

        public WeatherData(CityClimate climate, Random rng, WeatherGeneratorConfig config)
        {
            // The incoming RNG's state becomes the seed passed to the day generator and mixed into
            // each month's starter RNG.
            _seed = rng.state;
            _generator = new DailyWeatherGenerator(config, climate, _seed);
            _dailyWeatherCache = new Dictionary<DateTime, DailyWeather>();
            _weatherTrendsCache = new List<WeatherTrend>();
            _cacheWeather = config.cacheWeather;
        }

        public DailyWeather GetWeatherForDay(DateTime day)
        {
            // Cached entries win, including endpoints stored by GetUnrelatedWeatherForDay.
            if (_dailyWeatherCache.ContainsKey(day))
            {
                return _dailyWeatherCache[day];
            }

            var weather = GetWeatherTrend(day).GetWeather(day);

            if (_cacheWeather)
            {
                _dailyWeatherCache[day] = weather;
            }

            return weather;
        }

        public WeatherTrend GetWeatherTrend(DateTime day)
        {
            for(var i = 0; i < _weatherTrendsCache.Count; i++)
            {
                // Both endpoints are inclusive, so a starter day matches whichever cached trend
                // holding it comes first.
                if(_weatherTrendsCache[i].StartingWeather.Day <= day && _weatherTrendsCache[i].EndingWeather.Day >= day)
                {
                    return _weatherTrendsCache[i];
                }
            }
            
            var trendStarters = GetTrendStartersForMonth(day.Month, day.Year);
            var trend = GetWeatherTrend(day, trendStarters);

            if (_cacheWeather)
            {
                _weatherTrendsCache.Add(trend);
            }

            return trend;
        }

        public List<int> GetTrendStartersForMonth(int month, int year)
        {
            // Seeding with seed + month + year makes each month's starters the same on every call.
            var rng = new Random((uint)(_seed + month + year));

            // NextInt's upper bound is exclusive, so the first starter is day 1 to 6 and each next
            // one comes 2 to 12 days later. The list ends at the first value past the month's last
            // day: for example 3, 8, 17, 24, with 34 stopping a 30-day month.
            var days = new List<int>()
            {
                rng.NextInt(1, 7)
            };

            while (true)
            {
                var day = days[^1] + rng.NextInt(1, 7) + rng.NextInt(1, 7);

                if (days.Contains(day)) continue;
                if (DateTime.DaysInMonth(year, month) < day) break;

                days.Add(day);
            }

            return days;
        }

        public WeatherTrend GetWeatherTrend(DateTime date, List<int> trendDays)
        {
            var trend = default(WeatherTrend);

            // With starters [3, 8, 17, 24], day 2 runs from last month's final starter to day 3,
            // days 24 onward run to next month's first starter, and day 10 uses 8 to 17.
            if (date.Day < trendDays[0])
            {
                trend = GetTrendFromPreviousMonth(date, trendDays);
            }
            else if (date.Day >= trendDays[^1])
            {
                trend = GetTrendForNextMonth(date, trendDays); 
            }
            else
            {
                trend = GetTrendForCurrentMonth(date, trendDays);
            }

            return trend;
        }

        public WeatherTrend GetTrendFromPreviousMonth(DateTime date, List<int> trendDays)
        {
            var lastMonth = date.AddMonths(-1);
            var monthTrendDays = GetTrendStartersForMonth(lastMonth.Month, lastMonth.Year);
            return GetTrendForDates(lastMonth, monthTrendDays[^1], date, trendDays[0]);
        }

        public WeatherTrend GetTrendForCurrentMonth(DateTime date, List<int> trendDays)
        {
            // Finds the first starter after the date. Coming from GetWeatherTrend, the day lies
            // between the first and last starters, so a match exists.
            for (var i = 0; i < trendDays.Count - 1; i++)
            {
                if (date.Day < trendDays[i + 1])
                {
                    return GetTrendForDates(date, trendDays[i], date, trendDays[i + 1]);
                }
            }
            
            Debug.LogError("Incorrect weather trend days");
            // The fallback trend starts and ends on the same date.
            return new WeatherTrend(GetUnrelatedWeatherForDay(date), GetUnrelatedWeatherForDay(date), _generator);
        }

        public WeatherTrend GetTrendForNextMonth(DateTime date, List<int> trendDays)
        {
            var nextMonth = date.AddMonths(1);
            var nextMonthTrendDays = GetTrendStartersForMonth(nextMonth.Month, nextMonth.Year);
            return GetTrendForDates(date, trendDays[^1], nextMonth, nextMonthTrendDays[0]);
        }
        
        public WeatherTrend GetTrendForDates(DateTime startingDate, int startingDay, DateTime endingDate, int endingDay)
        {
            // Endpoints are generated standalone, without reference to neighbouring days.
            var startingWeather = GetUnrelatedWeatherForDay(new DateTime(startingDate.Year, startingDate.Month, startingDay));
            var endingWeather = GetUnrelatedWeatherForDay(new DateTime(endingDate.Year, endingDate.Month, endingDay));
            
            return new WeatherTrend(startingWeather, endingWeather, _generator);
        }
        
        public DailyWeather GetUnrelatedWeatherForDay(DateTime date)
        {
            var weather = _generator.GetUnrelatedWeatherForDay(date);
            
            if (_cacheWeather)
            {
                _dailyWeatherCache[date] = weather;
            }

            return weather;
        }
    }
}
