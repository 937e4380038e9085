/*
 * Checks polygon utilities and the building mesh constructors on small hand-built shapes. Helpers
 * build an L-shaped footprint with a square courtyard, a square and a BuildingData object.
 * ProjectedArea and OpenEdges measure the resulting meshes. The facts cover polygon area,
 * containment, offset and intersection, then roofs and walls for each roof kind, MeshDraft
 * serialization, triangulation with a hole, seeded random points, a quad tree, and a weighted set
 * restored by JsonUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MapOperator.Packages.ClipperLib;
using MapOperator.Runtime.Configs.Building;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MeshConstructors.Buildings;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Utils.Clipper;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;
using MapOperator.Runtime.Utils.TriangleNET;
using UnityEngine;
using Xunit;
using GeometryUtility = MapOperator.Runtime.Utils.Geometry.GeometryUtility;

namespace MapOperator.Tests
{
    public class GeometryTests
    {
        /// <summary>
        /// WallHeight goes to both the roof config and the geometry data, and the roof height
        /// checks compare against it.
        /// </summary>
        private const float WallHeight = 12f;

        // L-shaped footprint (20 x 20 minus the 10 x 10 corner) with a 4 x 4 courtyard, oriented the way
        // DTOExtensions.ToPolygon forces buildings: outline clockwise, holes counter-clockwise.
        private static Polygon LShapeWithHole()
        {
            // The courtyard runs from (3, 3) to (7, 7), so its area is 16.
            var hole = new Polygon(new List<Vector2> { new(3, 3), new(7, 3), new(7, 7), new(3, 7) });
            // The outline covers 20 x 20 minus the 10 x 10 notch, so its area is 300.
            return new Polygon(new List<Vector2> { new(0, 0), new(0, 20), new(10, 20), new(10, 10), new(20, 10), new(20, 0) },
                new[] { hole });
        }

        /// <summary>
        /// Corners are listed from (min, min) along the X axis first. Holes are optional and
        /// default to null.
        /// </summary>
        private static Polygon Square(float min, float max, Polygon[] holes = null)
        {
            return new Polygon(new List<Vector2> { new(min, min), new(max, min), new(max, max), new(min, max) }, holes);
        }

        // Built the way OsmTaggedGeometryToBuildingConverter builds it (IdentityMapper: 1 world unit = 1 m).
        private static BuildingData Building(RoofType roofType, Polygon footprint, float minHeight = 0f)
        {
            // With IdentityMapper, the world-to-metre conversion below leaves the surface value
            // unchanged.
            var mapper = new IdentityMapper();
            var position = new UnitySpacePosition(footprint);
            var roofConfig = new RoofConfig(roofType, WallHeight, new RoofsConfig(), mapper);
            var surface = mapper.MetricUnits.WorldUnitsToMeter(position.FoundationPolygon.Surface);
            // The OSM ids 42 and 7 and the single building=yes tag are enough to build the object.
            return new BuildingData(new BuildingData.OsmData(42, 7, new Dictionary<string, string> { { "building", "yes" } }),
                new BuildingData.GeometryData(position, WallHeight, minHeight, surface), roofConfig, null, false,
                new EmptyUsedPoiProvider());
        }

        // Area of the triangles projected on the ground plane (XZ).
        private static float ProjectedArea(MeshDraft draft)
        {
            // Areas are summed in double so that many small triangles do not lose precision.
            double sum = 0;
            for (int i = 0; i < draft.triangles.Count; i += 3)
            {
                var a = draft.vertices[draft.triangles[i]];
                var b = draft.vertices[draft.triangles[i + 1]];
                var c = draft.vertices[draft.triangles[i + 2]];
                // Half the absolute cross product of two edges in XZ is the triangle's area,
                // whatever its winding. For example, a=(0,0), b=(2,0), c=(0,2) gives (2·2 − 0·0) /
                // 2 = 2.
                sum += Math.Abs((b.x - a.x) * (double)(c.z - a.z) - (c.x - a.x) * (double)(b.z - a.z)) * 0.5;
            }
            return (float)sum;
        }

        // Edges (vertices welded by position) used by exactly one triangle: none for a closed surface.
        private static int OpenEdges(MeshDraft draft)
        {
            // Rounding to hundredths merges copies of a vertex that different faces carry, so
            // shared edges are recognised.
            string Key(Vector3 v) => $"{Mathf.Round(v.x * 100)},{Mathf.Round(v.y * 100)},{Mathf.Round(v.z * 100)}";
            var count = new Dictionary<string, int>();
            for (int i = 0; i < draft.triangles.Count; i += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    string a = Key(draft.vertices[draft.triangles[i + k]]);
                    string b = Key(draft.vertices[draft.triangles[i + (k + 1) % 3]]);
                    // An edge whose two ends weld to one point has no length and is skipped.
                    if (a == b) continue;
                    // Ordering the two keys makes the edge key independent of direction, so both
                    // triangles that share an edge count the same key.
                    string edge = string.CompareOrdinal(a, b) < 0 ? a + "|" + b : b + "|" + a;
                    count[edge] = count.TryGetValue(edge, out int n) ? n + 1 : 1;
                }
            }
            // An edge counted once belongs to only one triangle and so is a border of the surface.
            return count.Values.Count(n => n == 1);
        }

        [Fact]
        public void PolygonWithHoleHasAreaContainmentOffsetAndIntersection()
        {
            var polygon = LShapeWithHole();
            // On this shape, Surface gives the outline's 300 and SurfaceWithoutHoles takes off the
            // courtyard's 16.
            Assert.Equal(300f, polygon.Surface, 3);
            Assert.Equal(284f, polygon.SurfaceWithoutHoles, 3);
            Assert.Equal(Orientation.Clockwise, polygon.Orientation);

            // These cases read 1 as inside, -1 as on an edge and 0 as outside. (0, 5) is on the
            // left edge, (15, 10) is on the notch edge, (15, 15) is in the notch, and (5, 5) is in
            // the courtyard. The courtyard point counts as outside only when the second argument
            // is true.
            Assert.Equal(1, polygon.ContainsPointInfo(new Vector2(1, 1), true));
            Assert.Equal(-1, polygon.ContainsPointInfo(new Vector2(0, 5), true));
            Assert.Equal(-1, polygon.ContainsPointInfo(new Vector2(15, 10), true));
            Assert.Equal(0, polygon.ContainsPointInfo(new Vector2(15, 15), true));
            Assert.Equal(0, polygon.ContainsPointInfo(new Vector2(5, 5), true));
            Assert.Equal(1, polygon.ContainsPointInfo(new Vector2(5, 5), false));

            // Offsetting by 1 grows the L to (22 x 22 minus its 10 x 10 notch) with mitered corners.
            var grown = GeometryUtility.OffsetPolygon(polygon.Nodes, 1f);
            // Growing the outline by 1 gives 22 x 22 minus the 10 x 10 notch: 484 − 100 = 384.
            // Only Nodes are offset, so the hole plays no part.
            Assert.Equal(384f, GeometryUtility.GetArea(grown), 0);
            // Shrinking by 1 gives a single path with corners (1,1), (1,19), (9,19), (9,9), (19,9)
            // and (19,1). Its area is 18 x 18 − 10 x 10 = 224.
            var shrunk = PathOffsetter.Offset(polygon.Nodes, -1f);
            Assert.Single(shrunk);
            Assert.Equal(224f, GeometryUtility.GetArea(shrunk[0]), 0);

            // A square over the L's lower-left quarter also covers the courtyard.
            var other = Square(0, 10);
            // The square over the lower-left quarter covers 100. Counting holes removes the
            // courtyard's 16, which leaves 84.
            Assert.Equal(84f, polygon.IntersectionSize(other, true), 0);
            Assert.Equal(100f, polygon.IntersectionSize(other, false), 0);
            Assert.True(polygon.AreIntersecting(other, true));
            // Square(12, 18) lies wholly in the notch and Square(4, 6) lies inside the courtyard,
            // so neither meets the shape when holes count.
            Assert.False(polygon.AreIntersecting(Square(12, 18), true));
            Assert.False(polygon.AreIntersecting(Square(4, 6), true));
        }

        [Theory]
        [InlineData(RoofType.Flat, true)]
        [InlineData(RoofType.Gabled, true)]
        [InlineData(RoofType.Hipped, true)]
        [InlineData(RoofType.Pyramid, false)]
        [InlineData(RoofType.Dome, true)]
        [InlineData(RoofType.Onion, true)]
        public async System.Threading.Tasks.Task BuildingOnLShapeWithHoleHasWallsAndRoofAboveThem(RoofType roofType, bool closed)
        {
            // A MinHeight of 2 lifts the whole building off the ground.
            var data = Building(roofType, LShapeWithHole(), minHeight: 2f);
            // The roof is built on its own here, and again inside the full building on the next
            // line.
            var roof = await RoofsFactory.GetRoof(data).ConstructAsync(CancellationToken.None);
            var building = await new BuildingMeshConstructor(data).ConstructAsync(CancellationToken.None);

            Assert.NotEmpty(roof.triangles);
            // A tolerance of 1e-3 absorbs float error at the wall top.
            Assert.True(roof.vertices.Max(v => v.y) >= WallHeight - 1e-3f, $"{roofType} roof top below the walls");
            // Domes are spheres centred on the wall top; every other kind starts at the wall top.
            float lowest = roofType is RoofType.Dome or RoofType.Onion ? WallHeight - 5f : WallHeight - 1e-3f;
            Assert.True(roof.vertices.Min(v => v.y) >= lowest, $"{roofType} roof reaches below {lowest}");
            // The roof's ground projection must cover at least 200 of the footprint's 284 square
            // metres.
            Assert.True(ProjectedArea(roof) >= 200f);
            // Walls: the building stands on MinHeight and its walls reach MinHeight + Height.
            Assert.Equal(2f, building.vertices.Min(v => v.y), 3);
            // A vertex at the courtyard corner (3, 3) at the wall top shows that walls are raised
            // around the hole as well.
            Assert.Contains(building.vertices, v => Mathf.Abs(v.y - (2f + WallHeight)) < 1e-3f && v.x == 3 && v.z == 3);
            // One uv3 entry is expected for each vertex.
            Assert.Equal(building.vertices.Count, building.uv3.Count);
            // Only roof kinds marked closed in the data rows are checked for open edges.
            if (closed)
                Assert.Equal(0, OpenEdges(building));
        }

        [Fact]
        public async System.Threading.Tasks.Task GableTentAndLedgeRoofsRiseAboveTheirWalls()
        {
            // Without a hole the gable comes from the straight skeleton and rises above the walls.
            var lShape = new Polygon(LShapeWithHole().Nodes);
            foreach (var kind in new[] { RoofType.Gabled, RoofType.Hipped })
            {
                var data = Building(kind, lShape);
                var gable = await RoofsFactory.GetRoof(data).ConstructAsync(CancellationToken.None);
                // The config still holds the requested kind after the roof is built.
                Assert.Equal(kind, data.RoofConfig.RoofType);
                // The ridge must rise more than one metre above the walls for the roof to count as
                // sloped.
                Assert.True(gable.vertices.Max(v => v.y) > WallHeight + 1f, $"{kind} is flat");
                Assert.True(gable.vertices.Min(v => v.y) >= WallHeight - 1e-3f);
                // Sloped faces projected to the ground still cover the whole 300-square-metre
                // footprint.
                Assert.True(ProjectedArea(gable) >= lShape.Surface);
            }

            // A tent needs a rectangle.
            var tentData = Building(RoofType.Tent, new Polygon(new List<Vector2> { new(0, 0), new(0, 10), new(20, 10), new(20, 0) }));
            // The 20 x 10 rectangle gives the tent the four-cornered footprint it needs.
            var tent = await RoofsFactory.GetRoof(tentData).ConstructAsync(CancellationToken.None);
            Assert.NotEmpty(tent.triangles);
            Assert.True(tent.vertices.Max(v => v.y) > WallHeight, $"tent top {tent.vertices.Max(v => v.y)}");
            Assert.True(tent.vertices.Min(v => v.y) >= WallHeight - 1e-3f);
            // On the L with a courtyard the tent produces no triangles. ContinueWith reads them
            // from the finished task.
            Assert.Empty(await RoofsFactory.GetRoof(Building(RoofType.Tent, LShapeWithHole())).ConstructAsync(CancellationToken.None).ContinueWith(t => t.Result.triangles));

            // The ledge must rise above 0.5 and never drop below ground level.
            var ledge = await new Ledge(LShapeWithHole(), 0.5f, 1f).ConstructAsync(CancellationToken.None);
            Assert.NotEmpty(ledge.triangles);
            Assert.True(ledge.vertices.Max(v => v.y) > 0.5f);
            Assert.True(ledge.vertices.Min(v => v.y) >= -1e-3f);
        }

        [Fact]
        public async System.Threading.Tasks.Task TwoSidedWallsHaveTheOutsideAndTheInsideFaces()
        {
            // Faces turns the flat index list into one tuple per triangle.
            IEnumerable<(int, int, int)> Faces(MeshDraft d) =>
                Enumerable.Range(0, d.triangles.Count / 3).Select(i => (d.triangles[3 * i], d.triangles[3 * i + 1], d.triangles[3 * i + 2]));
            async System.Threading.Tasks.Task<MeshDraft> Walls(WallSide side) =>
                await new WallConstructor(Square(0, 10), WallHeight, side).ConstructAsync(CancellationToken.None);
            var sides = Faces(await Walls(WallSide.Outside)).Concat(Faces(await Walls(WallSide.Inside)));
            // Both sequences are sorted, so only the set of triangles matters and not their order.
            // Tuples compare index by index, so the vertex numbering must also match.
            Assert.Equal(sides.OrderBy(f => f), Faces(await Walls(WallSide.TwoSided)).OrderBy(f => f));
        }

        [Fact]
        public async System.Threading.Tasks.Task MeshDraftSerializeDeserializeGivesTheSameMesh()
        {
            // The round trip covers vertices, triangles, normals and four UV channels of a full
            // building.
            var draft = await new BuildingMeshConstructor(Building(RoofType.Dome, LShapeWithHole())).ConstructAsync(CancellationToken.None);
            var copy = new MeshDraft().Deserialize(draft.Serialize());
            Assert.Equal(draft.vertices, copy.vertices);
            Assert.Equal(draft.triangles, copy.triangles);
            Assert.Equal(draft.normals, copy.normals);
            for (int c = 0; c < 4; c++)
                Assert.Equal(draft.GetUv(c), copy.GetUv(c));
            // A non-empty uv3 shows the channel actually survived, rather than two empty lists
            // comparing equal.
            Assert.NotEmpty(copy.uv3);
        }

        [Fact]
        public void TriangulationOfSquareWithSquareHole()
        {
            // A 20 x 20 square with a 10 x 10 hole.
            var polygon = Square(0, 20, new[] { Square(5, 15) });
            // The result is a Unity Mesh, and its triangles are read from submesh 0.
            var mesh = TriangulationFacade.PolygonToMesh(new[] { polygon }, TriangulatorType.Dwyer);
            var vertices = mesh.vertices;
            var triangles = mesh.GetTriangles(0);
            Assert.NotEmpty(triangles);
            double area = 0;
            for (int i = 0; i < triangles.Length; i += 3)
            {
                var a = vertices[triangles[i]];
                var b = vertices[triangles[i + 1]];
                var c = vertices[triangles[i + 2]];
                area += Math.Abs((b.x - a.x) * (double)(c.z - a.z) - (c.x - a.x) * (double)(b.z - a.z)) * 0.5;
            }
            // The hole is cut out: 400 minus the hole's 100.
            Assert.Equal(300.0, area, 1);
            // At least one UV has a positive v.
            Assert.Contains(mesh.uv, uv => uv.y > 0);
        }

        [Fact]
        public void SeededRandomPointInsideRepeatsWhateverTheGlobalRandomState()
        {
            var polygon = LShapeWithHole();
            // Each seed resets Unity's global random state before the call, but every call gets
            // the same generator seeded with 7.
            var points = Enumerable.Range(1, 5).Select(seed =>
            {
                UnityEngine.Random.InitState(seed);
                return polygon.GetRandomPointInsideUsingTriangulation(new Unity.Mathematics.Random(7));
            });
            // A single distinct point shows the result depends only on the generator that is
            // passed in.
            Assert.Single(points.Distinct());
        }

        [Fact]
        public void QuadTreeFindsAnItemSpanningQuadrantsFromEachOfThem()
        {
            static Polygon Box(float x0, float y0, float x1, float y1) =>
                new(new List<Vector2> { new(x0, y0), new(x1, y0), new(x1, y1), new(x0, y1) });
            // The second item splits the root; the first spans TL and TR and is probed only inside TR.
            var wide = Box(40, 10, 60, 20);
            // With maxObjects set to 1, the second insert splits the root into quadrants.
            var tree = new QuadTree<Polygon>(new Rect(0, 0, 100, 100), maxObjects: 1);
            tree.Insert(wide);
            tree.Insert(Box(5, 5, 8, 8));
            Assert.Equal(2, tree.Count());
            // The query rect spans 55–58 by 12–15, inside the part of the wide box in TR. The box
            // at (5, 5) lies far away, so only the wide box is returned.
            Assert.Equal(new[] { wide }, tree.FindObjects(new Rect(55, 12, 3, 3)));
            Assert.True(tree.IsOverlapping(new Rect(55, 12, 3, 3)));
            // The same probe given as a polygon gives the same answer.
            Assert.True(tree.IsOverlapping(Box(55, 12, 58, 15)));
        }

        [Fact]
        public void WeightedSetRestoredByTheEnginePicksByWeightAndAdvancesTheCallersGenerator()
        {
            // JsonUtility fills the fields named _spawnChance and _prefabName, so the weights are
            // 1 and 3, out of 4 in all.
            var set = JsonUtility.FromJson<WeightedSet<MapObjectDraft>>(
                "{\"elements\":[{\"_spawnChance\":1,\"_prefabName\":\"a\"},{\"_spawnChance\":3,\"_prefabName\":\"b\"}]}");
            // A bias of 0.2 picks a and 0.3 picks b, so a's share of the range ends between those
            // two values.
            Assert.Equal("a", set.GetRandomElementByBias(0.2f).PrefabName);
            Assert.Equal("b", set.GetRandomElementByBias(0.3f).PrefabName);
            // The generator is passed by ref, so each draw advances it. Both names appearing over
            // 20 draws shows that the draws differ.
            var random = new Unity.Mathematics.Random(1);
            Assert.Equal(2, Enumerable.Range(0, 20).Select(_ => set.GetRandomElement(ref random).PrefabName).Distinct().Count());
        }
    }
}
