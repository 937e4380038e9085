/*
 * Tests map data loading for the town grid's four tiles from an OSM server and from a data-tile
 * server, which can serve its tiles in either request form. Each loaded tile is compared with an
 * expectation computed straight from `town.osm`. `Expected` selects the ways, relations and tagged
 * nodes that touch a tile's lat/lon box, and `KindOf` sorts them into the tile's lists. `Describe`
 * turns objects from either side into sorted "id tags" strings so the two can be compared. Further
 * tests cover reloading from the provider cache and from MessagePack and JSON files, and the
 * rejection of responses that make no tile. Others cover failover to the next server and hash-set
 * equality of geometries.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.Exceptions;
using MapOperator.Runtime.Providers.IO;
using MapOperator.Runtime.ResultHandlers;
using MapOperator.Runtime.Serializers;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    /// <summary>Data tiles over the OSM and the data-tile stand-ins, kept on disk, and server failover.</summary>
    public class DataTilesTests
    {
        /// <summary>
        /// Parsed once for the class; `Expected` reads the element tree for every tile and kind.
        /// </summary>
        private static readonly XElement Town = XDocument.Load(Path.Combine(StandInServers.DataFolder, "town.osm")).Root;

        [Fact]
        public void LoadsEachTownTileFromTheOsmServer()
        {
            using StandInServers servers = StandInServers.Start();
            OverpassTileProviderConfig config = StandInServers.Settings().Get<OverpassTileProviderConfig>();
            // A fresh cache makes the tiles come from the server and not from an earlier test's
            // files.
            StandInServers.UseFreshCache(config);

            // `false` skips the building-relation and climate checks, which only the data-tile
            // server's tiles are expected to pass.
            AssertTownTiles(Load(servers.LoadServersConfig(), config), false);
        }

        [Fact]
        public void LoadsEachTownTileFromTheDataTileServerInBothRequestForms()
        {
            using StandInServers servers = StandInServers.Start();
            // Runs the full load once per request form, each time with only that form's generate
            // servers kept.
            foreach (RequestType form in new[] { RequestType.Parameters, RequestType.Directory })
            {
                ServersConfig serversConfig = servers.LoadServersConfig();
                serversConfig.GenerateServers = serversConfig.GenerateServers.Where(s => s.RequestType == form).ToList();

                // Each form gets its own fresh cache, otherwise the second pass would read the
                // first pass's tiles back.
                AssertTownTiles(Load(serversConfig, FreshDataTileConfig()), true);
            }
        }

        [Fact]
        public void KeptTilesLoadBackTheSameFromTheProviderCacheAndFromMessagePackAndJsonFiles()
        {
            using StandInServers servers = StandInServers.Start();
            DataTileProviderConfig config = FreshDataTileConfig();
            MapData downloaded = Load(servers.LoadServersConfig(), config);

            // The provider cached what it downloaded, so with every server down the tiles come from its cache.
            AssertSameTiles(downloaded, Load(AllServersDown(), config));
            foreach (SerializerType type in new[] { SerializerType.MessagePack, SerializerType.Json })
            {
                // Each serializer writes into its own new folder, so one format never reads files
                // written by the other.
                CacheParameters cache = new CacheParameters(StandInServers.NewFolder(), "town_", type.ToString());
                // With an already cancelled token, `Save` returns false. The second call with no
                // cancellation must then succeed.
                Assert.False(StandInServers.RunInPlayerLoop(() => downloaded.Save(cache, type, new CancellationToken(true))));
                Assert.True(StandInServers.RunInPlayerLoop(() => downloaded.Save(cache, type, CancellationToken.None)));

                // No dispatcher is given, so this `MapData` can only load from the saved files.
                MapData loaded = new MapData(null);
                Assert.True(StandInServers.RunInPlayerLoop(() => loaded.Load(StandInServers.TownGrid(), cache, type, CancellationToken.None)));
                AssertSameTiles(downloaded, loaded);
            }

            // A cancelled cache write leaves no file that would block the next write.
            string path = Path.Combine(StandInServers.NewFolder(), "tile");
            // The first write is cancelled before it starts. The second must still be able to
            // write and leave exactly the given bytes.
            StandInServers.RunInPlayerLoop(() => FileWriter.WriteFileAsync(path, new byte[] { 1, 2 }, new CancellationToken(true)));
            StandInServers.RunInPlayerLoop(() => FileWriter.WriteFileAsync(path, new byte[] { 1, 2 }, CancellationToken.None));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(path));
        }

        [Fact]
        public void ResponsesThatMakeNoTileFailValidationAndObjectsKeepToTheirKind()
        {
            DataTileResultHandler handler = new DataTileResultHandler(StandInServers.TownStartTile, new TileProviderParameters(FreshDataTileConfig()));
            // A body of JSON `null` yields no tile, so the handler returns null instead of a tile.
            Assert.Null(StandInServers.RunInPlayerLoop(() => handler.ProcessURLResponse(new URLResponse(Encoding.UTF8.GetBytes("null"), 200), CancellationToken.None)));

            // Node 1 is a bench and way 1 a building: ids of nodes and ways are counted apart.
            string osm = "<osm version='0.6'><node id='1' lat='52' lon='13'><tag k='amenity' v='bench'/></node><node id='2' lat='52.001' lon='13'/>"
                + "<node id='3' lat='52.001' lon='13.001'/><way id='1'><nd ref='1'/><nd ref='2'/><nd ref='3'/><nd ref='1'/><tag k='building' v='yes'/></way></osm>";
            // The OSM provider's serializer parses the XML into a data tile.
            DataTile tile = StandInServers.RunInPlayerLoop(() =>
                StandInServers.Settings().Get<OverpassTileProviderConfig>().TileSerializer.Deserialize(Encoding.UTF8.GetBytes(osm), CancellationToken.None));
            // The node's id equals its OSM id, so `Describe` adds no prefix. The bench is the only
            // tagged node; the untagged corner nodes 2 and 3 do not appear among the points.
            Assert.Equal("1 amenity=bench", Describe(tile.Points).Single());
            Assert.Equal("1 building=yes", Describe(tile.Buildings).Single());
        }

        [Fact]
        public void GoesToTheNextServerWhenOneIsDownAndFailsWhenAllAreDown()
        {
            using StandInServers servers = StandInServers.Start();
            // A URL with nothing listening on it, so requests to it fail.
            string down = StandInServers.UnusedUrl();
            List<string> warnings = new List<string>();
            Application.LogCallback log = (message, stack, type) =>
            {
                lock (warnings) warnings.Add(message);
            };
            // Collects log messages so the failover warning can be checked. The handler is removed
            // in `finally` so it cannot outlive the test.
            Application.logMessageReceived += log;
            try
            {
                ServersConfig firstDown = servers.LoadServersConfig();
                // Only the storage servers are replaced by the unreachable one. The generate
                // servers still answer, so all four tiles load and a warning names the down URL.
                firstDown.StorageServers = new List<ServerSpecification> { new ServerSpecification { Url = down, RequestType = RequestType.Parameters } };
                Assert.Equal(4, Load(firstDown, FreshDataTileConfig()).DataTiles.Count);
                Assert.Contains(warnings, w => w.StartsWith("Failed to download data from: " + down));
            }
            finally
            {
                Application.logMessageReceived -= log;
            }

            MapData mapData = new MapData(new RequestsDispatcher(AllServersDown()));
            Assert.Throws<FailedToDownloadException>(() => StandInServers.RunInPlayerLoop(() =>
                mapData.Load(StandInServers.TownGrid(), FreshDataTileConfig(), CancellationToken.None)));
            // A failed load leaves no partial tiles behind.
            Assert.Empty(mapData.DataTiles);

            // A server that answers with an empty body is left like one that is down.
            WebApplication blank = WebApplication.Create();
            blank.Urls.Add("http://127.0.0.1:0");
            blank.MapGet("/{**path}", () => "");
            Task.Run(() => blank.StartAsync()).GetAwaiter().GetResult();
            try
            {
                ServersConfig blankAndDown = AllServersDown();
                // `Urls` holds the address actually bound once the app has started. Only the first
                // generate server points here; the second stays unreachable, so the load must
                // still fail.
                blankAndDown.GenerateServers[0].Url = blank.Urls.First() + "/";
                Assert.Throws<FailedToDownloadException>(() => StandInServers.RunInPlayerLoop(() =>
                    new MapData(new RequestsDispatcher(blankAndDown)).Load(StandInServers.TownGrid(), FreshDataTileConfig(), CancellationToken.None)));
            }
            finally
            {
                Task.Run(() => blank.DisposeAsync().AsTask()).GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void AGeometryAndAPolygonEqualToAnotherAreOneKeyInAHashSet()
        {
            var ring = new OsmGeometry { Points = new[] { new GeoMetersCoordinates(0, 0), new GeoMetersCoordinates(10, 0), new GeoMetersCoordinates(0, 10) } };
            // The hole is a clone of the outer ring.
            var polygon = new OsmPolygon { Polygon = ring, Holes = new[] { (OsmGeometry)ring.Clone() } };

            // A clone must equal its source and hash the same, so the set keeps one entry. The
            // same applies to the polygon, which holds a cloned hole.
            Assert.Single(new HashSet<OsmGeometry> { ring, (OsmGeometry)ring.Clone() });
            Assert.Single(new HashSet<OsmPolygon> { polygon, (OsmPolygon)polygon.Clone() });
        }

        private static ServersConfig AllServersDown()
        {
            // Only generate servers are set, both on unreachable URLs, one per request form.
            ServersConfig config = ScriptableObject.CreateInstance<ServersConfig>();
            config.GenerateServers = new List<ServerSpecification>
            {
                new ServerSpecification { Url = StandInServers.UnusedUrl(), RequestType = RequestType.Parameters },
                new ServerSpecification { Url = StandInServers.UnusedUrl(), RequestType = RequestType.Directory }
            };
            return config;
        }

        private static void AssertSameTiles(MapData expected, MapData actual)
        {
            // Keys are ordered by their string form, so the comparison ignores dictionary order.
            Assert.Equal(expected.DataTiles.Keys.OrderBy(k => k.ToString()), actual.DataTiles.Keys.OrderBy(k => k.ToString()));
            foreach (KeyValuePair<GoogleGeoTileCoordinate, DataTile> tile in expected.DataTiles)
            {
                // Tiles are compared by their MessagePack bytes, so any difference in a serialized
                // field fails the test.
                Assert.Equal(MessagePack.MessagePackSerializer.Serialize(tile.Value), MessagePack.MessagePackSerializer.Serialize(actual.DataTiles[tile.Key]));
            }
        }

        private static DataTileProviderConfig FreshDataTileConfig()
        {
            DataTileProviderConfig config = StandInServers.Settings().Get<DataTileProviderConfig>();
            StandInServers.UseFreshCache(config);
            return config;
        }

        private static MapData Load(ServersConfig serversConfig, TileProviderConfig config)
        {
            MapData mapData = new MapData(new RequestsDispatcher(serversConfig));
            StandInServers.RunInPlayerLoop(() => mapData.Load(StandInServers.TownGrid(), config, CancellationToken.None));
            return mapData;
        }

        /// <summary>
        /// Each grid tile holds, by kind, the objects of the town file that have a node in the tile (tagged nodes also when a way
        /// in the tile has them), with their ids and tags.
        /// </summary>
        private static void AssertTownTiles(MapData mapData, bool fromDataTileServer)
        {
            // The town grid has four tiles, and each must be present.
            Assert.Equal(4, mapData.DataTiles.Count);
            foreach (UnityTile unityTile in StandInServers.TownGrid())
            {
                DataTile tile = mapData.DataTiles[unityTile.GetGoogleCoordinate()];
                Assert.Equal(Expected(unityTile.GoogleTile, "buildings"), Describe(tile.Buildings));
                Assert.Equal(Expected(unityTile.GoogleTile, "roads"), Describe(tile.Roads));
                Assert.Equal(Expected(unityTile.GoogleTile, "areas"), Describe(tile.Areas));
                Assert.Equal(Expected(unityTile.GoogleTile, "ways"), Describe(tile.Ways));
                Assert.Equal(Expected(unityTile.GoogleTile, "points"), Describe(tile.Points));
                if (fromDataTileServer)
                {
                    // Each relation is described as "id tags" followed by its members as
                    // "ref:role" pairs. `Expected` builds the same form from the XML.
                    Assert.Equal(Expected(unityTile.GoogleTile, "building relations"),
                        tile.BuildingRelations.Select(r => Describe(r.OsmId, r.Tags) + " " + string.Join(",", r.Members.Select(m => m.OsmId + ":" + m.Role))).OrderBy(s => s));
                    // Data-tile server tiles also carry twelve average temperatures.
                    Assert.Equal(12, tile.Climate.Temperature.Avg.Length);
                }
            }
        }

        /// <summary>
        /// Prefixes "ID/" when the internal ID differs from the OSM id: ID 5 with OSM id 7 and tag
        /// a=b gives "5/7 a=b". Sorting makes the comparison independent of order.
        /// </summary>
        private static IEnumerable<string> Describe(IEnumerable<OsmObject> objects) =>
            objects.Select(o => (o.ID == o.OsmId ? "" : o.ID + "/") + Describe(o.OsmId, o.Tags)).OrderBy(s => s);

        /// <summary>
        /// Tags are sorted by key with ordinal comparison and joined with ";". Id 1 with tags
        /// name=X and amenity=bench gives "1 amenity=bench;name=X".
        /// </summary>
        private static string Describe(long id, Dictionary<string, string> tags) =>
            id + " " + string.Join(";", tags.OrderBy(t => t.Key, System.StringComparer.Ordinal).Select(t => t.Key + "=" + t.Value));

        private static IEnumerable<string> Expected(GoogleTile tile, string kind)
        {
            // The bounds are inclusive on all four edges, so a node lying on a shared edge counts
            // for both tiles.
            MercatorGrid.GeoExtent box = MercatorGrid.TileLatLonBounds(tile.GetTsmCoordinate());
            Dictionary<long, XElement> nodes = Town.Elements("node").ToDictionary(Id);
            bool Inside(long node)
            {
                double lat = Number(nodes[node], "lat"), lon = Number(nodes[node], "lon");
                return lat >= box.South && lat <= box.North && lon >= box.West && lon <= box.East;
            }

            // Ways with at least one node inside the tile.
            HashSet<long> ways = Town.Elements("way").Where(w => w.Elements("nd").Any(nd => Inside((long)Number(nd, "ref")))).Select(Id).ToHashSet();
            // Points are tagged nodes inside the tile, or on a way that touches it. Every other
            // kind starts from those ways plus the relations that have a member way among them or
            // a member node inside the tile.
            IEnumerable<XElement> touching = kind == "points"
                ? nodes.Values.Where(n => n.Elements("tag").Any() && (Inside(Id(n)) || Town.Elements("way").Any(w => ways.Contains(Id(w))
                    && w.Elements("nd").Any(nd => (long)Number(nd, "ref") == Id(n)))))
                : Town.Elements("way").Where(w => ways.Contains(Id(w))).Concat(Town.Elements("relation").Where(r => r.Elements("member").Any(m =>
                    (string)m.Attribute("type") == "way" ? ways.Contains((long)Number(m, "ref")) : Inside((long)Number(m, "ref")))));
            // Points need no kind check. Elements are filtered by `KindOf`, and relations get
            // their member list appended.
            return touching.Where(e => kind == "points" || KindOf(e) == kind)
                .Select(e => Describe(Id(e), Tags(e)) + (kind == "building relations"
                    ? " " + string.Join(",", e.Elements("member").Select(m => (string)m.Attribute("ref") + ":" + (string)m.Attribute("role")))
                    : ""))
                .OrderBy(s => s);
        }

        /// <summary>
        /// The first matching rule wins: a way tagged both building and highway counts as a
        /// building. Elements matching no rule return null and never appear in any kind.
        /// </summary>
        private static string KindOf(XElement element)
        {
            Dictionary<string, string> tags = Tags(element);
            if (element.Name == "relation" && tags.GetValueOrDefault("type") == "building") return "building relations";
            if (tags.ContainsKey("building") || tags.ContainsKey("building:part")) return "buildings";
            if (tags.ContainsKey("highway") || tags.ContainsKey("railway")) return "roads";
            if (tags.ContainsKey("barrier")) return "ways";
            if (tags.ContainsKey("landuse") || tags.ContainsKey("natural") || tags.ContainsKey("leisure")) return "areas";
            return null;
        }

        private static long Id(XElement element) => (long)Number(element, "id");

        /// <summary>
        /// Parsing in invariant culture keeps the dot decimal separator used in the file.
        /// </summary>
        private static double Number(XElement element, string attribute) => double.Parse((string)element.Attribute(attribute), CultureInfo.InvariantCulture);

        private static Dictionary<string, string> Tags(XElement element) =>
            element.Elements("tag").ToDictionary(t => (string)t.Attribute("k"), t => (string)t.Attribute("v"));
    }
}
