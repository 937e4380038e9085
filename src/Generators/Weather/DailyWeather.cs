/*
 * Holds one day's weather as parallel per-hour arrays of DIV entries; GetDefault fills all of them
 * with zeros, while the bare constructor leaves them null.
 */
using System;

namespace MapOperator.Runtime.Generators.Weather
{
    public class DailyWeather
    {
        /// <summary>
        /// CloudsGenerator uses this both as the array length and as the divisor of its daily ramp.
        /// </summary>
        public const int DIV = 24;

        public DateTime Day;
        public float[] Temperature;
        public float[] Precipitation;
        public float[] WindSpeed;
        public float[] WindDir;
        public float[] Clouds;
    
        public DailyWeather(DateTime day)
        {
            Day = day;
        }
    
        public static DailyWeather GetDefault(DateTime day)
        {
            return new DailyWeather(day)
            {
                Temperature = new float[DIV],
                Precipitation = new float[DIV],
                WindSpeed = new float[DIV],
                WindDir = new float[DIV],
                Clouds = new float[DIV]
            };
        }
    }
}
