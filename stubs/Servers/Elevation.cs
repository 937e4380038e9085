// Stand-in for the elevation server (GET v1/elevation?tx=&ty=&zoom= and v1/elevation/{z}_{x}_{y}.msgp): a MessagePack ElevationData sampled from the height grid in data/heights.json.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Tiles;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MapOperator.Servers
{
    public static class ElevationEndpoints
    {
        public const string Version = "stand-in-1";

        /// <summary>Samples per tile side; the first and last lie on the tile's edges, so neighbours share them.</summary>
        public const int Samples = 33;

        public static void Map(WebApplication app, string dataFolder)
        {
            HeightGrid grid = HeightGrid.Load(Path.Combine(dataFolder, "heights.json"));
            app.MapGet("/v{version:int}/elevation", (int? tx, int? ty, int? zoom) =>
                tx.HasValue && ty.HasValue && zoom.HasValue
                    ? Answer(grid, tx.Value, ty.Value, zoom.Value)
                    : Results.BadRequest("tx, ty and zoom expected"));
            app.MapGet("/v{version:int}/elevation/{file}", (string file) =>
            {
                // {z}_{x}_{y}.msgp
                string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                int[] numbers = new int[3];
                bool valid = Path.GetExtension(file) == ".msgp" && parts.Length == 3
                             && parts.Select((p, i) => int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i])).All(ok => ok);
                return valid ? Answer(grid, numbers[1], numbers[2], numbers[0]) : Results.NotFound();
            });
        }

        private static IResult Answer(HeightGrid grid, int tx, int ty, int zoom)
        {
            if (zoom < 0 || zoom > 22 || tx < 0 || ty < 0 || tx >= 1 << zoom || ty >= 1 << zoom)
            {
                return Results.NotFound();
            }

            // A tile off the height grid has no data, as any tile this server holds nothing for.
            MercatorGrid.GeoExtent bounds = MercatorGrid.TileLatLonBounds(new GoogleTile(tx, ty, zoom).GetTsmCoordinate());
            if (bounds.South >= grid.North || bounds.North <= grid.South || bounds.West >= grid.East || bounds.East <= grid.West)
            {
                return Results.NotFound();
            }

            return Results.Bytes(MessagePack.MessagePackSerializer.Serialize(Sample(grid, tx, ty, zoom)), "application/x-msgpack");
        }

        /// <summary>
        /// The tile's heights in metres: Samples rows from its north edge to its south edge, each of
        /// Samples columns from its west edge to its east edge.
        /// </summary>
        public static ElevationData Sample(HeightGrid grid, int tx, int ty, int zoom)
        {
            MercatorGrid.GeoExtent bounds = MercatorGrid.TileLatLonBounds(new GoogleTile(tx, ty, zoom).GetTsmCoordinate());
            var data = new float[Samples][];
            for (int r = 0; r < Samples; r++)
            {
                double lat = bounds.North + (bounds.South - bounds.North) * r / (Samples - 1);
                data[r] = new float[Samples];
                for (int c = 0; c < Samples; c++)
                {
                    double lon = bounds.West + (bounds.East - bounds.West) * c / (Samples - 1);
                    data[r][c] = grid.HeightAt(lat, lon);
                }
            }

            return new ElevationData { data = data, Version = Version };
        }
    }

    /// <summary>
    /// Heights in metres on a regular latitude/longitude grid (rows north to south, columns west to
    /// east), read bilinearly; places off the grid take the height of its nearest edge.
    /// </summary>
    public class HeightGrid
    {
        public double North { get; set; }
        public double South { get; set; }
        public double West { get; set; }
        public double East { get; set; }
        public float[][] Heights { get; set; }

        public static HeightGrid Load(string path)
        {
            var grid = JsonSerializer.Deserialize<HeightGrid>(File.ReadAllText(path),
                new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (grid?.Heights == null || grid.Heights.Length < 2 || grid.Heights.Any(row => row.Length != grid.Heights[0].Length) ||
                grid.Heights[0].Length < 2 || grid.North <= grid.South || grid.East <= grid.West)
            {
                throw new InvalidDataException(path + " is no height grid");
            }

            return grid;
        }

        public float HeightAt(double lat, double lon)
        {
            int rows = Heights.Length;
            int columns = Heights[0].Length;
            double row = Math.Clamp((North - lat) / (North - South), 0, 1) * (rows - 1);
            double column = Math.Clamp((lon - West) / (East - West), 0, 1) * (columns - 1);
            int r0 = Math.Min((int)row, rows - 2);
            int c0 = Math.Min((int)column, columns - 2);
            double fr = row - r0;
            double fc = column - c0;
            double top = Heights[r0][c0] + (Heights[r0][c0 + 1] - Heights[r0][c0]) * fc;
            double bottom = Heights[r0 + 1][c0] + (Heights[r0 + 1][c0 + 1] - Heights[r0 + 1][c0]) * fc;
            return (float)(top + (bottom - top) * fr);
        }
    }
}
