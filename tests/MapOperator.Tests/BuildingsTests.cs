/*
 * Tests the buildings generator's output over a shared generated town and over one further
 * generation of edited map data. Most tests read the `GeneratedTown` fixture's generator through
 * `Buildings` and `Get`, and check heights, roof shapes, the merging of relation parts and the
 * collision grid. Two tests also build collision grids directly. `EditedTown` copies the data
 * folder and edits `town.osm` with XML: it adds a duplicate way, raises a height tag and places a
 * cafe node. It then generates the map once and keeps the result in a static field, which the last
 * two tests share.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MapOperator.Example;
using MapOperator.Runtime.Collision;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Samples;
using RBush;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    /// <summary>
    /// Tests in this collection share one `GeneratedTown` instance, and xUnit does not run them in
    /// parallel with each other.
    /// </summary>
    [Collection(nameof(GeneratedTown))]
    public class BuildingsTests
    {
        /// <summary>
        /// Way and node ids in `town.osm`. `Duplicate` and `CafeInside` exist only in the data that
        /// `EditedTown` writes.
        /// </summary>
        private const long Apartments = 200013, Markthalle = 200015, House = 200011, Duplicate = 200099, CafeInside = 100199;

        /// <summary>
        /// A second generation of the same map after the first, over the town's data with an overlapping copy of the
        /// apartments, a cafe inside the Markthalle and the house's height changed from 8 to 30.
        /// </summary>
        private static SampleMap _editedTown;

        private readonly GeneratedTown _town;

        public BuildingsTests(GeneratedTown town) => _town = town;

        private IReadOnlyList<Building> Buildings => _town.SampleMap.Generator.GetInstance<BuildingsGenerator>().Buildings;

        /// <summary>
        /// `Single` throws when the id is missing or appears twice, so each `Get` also checks that
        /// exactly one building carries that id.
        /// </summary>
        private Building Get(long osmId) => Buildings.Single(b => b.Data.OsmId == osmId);

        [Fact]
        public void TheTownsBuildingsGetHeightsFromHeightOrLevelsAndTheirRoofShapes()
        {
            // 14 building ways: the multipolygon's two rings become one building and the relation's part joins its outline.
            Assert.Equal(12, Buildings.Count);
            // The R-tree result holds as many entries as the building list, so no building is left
            // out of the spatial index or indexed twice.
            Assert.Equal(12, _town.SampleMap.Generator.GetResult<RTree<Building>>().Count);
            Assert.Equal(8f, Get(House).Height, 0.01f);
            Assert.Equal(16f, Get(Apartments).Height, 0.01f);
            Assert.Equal(3 * Get(Markthalle).Height, Get(200016).Height, 0.01f);
            Assert.Equal(RoofType.Gabled, Get(House).Data.RoofConfig.RoofType);
            Assert.Equal(RoofType.Hipped, Get(200016).Data.RoofConfig.RoofType);
            Assert.Equal(RoofType.Flat, Get(Apartments).Data.RoofConfig.RoofType);
            Assert.Equal(RoofType.Pyramid, Get(200020).Data.RoofConfig.RoofType);
            // The walls are 8 m high, so a vertex above 8.5 m can only come from the roof.
            Assert.True(Get(House).GetMeshDraftUnsafe().vertices.Max(v => v.y) > 8.5f, "the gable rises above the walls");
        }

        [Fact]
        public void ARelationsPartIsMergedWithItsOutline()
        {
            var outline = Get(200021);
            Assert.True(outline.IsRelationOutline);
            Assert.Equal(200022, Assert.Single(outline.BuildingsParts).Data.OsmId);
            // Once merged, the part no longer appears as a building of its own.
            Assert.DoesNotContain(Buildings, b => b.Data.OsmId == 200022);
            // The part's five levels are higher than the outline's three.
            Assert.Equal(outline.BuildingsParts[0].Height, outline.Height);
            // Besides matching its part, the outline must be taller than 20 m (5 × 4).
            Assert.True(outline.Height > 5 * 4f);
        }

        [Fact]
        public void ABuildingsDataComparesWithNullWithoutThrowing()
        {
            BuildingData none = null;
            // Checks the `BuildingData` equality operators with null on either side, in addition
            // to comparing two nulls.
            Assert.True(none == null);
            Assert.False(Get(House).Data == null);
            Assert.True(Get(House).Data != none);
        }

        [Fact]
        public void TheCollisionGridIsBlockedUnderABuildingAndFreeBesideIt()
        {
            var grid = _town.SampleMap.Generator.GetInstance<WorldObjects>().CollisionGrid;
            // The church and the empty ground 20 m west of it, away from roads and other buildings.
            var church = Get(200014).AABB;
            // A 4 m square centred on the church's bounding box.
            Assert.True(grid.IsColliding(new Rect(church.center - Vector2.one * 2, Vector2.one * 4)));
            // This square spans x from centre − 35 to centre − 31, and y from centre − 2 to centre
            // + 2. Its centre therefore lies 33 m west of the church.
            Assert.False(grid.IsColliding(new Rect(church.center - new Vector2(35, 2), Vector2.one * 4)));
        }

        [Fact]
        public void BlockingATallBoxBlocksItsFarEnds()
        {
            // 1 m cells; the box reaches 10 m north of its origin but only 1 m east.
            var grid = new CollisionGrid(100, 100, 100f);
            grid.Block(new Vector2(50, 50), new Vector2(1, 10), 0);
            // The 1 m cell at y 57–58 lies inside the box's 50–60 span. It checks the far end of
            // the long side, not only the cells near the origin.
            Assert.True(grid.IsColliding(new Rect(50, 57, 1, 1)));
        }

        [Fact]
        public void TheMapRenderOfAGridWiderThanHighFillsTheCollisionGridUnderItsFirstTileAlone()
        {
            // A 2x1 grid rendered at 4x4 pixels a tile into an 8x4 grid of quarter-tile cells, a quad over the first tile.
            var tiles = new Runtime.Geography.Tiles.TileGrid(StandInServers.TownStartTile, new Vector2Int(2, 1), Vector2Int.zero,
                Runtime.Geography.Tiles.TileGridAlignment.LeftBottom);
            var mapper = new Runtime.Geography.PositionMappers.IdentityMapper();
            float size = mapper.GetUnityTileSize(tiles.ZeroTile.GetTsmCoordinate());
            // A unit square in the XZ plane made of two triangles. The scale applied when it is
            // drawn stretches it over one tile.
            var quad = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, new Vector3(1, 0, 1), Vector3.forward }, triangles = new[] { 0, 2, 1, 0, 3, 2 } };
            // The grid covers 2 tiles of width at 4 cells per tile. That gives each cell a side of
            // `size / 4`.
            var grid = new CollisionGrid(8, 4, 2 * size);
            using (var buffer = new OrthographicalTextureDrawer(tiles, mapper).GetCommandBuffer(4, 4))
            {
                // Scaling by `size` in X and Z makes the quad cover exactly the first tile,
                // starting from the origin.
                buffer.DrawMesh(quad, Vector3.zero, Quaternion.identity, new Vector3(size, 1, size));
                // The command buffer's output fills the grid before the `using` block disposes the
                // buffer.
                grid.FillCollisionGrid(buffer.ExecuteCommandBuffer());
            }

            // The first tile's south and north rows of cells are blocked, the second tile is free.
            Assert.True(grid.IsColliding(new Rect(0.1f * size, 0.1f * size, 0.2f * size, 0.2f * size)));
            // This rect spans y 0.8–1.1, so it reaches past the tile's top edge. It still collides
            // through the first tile's northern row.
            Assert.True(grid.IsColliding(new Rect(0.6f * size, 0.8f * size, 0.2f * size, 0.3f * size)));
            // Starts at x = 1.1 tiles, inside the second tile, where nothing was drawn.
            Assert.False(grid.IsColliding(new Rect(1.1f * size, 0.1f * size, 0.2f * size, 0.2f * size)));
        }

        [Fact]
        public void AnOverlappingDuplicateIsDroppedAndAPoiInsideABuildingIsAttachedToIt()
        {
            var buildings = EditedTown().Generator.GetInstance<BuildingsGenerator>().Buildings;
            // The building count stays at 12 although the edited file has one more way.
            Assert.Equal(12, buildings.Count);
            // Exactly one of the two overlapping ways survives; the test does not depend on which
            // one.
            Assert.Single(buildings, b => b.Data.OsmId == Apartments || b.Data.OsmId == Duplicate);
            var cafe = Assert.Single(buildings.Single(b => b.Data.OsmId == Markthalle).PointsOfInterest);
            Assert.Equal(CafeInside, cafe.OsmId);
            // No other building also claims the cafe.
            Assert.DoesNotContain(buildings.Where(b => b.Data.OsmId != Markthalle), b => b.PointsOfInterest.Any(p => p.OsmId == CafeInside));
        }

        [Fact]
        public void ASecondRunLoadsTheMeshesFromTheFirstRunsCache()
        {
            var house = EditedTown().Generator.GetInstance<BuildingsGenerator>().Buildings.Single(b => b.Data.OsmId == House);
            // The data now says 30 m, but the mesh is the first run's 8 m house read from the result cache.
            Assert.Equal(30f, house.Height, 0.01f);
            // A mesh rebuilt from the 30 m data would reach above 15 m. This range only admits the
            // first run's geometry.
            Assert.InRange(house.GetMeshDraftUnsafe().vertices.Max(v => v.y), 8f, 15f);
        }

        private SampleMap EditedTown()
        {
            // xUnit creates a new class instance for each test, so the static field is what lets
            // both tests reuse one generation.
            if (_editedTown != null) return _editedTown;
            // Edits go into a new folder, so the shared data folder and the fixture's town stay
            // unchanged.
            string folder = StandInServers.NewFolder();
            foreach (string file in Directory.GetFiles(StandInServers.DataFolder))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var osm = XDocument.Load(Path.Combine(folder, "town.osm"));
            // Lookups by id attribute; `Single` throws if an id is missing or repeated.
            XElement Way(long id) => osm.Root.Elements("way").Single(w => (long)w.Attribute("id") == id);
            XElement Node(string id) => osm.Root.Elements("node").Single(n => (string)n.Attribute("id") == id);

            // The `XElement` copy constructor copies the way with its `nd` and `tag` children.
            // Under the new id it becomes a second way over the same nodes.
            var duplicate = new XElement(Way(Apartments));
            duplicate.SetAttributeValue("id", Duplicate);
            Way(Apartments).AddAfterSelf(duplicate);
            // Requires the house way to carry a `height` tag; `Single` throws otherwise.
            Way(House).Elements("tag").Single(t => (string)t.Attribute("k") == "height").SetAttributeValue("v", "30");
            var corners = Way(Markthalle).Elements("nd").Select(nd => Node((string)nd.Attribute("ref"))).ToList();
            // Averages every `nd` reference, so a ring that repeats its first node counts that
            // node twice. The result is written with seven decimals in invariant culture.
            string Mean(string axis) => corners.Average(n => double.Parse((string)n.Attribute(axis), CultureInfo.InvariantCulture))
                .ToString("F7", CultureInfo.InvariantCulture);
            // Appending after the last node keeps all nodes ahead of the ways in the file.
            osm.Root.Elements("node").Last().AddAfterSelf(new XElement("node", new XAttribute("id", CafeInside),
                new XAttribute("version", 1), new XAttribute("lat", Mean("lat")), new XAttribute("lon", Mean("lon")),
                new XElement("tag", new XAttribute("k", "amenity"), new XAttribute("v", "cafe"))));
            osm.Save(Path.Combine(folder, "town.osm"));

            // The servers are disposed when the method returns, after the generation below has
            // run.
            using var servers = StandInServers.Start(folder);
            var sampleMap = servers.StartSampleMap(StandInServers.Settings());
            StandInServers.RunInPlayerLoop(() => sampleMap.Generate(StandInServers.TownStartTile));
            // Stores and returns the map in one step, so later calls return at the first check.
            return _editedTown = sampleMap;
        }
    }
}
