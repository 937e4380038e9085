// The files the stand-in servers compute their answers from: the data folder's OSM map data and climate table, and the settings' OSM mapping.
using System.IO;
using System.Linq;
using System.Reflection;
using MapOperator.Runtime.Data.Dto;

namespace MapOperator.Servers
{
    public class StandInData
    {
        public OsmMapData Osm { get; private set; }

        /// <summary>The OSM mapping JSON shipped with the program's settings (src/Settings/OsmMapping.json).</summary>
        public string OsmMapping { get; private set; }

        public CityClimate Climate { get; private set; }

        public static StandInData Load(string dataFolder)
        {
            if (!Directory.Exists(dataFolder))
            {
                throw new DirectoryNotFoundException("Stand-in data folder not found: " + dataFolder);
            }

            using Stream mapping = Assembly.GetExecutingAssembly().GetManifestResourceStream("OsmMapping.json");
            using StreamReader reader = new StreamReader(mapping);
            return new StandInData
            {
                Osm = OsmMapData.Load(Directory.GetFiles(dataFolder, "*.osm").OrderBy(f => f)),
                OsmMapping = reader.ReadToEnd(),
                Climate = ClimateTable.Load(Path.Combine(dataFolder, "climate.csv"))
            };
        }
    }
}
