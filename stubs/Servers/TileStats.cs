// Stand-in for the tile statistics server (GET v1/tile-stats?tx=&ty=&zoom= and v1/tile-stats/{z}_{x}_{y}.json): counts of the tile's OSM data, as JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Serializers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using UnityEngine;

namespace MapOperator.Servers
{
    public static class TileStatsEndpoints
    {
        public const string Version = "stand-in-1";

        /// <summary>Storey height that turns building:levels into a height, and the height of a building with neither tag.</summary>
        public const float LevelHeight = 3f;

        public static void Map(WebApplication app, StandInData data)
        {
            OverpassTileSerializer converter = new OverpassTileSerializer(data.OsmMapping);
            app.MapGet("/v{version:int}/tile-stats", (int tx, int ty, int zoom, CancellationToken token) =>
                Answer(data, converter, tx, ty, zoom, token));
            app.MapGet("/v{version:int}/tile-stats/{file}", (string file, CancellationToken token) =>
            {
                // {z}_{x}_{y}.json
                string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                int[] numbers = new int[3];
                bool valid = Path.GetExtension(file) == ".json" && parts.Length == 3
                             && parts.Select((p, i) => int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out numbers[i])).All(ok => ok);
                return valid ? Answer(data, converter, numbers[1], numbers[2], numbers[0], token) : Task.FromResult(Results.NotFound());
            });
        }

        private static async Task<IResult> Answer(StandInData data, OverpassTileSerializer converter, int tx, int ty, int zoom, CancellationToken token)
        {
            if (zoom < 0 || zoom > 22 || tx < 0 || ty < 0 || tx >= 1 << zoom || ty >= 1 << zoom)
            {
                return Results.NotFound();
            }

            TileStats stats = await Count(data, converter, tx, ty, zoom, token);
            return Results.Text(JsonUtility.ToJson(stats), "application/json");
        }

        /// <summary>
        /// The statistics of the tile's data as the data-tile stand-in converts it (objects touching the tile): areas by
        /// their kind with their summed area, points and roads by their kind with their count, places, the buildings'
        /// count, footprint area and volume (square and cubic metres), and the roads that cross the tile's edge.
        /// </summary>
        public static async Task<TileStats> Count(StandInData data, OverpassTileSerializer converter, int tx, int ty, int zoom, CancellationToken token)
        {
            DataTile tile = await DataTileEndpoints.BuildTile(data, converter, tx, ty, zoom, token);
            var tmsTile = new GoogleTile(tx, ty, zoom).GetTsmCoordinate();
            MercatorGrid.GeoExtent bounds = MercatorGrid.TileBounds(tmsTile);
            MercatorGrid.GeoExtent latLonBounds = MercatorGrid.TileLatLonBounds(tmsTile);
            // Web Mercator stretches lengths by 1 / cos(latitude); areas by its square.
            double latitude = (latLonBounds.North + latLonBounds.South) / 2;
            double areaScale = Math.Pow(Math.Cos(latitude * Math.PI / 180), 2);

            OsmBuilding[] buildings = tile.Buildings ?? Array.Empty<OsmBuilding>();
            float buildingsArea = 0;
            float buildingsVolume = 0;
            foreach (OsmBuilding building in buildings)
            {
                float area = (float)(building.Geometry?.Sum(g => Area(g.Polygon) - (g.Holes?.Sum(Area) ?? 0)) * areaScale ?? 0);
                buildingsArea += area;
                buildingsVolume += area * Height(building.Tags);
            }

            OsmRoad[] roads = tile.Roads ?? Array.Empty<OsmRoad>();
            return new TileStats
            {
                landusages = (tile.Areas ?? Array.Empty<OsmArea>())
                    .GroupBy(a => Kind(a.Tags, "landuse", "natural", "leisure", "amenity", "waterway", "water"))
                    .Select(g => new TileLandusage { type = g.Key, area = (float)(g.Sum(a => (double)a.Area) * areaScale) })
                    .OrderBy(l => l.type, StringComparer.Ordinal).ToList(),
                amenities = (tile.Points ?? Array.Empty<OsmPoint>())
                    .GroupBy(p => Kind(p.Tags, "amenity", "shop", "tourism", "highway", "emergency", "natural", "railway", "man_made"))
                    .Select(g => new TileAmenity { type = g.Key, count = g.Count() })
                    .OrderBy(a => a.type, StringComparer.Ordinal).ToList(),
                roads = roads
                    .GroupBy(r => Kind(r.Tags, "highway", "railway"))
                    .Select(g => new TileAmenity { type = g.Key, count = g.Count() })
                    .OrderBy(a => a.type, StringComparer.Ordinal).ToList(),
                places = (tile.Points ?? Array.Empty<OsmPoint>())
                    .Where(p => p.Tags != null && p.Tags.ContainsKey("place"))
                    .Select(p => new TilePlace
                    {
                        name = p.Tags.TryGetValue("name", out string name) ? name : "",
                        type = p.Tags["place"],
                        zOrder = 0,
                        population = p.Tags.TryGetValue("population", out string population)
                                     && int.TryParse(population, NumberStyles.Integer, CultureInfo.InvariantCulture, out int people) ? people : 0
                    }).ToList(),
                buildings = new TileBuildings { count = buildings.Length, totalArea = buildingsArea, totalVolume = buildingsVolume },
                connections = (byte)Math.Min(255, roads.Count(r => CrossesEdge(r, bounds))),
                status = ResponseStatus.Ok,
                version = Version
            };
        }

        private static string Kind(Dictionary<string, string> tags, params string[] keys)
        {
            foreach (string key in keys)
            {
                if (tags != null && tags.TryGetValue(key, out string value))
                {
                    return value;
                }
            }

            return "other";
        }

        private static float Height(Dictionary<string, string> tags)
        {
            if (tags != null && tags.TryGetValue("height", out string height)
                             && float.TryParse(height.Replace("m", "").Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out float metres))
            {
                return metres;
            }

            if (tags != null && tags.TryGetValue("building:levels", out string levels)
                             && float.TryParse(levels, NumberStyles.Float, CultureInfo.InvariantCulture, out float count))
            {
                return count * LevelHeight;
            }

            return LevelHeight;
        }

        /// <summary>Shoelace area of the ring, in the data's (Web Mercator) square metres.</summary>
        private static double Area(OsmGeometry ring)
        {
            if (ring?.Points == null || ring.Points.Length < 3)
            {
                return 0;
            }

            double twice = 0;
            for (int i = 0; i < ring.Points.Length; i++)
            {
                var a = ring.Points[i];
                var b = ring.Points[(i + 1) % ring.Points.Length];
                twice += (double)a.Mx * b.My - (double)b.Mx * a.My;
            }

            return Math.Abs(twice) / 2;
        }

        private static bool CrossesEdge(OsmRoad road, MercatorGrid.GeoExtent bounds)
        {
            var points = road.Geometry?.SelectMany(g => g.Polygon?.Points ?? Array.Empty<GeoMetersCoordinates>()).ToList();
            if (points == null || points.Count == 0)
            {
                return false;
            }

            bool Inside(GeoMetersCoordinates p) =>
                p.Mx >= bounds.West && p.Mx <= bounds.East && p.My >= bounds.South && p.My <= bounds.North;

            return points.Any(Inside) && !points.All(Inside);
        }
    }
}
