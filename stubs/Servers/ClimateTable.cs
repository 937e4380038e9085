// The data folder's climate table (climate.csv: one series a line, twelve monthly values) read into the data tile's climate block.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using MapOperator.Runtime.Data.Dto;

namespace MapOperator.Servers
{
    public static class ClimateTable
    {
        public static CityClimate Load(string path)
        {
            CityClimate climate = new CityClimate
            {
                Temperature = new ClimateTemperature(),
                Precipitation = new ClimatePrecipitation()
            };
            foreach (string line in File.ReadAllLines(path))
            {
                if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }

                string[] cells = line.Split(',');
                float[] values = cells.Skip(1).Select(c => float.Parse(c.Trim(), CultureInfo.InvariantCulture)).ToArray();
                if (values.Length != 12)
                {
                    throw new InvalidDataException($"{path}: {cells[0]} needs twelve monthly values");
                }

                switch (cells[0].Trim())
                {
                    case "temperature.avgMax": climate.Temperature.AvgMax = values; break;
                    case "temperature.avg": climate.Temperature.Avg = values; break;
                    case "temperature.avgMin": climate.Temperature.AvgMin = values; break;
                    case "temperature.dailyAmp": climate.Temperature.DailyAmp = values; break;
                    case "temperature.frostDays": climate.Temperature.FrostDays = values; break;
                    case "precipitation.normP": climate.Precipitation.NormP = values; break;
                    case "precipitation.wetDays": climate.Precipitation.WetDays = values; break;
                    case "windSpeed": climate.WindSpeed = values; break;
                    case "clouds": climate.Clouds = values; break;
                    default: throw new InvalidDataException($"{path}: unknown series {cells[0]}");
                }
            }

            return climate;
        }
    }
}
