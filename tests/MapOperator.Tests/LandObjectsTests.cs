/*
 * Checks what the sample map's town generation placed: tombstones, decorations, barriers, railway
 * tracks, trees, lamps, point objects, vehicles and pitches. Each check compares placed transforms
 * or generator results with the OSM nodes and ways that TownData reads. The xUnit collection
 * shares one GeneratedTown fixture, so every fact reads the same generator. Two facts rebuild
 * vehicles with changed copies of the config assets. Helpers flatten positions to XZ, filter OSM
 * elements by tag and keep points inside the map bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Runners;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using RBush;
using UnityEngine;
using Xunit;
using TileStats = MapOperator.Runtime.Data.Dto.TileStats;

namespace MapOperator.Tests
{
    /// <summary>Land objects and street furniture through the sample map's generation of the town.</summary>
    [Collection(nameof(GeneratedTown))]
    public class LandObjectsTests(GeneratedTown town)
    {
        /// <summary>
        /// The shared fixture comes in through the primary constructor.
        /// </summary>
        private readonly GeneratedTown _town = town;
        /// <summary>
        /// TownData is built over the same town to read its OSM elements and mapper.
        /// </summary>
        private readonly TownData _data = new TownData(town);

        private MapGenerator Gen => _town.SampleMap.Generator;
        /// <summary>
        /// Points outside this bound were never generated, so Points drops them.
        /// </summary>
        private Rect Bound => Gen.GetInstance<IMapBoundProvider>().GetBound();
        private List<RoadData> Roads => Gen.GetInstance<RoadsDataGenerator>().GetResult();
        /// <summary>
        /// Each placed object of type T becomes the XZ position of a child of the holder's parent
        /// for T.
        /// </summary>
        private List<Vector2> Placed<T>() where T : MapObject => Placed(Gen.GetInstance<MapObjectsHolder>().GetParent<T>());
        private static List<Vector2> Placed(Transform parent) => parent.Cast<Transform>().Select(t => t.position.ToVector2XZ()).ToList();
        /// <summary>
        /// This selects the nodes whose value for the tag's key matches, maps them to world
        /// positions, and keeps those inside the bound.
        /// </summary>
        private List<Vector2> Points(OsmTag tag) => _data.Nodes.Where(n => TownData.Tag(n, tag.Key) == tag.Value).Select(_data.At).Where(p => Bound.Contains(p)).ToList();
        /// <summary>
        /// A way is kept if it matches any one of the tags.
        /// </summary>
        private List<XElement> Ways(IEnumerable<OsmTag> tags) => _data.Ways.Where(w => tags.Any(t => TownData.Tag(w, t.Key) == t.Value)).ToList();

        /// <summary>Off water and off every road but tunnels (farther from the centre line than the road's half width).</summary>
        private bool OnFreeGround(Vector2 p) => !_data.Ways.Where(w => TownData.Tag(w, "natural") == "water").Any(w => TownData.Inside(p, _data.Ring(w)))
            && Roads.Where(r => !r.IsTunnel).All(r => TownData.Distance(p, r.Positions) > r.GetRoadThickness());

        [Fact]
        public void TombstonesStandInRowsAlongTheLongestEdgeOfTheCemetery()
        {
            var config = _town.Assets.Get<GraveyardConfig>();
            // Single requires exactly one way to carry one of the graveyard's land tags.
            List<Vector2> cemetery = _data.Ring(Ways(config.GenerateAtLandTypes.Select(l => l.LandTag)).Single()), tombstones = Placed<Tombstone>();
            // The modulo joins the last corner back to the first, which closes the ring.
            var edges = cemetery.Select((a, i) => (a, b: cemetery[(i + 1) % cemetery.Count])).ToList();
            float longest = edges.Max(e => Vector2.Distance(e.a, e.b));
            bool InRow(Vector2 p, (Vector2 a, Vector2 b) e)
            {
                // The perpendicular distance to the edge is divided by RowWidth. A point is on a
                // row if the result is within 0.01 of a whole number. For example, with RowWidth 2
                // and distance 4.01 the result is 2.005, which passes.
                Vector2 along = (e.b - e.a).normalized;
                float across = Mathf.Abs(Vector2.Dot(p - e.a, new Vector2(-along.y, along.x))) / config.RowWidth;
                return Mathf.Abs(across - Mathf.Round(across)) < 0.01f;
            }

            Assert.NotEmpty(tombstones);
            // The first row lies on the edge itself.
            Assert.All(tombstones, t => Assert.True(TownData.Inside(t, cemetery) || TownData.Distance(t, cemetery.Append(cemetery[0]).ToList()) < 0.05f));
            // Any edge within 1% of the longest may be the one that all tombstones line up on.
            Assert.Contains(edges.Where(e => Vector2.Distance(e.a, e.b) > 0.99f * longest), e => tombstones.All(t => InRow(t, e)));
        }

        [Fact]
        public void DecorationsStayOffWaterAndRoads()
        {
            Assert.NotEmpty(Placed<Decoration>());
            // Every decoration must lie inside the bound and off water and roads.
            Assert.All(Placed<Decoration>(), d => Assert.True(Bound.Contains(d) && OnFreeGround(d), d.ToString()));
        }

        [Fact]
        public void ALandsDataComparesEqualToNullOnlyWhenNull()
        {
            // Equality with null is checked both on a null reference and on the first generated
            // land.
            LandData none = null, land = Gen.GetInstance<LandsDataGenerator>().GetLands()[0];
            Assert.True(none == null);
            Assert.False(none != null);
            Assert.True(land != null);
        }

        [Fact]
        public void EachBarrierWayWithADraftGetsABarrierMeshAlongIt()
        {
            var config = _town.Assets.Get<BarriersConfig>();
            // Only barrier types that have a draft and are not excluded are expected to get a
            // mesh.
            AssertMeshesAlong(_data.Ways.Where(w => TownData.Tag(w, "barrier") is string type && config.HasDraft(type) && !config.IsExcluded(type)),
                "Barrier_", Gen.GetInstance<MapObjectsHolder>().GetParent<Barrier>().Cast<Transform>());
        }

        [Fact]
        public async System.Threading.Tasks.Task ABarrierOfSeparateObjectsReadsAndMovesTheFillOfEachSegment()
        {
            // This position is a bent line of three points: two segments, ten units each.
            var position = new UnitySpacePosition(new Polygon(new List<Vector2> { new(0, 0), new(10, 0), new(10, 10) }));
            var barrier = new Barrier(new BarrierData(1, 1, new() { { "barrier", "fence" } }, position),
                _town.Assets.Get<BarrierDraft>("FenceDraft"), new IdentityMapper(), false, false);
            // Create runs before the segments and fills are read.
            await barrier.Create(System.Threading.CancellationToken.None);
            foreach (var segment in barrier.GetBarrierSegments(false))
            {
                var fill = barrier.GetFill(segment);
                // Each segment's fill starts at the segment centre in XZ.
                Assert.Equal(segment.Center, fill.Item1.ToVector2XZ());
                // Moving the fill up by one must be reflected when it is read back.
                barrier.UpdateFill(segment, fill.Item1 + Vector3.up, fill.Item2, fill.Item3);
                Assert.Equal(fill.Item1 + Vector3.up, barrier.GetFill(segment).Item1);
            }
            // The barrier was built outside the generator, so it is destroyed here.
            UnityEngine.Object.Destroy(barrier.GameObject);
        }

        [Fact]
        public void EachRailwayAboveGroundGetsATrackMeshAlongIt()
        {
            // Underground railways, those with a negative layer, are excluded. A missing or
            // unparsable layer counts as above ground.
            AssertMeshesAlong(_data.Ways.Where(w => TownData.Tag(w, "railway") != null && !(int.TryParse(TownData.Tag(w, "layer"), out int layer) && layer < 0)),
                "track_", Gen.GetInstance<MapObjectsHolder>().GetParent<RoadMesh>().Cast<Transform>().Where(t => t.name.StartsWith("track_")));
        }

        [Fact]
        public void TreesStandAtMappedTreesBesideStreetsAndInTheWoodButNeverOnWaterOrRoads()
        {
            var config = _town.Assets.Get<TreesConfig>();
            // Mapped trees are the in-bound nodes that carry any of the config's tags.
            List<Vector2> trees = Placed<Tree>(), mapped = config.GenerateAtTags.SelectMany(Points).ToList();
            List<List<Vector2>> woods = Ways(config.GenerateAtLandTypes.Select(l => l.LandTag)).Select(_data.Ring).ToList();

            Assert.NotEmpty(mapped);
            // Each mapped tree point must have a placed tree near it.
            Assert.All(mapped, m => Assert.Contains(trees, t => TownData.Near(t, m)));
            Assert.Contains(trees, t => woods.Any(w => TownData.Inside(t, w)));
            // Some tree must stand 1.3 road thicknesses from a road's centre line, within 0.05.
            Assert.Contains(trees, t => Roads.Any(r => Mathf.Abs(TownData.Distance(t, r.Positions) - 1.3f * r.GetRoadThickness()) < 0.05f));
            // Trees that stand at no mapped point must be on free ground.
            Assert.All(trees.Where(t => !mapped.Any(m => TownData.Near(t, m))), t => Assert.True(OnFreeGround(t), t.ToString()));
        }

        [Fact]
        public void ALampStandsAtEachStreetLampPoint()
        {
            Assert.NotEmpty(Points(new OsmTag("highway", "street_lamp")));
            Assert.All(Points(new OsmTag("highway", "street_lamp")), p => Assert.Contains(Placed<StreetLight>(), l => TownData.Near(l, p)));
        }

        [Fact]
        public void AnObjectStandsAtEachPointOfAConfiguredPointSet()
        {
            // The points of every configured set are gathered into one list.
            List<Vector2> points = _town.Assets.Get<OsmPointsObjectsConfig>().OsmPointsSets.SelectMany(s => Points(s.Tag)).ToList();
            Assert.NotEmpty(points);
            // Equal counts together with the check below give exactly one object for each point.
            Assert.Equal(points.Count, Placed<OsmPointsObject>().Count);
            Assert.All(points, p => Assert.Contains(Placed<OsmPointsObject>(), o => TownData.Near(o, p)));
        }

        [Fact]
        public void VehiclesStandAtStoredPointsAndBesideTheRoads()
        {
            OsmTag parking = _town.Assets.Get<VehiclesGeneratorConfig>().VehicleFromOsmPointData[0].OsmPointSet.Tag;
            // Parking points are read from the raw tile data and mapped to world space with the
            // town's mapper.
            List<Vector2> points = _town.MapData.GetDataTileSet().Points.Where(p => p.Tags.ContainsOsmTag(parking))
                .Select(p => _data.Mapper.ToUnitySpace(p.Point).ToVector2XZ()).ToList(), vehicles = Placed<Vehicle>();
            // Vehicles are compared against the road graph's roads, not the roads data
            // generator's.
            List<RoadData> roads = Gen.GetInstance<Runtime.Generators.Navigation.RoadsGraphGenerator>().GetResult();

            Assert.All(points, p => Assert.Contains(vehicles, v => TownData.Near(v, p)));
            // Road vehicles are placed in addition to those at the points, so there are more
            // vehicles than points.
            Assert.True(vehicles.Count > points.Count);
            Assert.All(vehicles.Where(v => !points.Any(p => TownData.Near(v, p))),
                v => Assert.Contains(roads, r => TownData.Distance(v, r.Positions) <= 1.3f * r.GetRoadThickness() + 0.05f));
        }

        [Fact]
        public void ThePitchOfTheAreasSportCoversThePitchArea()
        {
            List<XElement> areas = Ways(_town.Assets.Get<PitchGeneratorConfig>().GenerateAtTags);
            List<Pitch> pitches = Gen.GetResult<List<Pitch>>();

            // There is exactly one pitch for each tagged area, matched by OSM id.
            Assert.Equal(areas.Select(a => (long)a.Attribute("id")).OrderBy(i => i), pitches.Select(p => p.OsmId).OrderBy(i => i));
            foreach (Pitch pitch in pitches)
            {
                XElement area = areas.Single(a => (long)a.Attribute("id") == pitch.OsmId);
                List<Vector2> ring = _data.Ring(area);
                // The shoelace formula gives the ring's area. For example, a 0–2 square sums to 8,
                // and 8 / 2 = 4.
                float surface = Mathf.Abs(ring.Select((a, i) => a.x * ring[(i + 1) % ring.Count].y - ring[(i + 1) % ring.Count].x * a.y).Sum()) / 2;
                Assert.Equal(TownData.Tag(area, "sport"), pitch.PitchType.SportTag);
                // The pitch is centred on the area, and its length is never less than its width.
                Assert.True(TownData.Near(_data.Centre(area), pitch.Center.ToVector2XZ()) && pitch.Length >= pitch.Width);
                // The pitch rectangle's area must be within 1% of the area's surface.
                Assert.Equal(surface, pitch.Length * pitch.Width, surface * 0.01f);
                Assert.Contains(Placed<Pitch>(), p => TownData.Near(p, pitch.Center.ToVector2XZ()));
            }
        }

        [Fact]
        public void GeneratedLampsLineTaggedRoadsAtOneSpacingPerRoad()
        {
            var config = _town.Assets.Get<StreetLightConfig>();
            // The config's spacings are converted to world units through the town's metric units.
            float min = _data.Meters(config.DistanceBetween), max = _data.Meters(config.MaxDistanceBetween);
            // Generated lamps are the placed lamps that stand at no mapped lamp point.
            List<Vector2> mapped = Points(new OsmTag("highway", "street_lamp")), lamps = Placed<StreetLight>().Where(l => !mapped.Any(m => TownData.Near(l, m))).ToList();
            // Lit roads exclude bridges and tunnels and must carry one of the config's tags.
            List<RoadData> lit = Roads.Where(r => !r.IsBridge && !r.IsTunnel && config.generateAt.Any(t => r.Tags.ContainsOsmTag(t))).ToList();

            Assert.NotEmpty(lamps);
            // Each lamp is grouped under the first lit road whose centre line is one road
            // thickness away, within 0.05. First throws if no such road exists.
            foreach (var road in lamps.GroupBy(l => lit.First(r => Mathf.Abs(TownData.Distance(l, r.Positions) - r.GetRoadThickness()) < 0.05f)))
            {
                // Each lamp's distance along its road is computed.
                List<float> along = road.Select(l => Along(l, road.Key.Positions)).ToList();
                // Lamps near junctions or off the map are left out, so the first may be several steps in.
                Assert.Contains(Enumerable.Range(1, 30).Select(k => along.Min() / k),
                    d => d >= min - 0.01f && d <= max + 0.01f && along.All(s => Mathf.Abs(s / d - Mathf.Round(s / d)) < 0.01f));
            }
        }

        [Fact]
        public void AcceptedCollidingObjectsAreKeptOnceAndNeverOverlap()
        {
            // The facts collect every colliding kind the generator returns: tombstones, trees,
            // lamps, vehicles and pitches.
            List<CollidingMapObject> objects = Gen.GetResult<List<Tombstone>>().Cast<CollidingMapObject>().Concat(Gen.GetResult<List<Tree>>())
                .Concat(Gen.GetResult<RTree<StreetLight>>().Search()).Concat(Gen.GetResult<RTree<Vehicle>>().Search()).Concat(Gen.GetResult<List<Pitch>>()).ToList();
            // The collision grid has 512 cells a tile; overlaps smaller than a cell go unseen.
            float cell = Bound.width / Gen.GetInstance<Runtime.Geography.Tiles.TileGrid>().Width / 512 + 0.001f;

            // Each object appears once, with no duplicates across the lists.
            Assert.Equal(objects.Count, objects.Distinct().Count());
            // The vehicle tree holds exactly the vehicles placed in the scene.
            Assert.Equal(Placed<Vehicle>().Count, Gen.GetResult<RTree<Vehicle>>().Count);
            for (int i = 0; i < objects.Count; i++)
                for (int j = i + 1; j < objects.Count; j++)
                {
                    Rect a = objects[i].AABB, b = objects[j].AABB;
                    // A pair fails only if it overlaps by more than a cell on both axes, so
                    // touching boxes pass.
                    Assert.False(Mathf.Min(a.xMax, b.xMax) - Mathf.Max(a.xMin, b.xMin) > cell && Mathf.Min(a.yMax, b.yMax) - Mathf.Max(a.yMin, b.yMin) > cell,
                        $"{objects[i]} {a} overlaps {objects[j]} {b}");
                }
        }

        [Fact]
        public void RoadVehiclesSpawnWithTheChanceTheTileStatisticsGive()
        {
            var config = _town.Assets.Get<VehiclesGeneratorConfig>();
            // The average is the building count over all tile statistics.
            double average = Gen.GetResult<Dictionary<GoogleGeoTileCoordinate, TileStats>>().Values.Average(s => s.buildings.count);
            // Vehicles at parking points give the lower bound for both runs.
            int parking = _town.MapData.GetDataTileSet().Points.Count(p => p.Tags.ContainsOsmTag(config.VehicleFromOsmPointData[0].OsmPointSet.Tag));
            int Vehicles(double densityCount)
            {
                // The asset is copied so the shared config stays unchanged for the other facts.
                VehiclesGeneratorConfig copy = UnityEngine.Object.Instantiate(config);
                // FromJsonOverwrite changes only the named field. Invariant formatting keeps the
                // decimal point a dot.
                JsonUtility.FromJsonOverwrite(FormattableString.Invariant($"{{\"maxVehicalsDensityBuildingsCount\":{densityCount}}}"), copy);
                // A fresh generator runs the vehicle generator with the changed copy, and its
                // placed vehicles are counted.
                return Placed(_data.Generate(b => b.BindGenerator<Runtime.Generators.Vehicles.VehiclesGenerator>(), _town.Assets.Get<NavigationConfig>(),
                    copy, _town.Assets.Get<TileStatsGeneratorConfig>()).GetInstance<MapObjectsHolder>().GetParent<Vehicle>()).Count;
            }

            Assert.True(average > 0);
            // The tiles' chance is their average building count over the config's count, at most 1; the vehicle set's own
            // chance is averaged with it, so roads get vehicles either way, but fewer with a chance near 0 than with 1.
            int few = Vehicles(average * 1e6), many = Vehicles(average);
            // Even the lowest chance places more vehicles than the parking points alone.
            Assert.True(parking < few && few < many, $"{parking} < {few} < {many}");
        }

        [Fact]
        public void ARoadSetSpawnsWithTheMeanOfItsOwnAndTheTilesChance()
        {
            List<RoadData> roads = Gen.GetInstance<Runtime.Generators.Navigation.RoadsGraphGenerator>().GetResult();
            int Spawned(float setChance)
            {
                // Each call works on its own copy of the road vehicle set.
                var set = UnityEngine.Object.Instantiate(_town.Assets.Get<Runtime.Drafts.Vehicles.VehicleSet>("RoadVehicleSet"));
                JsonUtility.FromJsonOverwrite(FormattableString.Invariant($"{{\"VehiclesGenerationType\":0,\"chanceToSpawnVehicle\":{setChance}}}"), set);
                // A new tree for each call keeps vehicles from the earlier run from blocking this
                // one.
                var tree = new RTree<Vehicle>();
                // Every road gets a generator seeded with 1, so the two runs differ only in the
                // set's chance.
                return roads.Sum(r => set.GetVehicleGenerationStrategy(tree, r, _data.Mapper.MetricUnits, null, new Unity.Mathematics.Random(1), 1, 0).Generate().Count);
            }

            // With the tiles' chance at 1, a set's chance of 0 gives a mean of 0.5, so fewer vehicles than a set's chance of 1.
            int half = Spawned(0), all = Spawned(1);
            Assert.True(0 < half && half < all, $"0 < {half} < {all}");
        }

        private void AssertMeshesAlong(IEnumerable<XElement> ways, string prefix, IEnumerable<Transform> objects)
        {
            // Meshes are named with the prefix and the way id, and the sets of names must match.
            Assert.Equal(ways.Select(w => prefix + w.Attribute("id").Value).OrderBy(n => n), objects.Select(o => o.name).OrderBy(n => n));
            foreach (XElement way in ways)
            {
                Transform obj = objects.Single(o => o.name == prefix + way.Attribute("id").Value);
                // Way nodes become world points. Mesh vertices are moved to world space and then
                // flattened to XZ.
                List<Vector2> line = _data.Refs(way).Select(_data.At).ToList(), vertices = obj.GetComponent<MeshFilter>().sharedMesh.vertices
                    .Select(v => obj.TransformPoint(v).ToVector2XZ()).ToList();
                // Each way node has a vertex within 5 units, and each vertex lies within 5 units
                // of the way, so the mesh follows the line both ways.
                Assert.All(line, p => Assert.Contains(vertices, v => Vector2.Distance(v, p) < 5f));
                Assert.All(vertices, v => Assert.True(TownData.Distance(v, line) < 5f));
            }
        }

        /// <summary>How far along the line the point's foot lies.</summary>
        private static float Along(Vector2 p, IList<Vector3> line)
        {
            // The index chosen is the end of the segment nearest the point. OrderBy keeps the
            // earliest index on a tie.
            int nearest = Enumerable.Range(1, line.Count - 1).OrderBy(i => TownData.Distance(p, new[] { line[i - 1], line[i] })).First();
            Vector2 a = line[nearest - 1].ToVector2XZ();
            // The result is the length of all earlier segments, measured in 3D, plus the
            // projection onto the nearest one. For example, for the line (0,0), (10,0), (10,10)
            // and the point (12,5), it gives 10 + 5 = 15.
            return Enumerable.Range(1, nearest - 1).Sum(i => Vector3.Distance(line[i - 1], line[i])) + Vector2.Dot(p - a, (line[nearest].ToVector2XZ() - a).normalized);
        }
    }
}
