/*
 * Tests editing of loaded map data, per-tile edit overlays, and the sample map's save and load
 * modes. Most tests build a new MapData through LoadTown, which reads the town grid's data tiles
 * from StandInServers. They then check that MapDataEditor holds its adds, moves and removals apart
 * from the tiles until GetMapData writes them in. They also check that an EditedMapData overlay,
 * saved as JSON under one cache folder, is read back by a second instance and merged into the
 * tiles. The last two tests run the sample map once in save mode and again in load mode, with
 * config folders rewritten by Generate, and compare positions on the ground plane through Flat.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MapOperator.Example;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapEditor;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Serializers;
using MapOperator.Samples;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    /// <summary>Editing loaded map data, per-tile edit overlays, and save and load modes.</summary>
    public class MapEditorTests
    {
        [Fact]
        public void EditorAddsAPointWithAFreshIdRemovesABuildingAndWritesBoth()
        {
            // Each call builds its own MapData, so edits made in one test never show up in
            // another.
            MapData mapData = LoadTown();
            // The smallest ID over every kind of object in all tiles. A new object must get an ID
            // below it, so it cannot clash with any loaded object.
            long lowestId = mapData.DataTiles.Values.SelectMany(Objects).Min(o => o.ID);
            // The first tile that holds at least one building, so there is a building to remove.
            GoogleGeoTileCoordinate coordinate = mapData.DataTiles.First(t => t.Value.Buildings.Length > 0).Key;
            OsmBuilding building = mapData.DataTiles[coordinate].Buildings[0];
            var lamp = new OsmPoint { Point = Centre(coordinate), Tags = new Dictionary<string, string> { { "highway", "street_lamp" } } };

            // The editor only stages the add and the removal. The tile arrays stay as loaded until
            // GetMapData, which the assert on the tile's points below checks.
            var editor = new MapDataEditor(mapData);
            Assert.True(editor.Add(coordinate, lamp));
            editor.Remove(building);

            // The lamp started with the default ID 0. Add gave it a fresh ID below every loaded
            // one, and TryGet finds it by that ID.
            Assert.True(lamp.ID < lowestId);
            Assert.True(editor.TryGet(lamp.ID, out OsmPoint found));
            Assert.Same(lamp, found);
            Assert.False(editor.TryGet(building.ID, out OsmBuilding _));
            Assert.DoesNotContain(mapData.DataTiles[coordinate].Points, p => ReferenceEquals(p, lamp));

            // GetMapData writes the staged edits into the same MapData instance and returns it.
            // After that the lamp is in its tile and in the merged tile set, and the building is
            // gone from every tile.
            Assert.Same(mapData, editor.GetMapData());
            Assert.Contains(mapData.DataTiles[coordinate].Points, p => ReferenceEquals(p, lamp));
            Assert.DoesNotContain(mapData.DataTiles.Values.SelectMany(t => t.Buildings), b => b.ID == building.ID);
            Assert.Contains(mapData.GetDataTileSet().Points, p => ReferenceEquals(p, lamp));
        }

        [Fact]
        public void EditorMovesAnOsmObjectToAnotherTileWithItsIdAndRefusesUnloadedTilesAndRepeats()
        {
            MapData mapData = LoadTown();
            GoogleGeoTileCoordinate from = mapData.DataTiles.First(t => t.Value.Points.Length > 0).Key;
            OsmPoint point = mapData.DataTiles[from].Points[0];
            // The first tile whose points do not include this one becomes the move target.
            GoogleGeoTileCoordinate to = mapData.DataTiles.First(t => t.Value.Points.All(p => p.ID != point.ID)).Key;
            long id = point.ID;
            var editor = new MapDataEditor(mapData);

            var outside = new OsmPoint { Point = point.Point, Tags = new Dictionary<string, string>() };
            // Ten columns east of the source tile is not a loaded tile, so Add refuses. The
            // refused object keeps ID 0: no ID is handed out on failure.
            Assert.False(editor.Add(new GoogleGeoTileCoordinate(from.Tx + 10, from.Ty, from.Zoom), outside));
            Assert.Equal(0, outside.ID);

            // Adding an object that is already loaded counts as a move. The object keeps its ID,
            // and adding it again to the same tile is refused.
            Assert.True(editor.Add(to, point));
            Assert.False(editor.Add(to, point));
            // The returned MapData is not needed; the call only commits the move into mapData.
            editor.GetMapData();

            Assert.Equal(id, point.ID);
            Assert.Contains(mapData.DataTiles[to].Points, p => ReferenceEquals(p, point));
            Assert.DoesNotContain(mapData.DataTiles[from].Points, p => p.ID == id);
        }

        [Fact]
        public void OverlayWrittenAsJsonMovesAPointAndAddsANewOneToTheLoadedTiles()
        {
            MapData mapData = LoadTown();
            long lowestId = mapData.DataTiles.Values.SelectMany(Objects).Min(o => o.ID);
            GoogleGeoTileCoordinate coordinate = mapData.DataTiles.First(t => t.Value.Points.Length > 0).Key;
            OsmPoint point = mapData.DataTiles[coordinate].Points[0];
            // A copy of the point's tags taken before any edit. It is used later to show that the
            // overlay merges tags instead of replacing them.
            Dictionary<string, string> tags = new Dictionary<string, string>(point.Tags);
            GoogleGeoTileCoordinate other = mapData.DataTiles.First(t => t.Value.Points.All(p => p.ID != point.ID)).Key;
            // Both EditedMapData instances below share this config, so the second one reads
            // exactly what the first one saved.
            CacheConfig cache = OverlayCache();

            var edits = new EditedMapData(new CacheParameters(cache));
            // The edit carries the loaded point's ID and OsmId so it can be matched to that point.
            // It gives only a new position and one extra tag.
            var moved = new OsmPoint { ID = point.ID, OsmId = point.OsmId, Point = Centre(coordinate), Tags = new Dictionary<string, string> { { "edited", "yes" } } };
            // The new point's id in the overlay is stale: in this map it belongs to the point above.
            var added = new OsmPoint { ID = point.ID, Point = Centre(other), Tags = new Dictionary<string, string> { { "highway", "street_lamp" } } };
            // Both edits are filed under coordinate, although added lies at the centre of other.
            // The asserts expect added to end up in other's tile, and only there.
            edits.Add(coordinate, moved);
            edits.Add(coordinate, added);
            // Writes the overlay for coordinate to the file that GetPath names, which the next
            // assert checks exists.
            edits.SaveData();
            Assert.True(File.Exists(edits.GetPath(coordinate)));

            // A new instance reads the saved overlay, and ApplyTo changes mapData in place and
            // returns it.
            Assert.Same(mapData, new EditedMapData(new CacheParameters(cache)).ApplyTo(mapData));

            // The loaded point object itself was updated, not replaced. It is still in its tile,
            // it now stands at the centre, it has "edited" = "yes", and it keeps every one of its
            // old tags.
            Assert.Contains(mapData.DataTiles[coordinate].Points, p => ReferenceEquals(p, point));
            Assert.Equal(Centre(coordinate), point.Point);
            Assert.Equal("yes", point.Tags["edited"]);
            Assert.All(tags, tag => Assert.Equal(tag.Value, point.Tags[tag.Key]));
            // Because its ID is already taken, added is inserted as a new object rather than
            // merged. It gets OsmId 0 and a fresh ID below all loaded IDs. The assert after next
            // checks that no other tile received a copy.
            OsmPoint newPoint = Assert.Single(mapData.DataTiles[other].Points, p => p.Point.Equals(Centre(other)));
            Assert.Equal("street_lamp", newPoint.Tags["highway"]);
            Assert.Equal(0, newPoint.OsmId);
            Assert.True(newPoint.ID < lowestId);
            Assert.Single(mapData.DataTiles.Values.SelectMany(t => t.Points), p => p.Point.Equals(Centre(other)));
        }

        [Fact]
        public void OverlayFileKeepsEachKindOfObjectAndItsTileAcrossSavesAndIsDeletedWhenEmpty()
        {
            MapData mapData = LoadTown();
            // The first tile of the town grid. The edited objects do not have to exist in the
            // loaded data.
            GoogleGeoTileCoordinate coordinate = StandInServers.TownGrid().First().GetGoogleCoordinate();
            CacheConfig cache = OverlayCache();
            var edits = new EditedMapData(new CacheParameters(cache));
            // There is one object of each of four kinds. Three are identified by OsmId with ID 0.
            // The fence is identified by a negative ID with OsmId 0, so lookups are tested by
            // either key.
            OsmObject[] objects =
            {
                new OsmRoad { OsmId = 1, Tags = new Dictionary<string, string> { { "surface", "gravel" } } },
                new OsmBuilding { OsmId = 2, Tags = new Dictionary<string, string> { { "building", "yes" } } },
                new OsmArea { OsmId = 3, Tags = new Dictionary<string, string> { { "landuse", "grass" } } },
                new OsmWay { ID = -5, Tags = new Dictionary<string, string> { { "barrier", "fence" } } },
            };
            foreach (OsmObject osmObject in objects)
            {
                edits.Add(coordinate, osmObject);
            }

            edits.SaveData();
            var loaded = new EditedMapData(new CacheParameters(cache));
            // LoadData reads the saved file for the tiles of mapData's grid.
            loaded.LoadData(mapData.TileGrid);
            foreach (OsmObject osmObject in objects)
            {
                // Lookup takes both OsmId and ID. The copy must come back as the same runtime type
                // with equal tags, so the JSON keeps each object's concrete type.
                Assert.True(loaded.TryGetEditedData(coordinate, osmObject.OsmId, osmObject.ID, out OsmObject copy));
                Assert.IsType(osmObject.GetType(), copy);
                Assert.Equal(osmObject.Tags, copy.Tags);
            }

            // The reloaded overlay saves to the file it came from: removing all but one edit leaves one there.
            foreach (OsmObject osmObject in objects.Skip(1))
            {
                // Removes the building, area and fence edits from the reloaded overlay, leaving
                // only the road.
                loaded.Remove(coordinate, osmObject);
            }

            loaded.SaveData();
            var again = new EditedMapData(new CacheParameters(cache));
            again.LoadData(mapData.TileGrid);
            // After the second save, the road is still found by OsmId 1 and ID 0, and the building
            // is gone.
            Assert.True(again.TryGetEditedData(coordinate, 1, 0, out OsmObject road));
            Assert.IsType<OsmRoad>(road);
            Assert.False(again.TryGetEditedData(coordinate, 2, 0, out _));

            // Removing the tile's last edit and saving deletes the file instead of leaving an
            // empty one.
            again.Remove(coordinate, road);
            again.SaveData();
            Assert.False(File.Exists(again.GetPath(coordinate)));
        }

        [Fact]
        public void OverlayFileNamingATypeOutsideTheMapObjectsIsRefused()
        {
            // The file is written straight by EditedTileData, outside any cache config.
            string path = Path.Combine(StandInServers.NewFolder(), "edits.json");
            var data = new EditedTileData(new GoogleGeoTileCoordinate(1, 2, 14));
            // OtherObject is an OsmObject subtype declared inside this test class.
            data.Add(new OtherObject { ID = -1, Tags = new Dictionary<string, string>() });
            data.Save(path);

            // Save accepted the object, but Load rejects the type name it wrote and throws
            // Newtonsoft's JsonSerializationException.
            Assert.Throws<Newtonsoft.Json.JsonSerializationException>(() => EditedTileData.Load(path));
        }

        /// <summary>
        /// A subtype with no members of its own, so it can be written but must not be loaded.
        /// </summary>
        private class OtherObject : OsmObject
        {
        }

        [Fact]
        public void WayEditWithoutGeometryKeepsTheLoadedGeometryAndMergesItsTags()
        {
            MapData mapData = LoadTown();
            KeyValuePair<GoogleGeoTileCoordinate, DataTile> tile = mapData.DataTiles.First(t => t.Value.Roads.Length > 0);
            OsmRoad road = tile.Value.Roads[0];
            OsmPolygon[] geometry = road.Geometry;
            Dictionary<string, string> tags = new Dictionary<string, string>(road.Tags);
            CacheConfig cache = OverlayCache();
            var edits = new EditedMapData(new CacheParameters(cache));
            // The edit matches the loaded road by ID and OsmId but has no Geometry. Applying it
            // must keep the loaded geometry array as the same reference and overwrite only
            // "surface", leaving the other tags as they were.
            edits.Add(tile.Key, new OsmRoad { ID = road.ID, OsmId = road.OsmId, Tags = new Dictionary<string, string> { { "surface", "cobblestone" } } });
            edits.SaveData();

            new EditedMapData(new CacheParameters(cache)).ApplyTo(mapData);

            Assert.Same(geometry, road.Geometry);
            Assert.Equal("cobblestone", road.Tags["surface"]);
            Assert.All(tags.Where(t => t.Key != "surface"), tag => Assert.Equal(tag.Value, road.Tags[tag.Key]));
        }

        [Fact]
        public void SaveModeWritesTheGeneratedLampsAndVehiclesAsPointsAndLoadModePlacesThemThere()
        {
            using StandInServers servers = StandInServers.Start();
            // The folder that save mode writes data tiles into. The overlay folder passed with it
            // is new and empty.
            string saved = StandInServers.NewFolder();
            SampleMap save = Generate(servers, saved, StandInServers.NewFolder(), saveMode: true);
            IPositionMapper mapper = save.Generator.GetInstance<IPositionMapper>();
            List<Transform> savedLamps = Children<StreetLight>(save);
            List<Transform> savedVehicles = Children<Vehicle>(save);

            // This MapData gets no requests dispatcher. Load reads the tiles from the folder that
            // save mode wrote, using MessagePack.
            MapData stored = new MapData(null);
            Assert.True(StandInServers.RunInPlayerLoop(() => stored.Load(save.Generator.GetInstance<TileGrid>(), SavedCache(saved), SerializerType.MessagePack, CancellationToken.None)));
            List<OsmPoint> points = stored.GetDataTileSet().Points.ToList();
            // Lamps with OsmId 0 did not come from OSM, so they were generated. Vehicles are the
            // points tagged custom = vehicle.
            List<OsmPoint> generatedLamps = points.Where(p => p.OsmId == 0 && p.Tags.GetValueOrDefault("highway") == "street_lamp").ToList();
            List<OsmPoint> storedVehicles = points.Where(p => p.Tags.GetValueOrDefault("custom") == "vehicle").ToList();
            Assert.NotEmpty(generatedLamps);
            // Every lamp in the scene, whether from OSM or generated, is stored as a point tagged
            // highway = street_lamp.
            Assert.Equal(savedLamps.Count, points.Count(p => p.Tags.GetValueOrDefault("highway") == "street_lamp"));
            Assert.NotEmpty(storedVehicles);
            Assert.Equal(savedVehicles.Count, storedVehicles.Count);
            // The "prefab" tag records which prefab made each stored object.
            Assert.All(storedVehicles.Concat(generatedLamps), p => Assert.Contains(p.Tags["prefab"], new[] { "StreetLampPrefab", "CarPrefab", "VanPrefab" }));
            // Each created lamp carries, for the editor, the point it was made from.
            Assert.All(savedLamps, lamp =>
            {
                OsmPoint point = Assert.IsType<OsmPoint>(lamp.GetComponent<MapObjectDataProvider>().Data.OsmObject);
                // Each lamp stands within 0.2 m, measured on the ground, of its source point
                // mapped into Unity space.
                Assert.True(Flat(lamp.position, mapper.ToUnitySpace(point.Point)) < 0.2f);
            });

            // A second run in load mode reads the same saved folder, with a new empty overlay
            // folder.
            SampleMap load = Generate(servers, saved, StandInServers.NewFolder(), loadMode: true);

            List<Transform> loadedLamps = Children<StreetLight>(load);
            List<Transform> loadedVehicles = Children<Vehicle>(load);
            AssertPlacedAt(loadedLamps, points.Where(p => p.Tags.GetValueOrDefault("highway") == "street_lamp"), mapper);
            AssertPlacedAt(loadedVehicles, storedVehicles, mapper);
            // Saved objects stand at the points they are stored as (floats, in steps of up to half a meter here).
            Assert.All(loadedVehicles, v => Assert.Contains(savedVehicles, s => Flat(s.position, v.position) < 0.001f
                && Mathf.Abs(Mathf.DeltaAngle(s.eulerAngles.y, v.eulerAngles.y)) < 0.01f));
            Assert.All(loadedLamps, l => Assert.Contains(savedLamps, s => Flat(s.position, l.position) < 0.001f));
        }

        [Fact]
        public void AnOverlayThatMovesAStoredLampAndAddsOneChangesTheNextLoadModeRun()
        {
            using StandInServers servers = StandInServers.Start();
            string saved = StandInServers.NewFolder();
            string overlays = StandInServers.NewFolder();
            SampleMap save = Generate(servers, saved, overlays, saveMode: true);
            IPositionMapper mapper = save.Generator.GetInstance<IPositionMapper>();
            MapData stored = new MapData(null);
            Assert.True(StandInServers.RunInPlayerLoop(() => stored.Load(save.Generator.GetInstance<TileGrid>(), SavedCache(saved), SerializerType.MessagePack, CancellationToken.None)));
            List<OsmPoint> lamps = stored.GetDataTileSet().Points.Where(p => p.Tags.GetValueOrDefault("highway") == "street_lamp").ToList();
            // A generated lamp has no OSM id, so the overlay can only match it by ID.
            OsmPoint lamp = lamps.First(p => p.OsmId == 0);

            // What an editor writes: the stored lamp (an object without OSM id, found by its id) two meters west, and a new lamp.
            var edits = new EditedMapData(new CacheParameters(new CacheConfig(new DirectoryPath(DirectoryType.System, overlays), "edits_", "json")));
            var moved = new OsmPoint { ID = lamp.ID, Point = new GeoMetersCoordinates(lamp.Point.Mx - 2, lamp.Point.My), Tags = lamp.Tags };
            // The new ID is one below the smallest stored ID. The tags are copied into a new
            // dictionary, so the "rotation" tag does not reach lamp.Tags, which moved shares by
            // reference.
            var added = new OsmPoint { ID = stored.GetDataTileSet().Points.Min(p => p.ID) - 1, Point = new GeoMetersCoordinates(lamp.Point.Mx + 12, lamp.Point.My + 12), Tags = new Dictionary<string, string>(lamp.Tags) { ["rotation"] = "22.5" } };
            // Each edit is filed under the zoom-14 tile that contains its point.
            edits.Add(lamp.Point.GetTile(14), moved);
            edits.Add(added.Point.GetTile(14), added);
            edits.SaveData();

            // A stored rotation reads alike where the decimal separator is a comma.
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes "22.5" as "22,5". The culture is restored in finally so later tests run
            // with the original one.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            SampleMap load;
            try { load = Generate(servers, saved, overlays, loadMode: true); }
            finally { CultureInfo.CurrentCulture = culture; }

            // Every stored lamp except the moved one stands at its stored point, together with the
            // moved lamp and the added one.
            AssertPlacedAt(Children<StreetLight>(load), lamps.Where(p => p != lamp).Append(moved).Append(added), mapper);
            // The added lamp is found by its position, and its yaw comes from the "rotation" tag.
            Assert.Equal(22.5f, Children<StreetLight>(load).Single(l => Flat(l.position, mapper.ToUnitySpace(added.Point)) < 0.001f).eulerAngles.y, 0.01f);
            // The stored lamp was moved, not copied (a copy would only be dropped as colliding).
            Assert.Equal(lamps.Count + 1, load.Generator.GetInstance<MapData>().GetDataTileSet().Points.Count(p => p.Tags.GetValueOrDefault("highway") == "street_lamp"));
        }

        private static CacheConfig OverlayCache()
        {
            // Each call gives a new folder with prefix "edits_" and extension "json".
            return new CacheConfig(new DirectoryPath(DirectoryType.System, StandInServers.NewFolder()), "edits_", "json");
        }

        private static GeoMetersCoordinates Centre(GoogleGeoTileCoordinate coordinate)
        {
            // Centre finds the tile's bounds by converting it to a TMS coordinate. It returns the
            // midpoint in meters; for example, West 1000 and East 3000 give 2000.
            MercatorGrid.GeoExtent bounds = MercatorGrid.TileBounds(new GoogleTile(coordinate).GetTsmCoordinate());
            return new GeoMetersCoordinates((bounds.West + bounds.East) / 2, (bounds.South + bounds.North) / 2);
        }

        /// <summary>The sample map generated around the town's tile with the saved data and the edit overlays in these folders.</summary>
        private static SampleMap Generate(StandInServers servers, string savedFolder, string editsFolder, bool saveMode = false, bool loadMode = false)
        {
            // The player loop is installed before the sample map starts. Both cache configs are
            // overwritten after StartSampleMap but before Generate, so generation reads the given
            // folders.
            PlayerLoop.Install();
            SettingsAssets assets = StandInServers.Settings();
            SampleMap sampleMap = servers.StartSampleMap(assets);
            sampleMap.saveMode = saveMode;
            sampleMap.loadMode = loadMode;
            // FromJsonOverwrite replaces only the fields present in the JSON and leaves the rest
            // of the config as it was.
            JsonUtility.FromJsonOverwrite(CacheJson(savedFolder, "msgp"), assets.Get<SaveDataTileConfig>());
            JsonUtility.FromJsonOverwrite(CacheJson(editsFolder, "json"), assets.Get<MapEditorConfig>());
            StandInServers.RunInPlayerLoop(() => sampleMap.Generate(StandInServers.TownStartTile));
            return sampleMap;
        }

        private static string CacheJson(string folder, string extension)
        {
            // Builds the JSON for a cache config. Backslashes in the folder are doubled so the
            // JSON string escapes stay valid; for example, C:\a becomes C:\\a.
            return "{\"cacheConfig\":{\"cachePath\":{\"directoryType\":2,\"relativePath\":\"" + folder.Replace("\\", "\\\\") + "\"},\"fileExtension\":\"" + extension + "\"}}";
        }

        private static CacheParameters SavedCache(string folder)
        {
            // Files in the folder with no name prefix and the "msgp" extension.
            return new CacheParameters(folder, "", "msgp");
        }

        private static List<Transform> Children<T>(SampleMap sampleMap) where T : MapObject
        {
            // Returns the direct children of the parent that MapObjectsHolder keeps for type T.
            Transform parent = sampleMap.Generator.GetInstance<MapObjectsHolder>().GetParent<T>();
            return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).ToList();
        }

        /// <summary>Distance on the ground: with terrain elevation on, objects are lifted onto the terrain.</summary>
        private static float Flat(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

        private static void AssertPlacedAt(List<Transform> placed, IEnumerable<OsmPoint> points, IPositionMapper mapper)
        {
            // Each point maps to one expected position. The counts must match, and exactly one
            // placed object must be within 1 mm of each position, so duplicates fail.
            List<Vector3> expected = points.Select(p => mapper.ToUnitySpace(p.Point)).ToList();
            Assert.Equal(expected.Count, placed.Count);
            Assert.All(expected, position => Assert.Single(placed, t => Flat(t.position, position) < 0.001f));
        }

        private static IEnumerable<OsmObject> Objects(DataTile tile)
        {
            // Joins a tile's buildings, areas, ways, roads and points into one sequence.
            return new IEnumerable<OsmObject>[] { tile.Buildings, tile.Areas, tile.Ways, tile.Roads, tile.Points }.SelectMany(g => g);
        }

        private static MapData LoadTown()
        {
            using StandInServers servers = StandInServers.Start();
            DataTileProviderConfig config = StandInServers.Settings().Get<DataTileProviderConfig>();
            // The provider config's cache is reset before loading.
            StandInServers.UseFreshCache(config);
            MapData mapData = new MapData(new RequestsDispatcher(servers.LoadServersConfig()));
            StandInServers.RunInPlayerLoop(() => mapData.Load(StandInServers.TownGrid(), config, CancellationToken.None));
            return mapData;
        }
    }
}
