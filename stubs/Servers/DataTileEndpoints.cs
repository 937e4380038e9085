// Stand-in for the data-tile server (GET v1/data?tx=&ty=&zoom= and v1/data/{z}_{x}_{y}.msgp): a MessagePack DataTile built from the OSM data.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Serializers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MapOperator.Servers
{
    public static class DataTileEndpoints
    {
        public const string Version = "stand-in-1";

        public static void Map(WebApplication app, StandInData data)
        {
            OverpassTileSerializer converter = new OverpassTileSerializer(data.OsmMapping);
            app.MapGet("/v{version:int}/data", (int tx, int ty, int zoom, CancellationToken token) =>
                Answer(data, converter, tx, ty, zoom, token));
            app.MapGet("/v{version:int}/data/{file}", (string file, CancellationToken token) =>
            {
                // {z}_{x}_{y}.msgp
                string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                int[] numbers = new int[3];
                bool valid = Path.GetExtension(file) == ".msgp" && parts.Length == 3
                             && parts.Select((p, i) => int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i])).All(ok => ok);
                return valid ? Answer(data, converter, numbers[1], numbers[2], numbers[0], token) : Task.FromResult(Results.NotFound());
            });
        }

        /// <summary>The tile's OSM data converted by the program's own serializer and converter, plus building relations and climate.</summary>
        public static async Task<DataTile> BuildTile(StandInData data, OverpassTileSerializer converter, int tx, int ty, int zoom, CancellationToken token)
        {
            MercatorGrid.GeoExtent bounds = MercatorGrid.TileLatLonBounds(new GoogleTile(tx, ty, zoom).GetTsmCoordinate());
            XDocument osm = data.Osm.Cut(bounds.West, bounds.South, bounds.East, bounds.North);
            DataTile tile = await converter.Deserialize(OsmMapData.ToBytes(osm), token);
            tile.BuildingRelations = osm.Root.Elements("relation")
                .Where(r => OsmMapData.Tags(r).TryGetValue("type", out string type) && type == "building")
                .Select(r => new OsmRelation
                {
                    OsmId = OsmMapData.Id(r),
                    Tags = OsmMapData.Tags(r),
                    Members = OsmMapData.Members(r).Select(m => new OsmRelationMember { OsmId = m.id, Role = m.role }).ToArray()
                })
                .ToArray();
            tile.Climate = data.Climate;
            tile.Version = Version;
            return tile;
        }

        private static async Task<IResult> Answer(StandInData data, OverpassTileSerializer converter, int tx, int ty, int zoom, CancellationToken token)
        {
            if (zoom < 0 || zoom > 22 || tx < 0 || ty < 0 || tx >= 1 << zoom || ty >= 1 << zoom)
            {
                return Results.NotFound();
            }

            DataTile tile = await BuildTile(data, converter, tx, ty, zoom, token);

            // Written with the program's own MessagePack serializer, which writes to a file.
            string path = Path.GetTempFileName();
            try
            {
                await new MessagePackDataTileSerializer().Serialize(tile, path, token);
                return Results.Bytes(await File.ReadAllBytesAsync(path, token), "application/x-msgpack");
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
