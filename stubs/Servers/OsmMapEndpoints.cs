// Stand-in for the OSM map-data server (the OSM API's map call, GET api/0.6/map?bbox=W,S,E,N): OSM XML of the data folder cut to the box.
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace MapOperator.Servers
{
    public static class OsmMapEndpoints
    {
        public static void Map(WebApplication app, StandInData data)
        {
            app.MapGet("/api/0.6/map", (string bbox) => Answer(data, bbox));
        }

        private static IResult Answer(StandInData data, string bbox)
        {
            string[] parts = (bbox ?? "").Split(',');
            double[] box = new double[4];
            if (parts.Length != 4)
            {
                return Results.BadRequest("bbox=W,S,E,N expected");
            }

            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out box[i]))
                {
                    return Results.BadRequest("bbox=W,S,E,N expected");
                }
            }

            // Any box size is accepted here; the OSM API also answers 400 Bad Request when the box
            // exceeds its maximum area or holds more nodes than its limit.
            if (box[0] > box[2] || box[1] > box[3])
            {
                return Results.BadRequest("The bbox's west/south must not exceed its east/north");
            }

            return Results.Bytes(OsmMapData.ToBytes(data.Osm.Cut(box[0], box[1], box[2], box[3])), "text/xml; charset=utf-8");
        }
    }
}
