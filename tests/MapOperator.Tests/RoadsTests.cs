/*
 * Tests the roads and navigation that the generator builds for the sample town by checking them
 * against the town's raw OSM XML. Most tests read results from the fixture's generator, which has
 * already run. TownData parses town.osm and places each node through that generator's own position
 * mapper, so expected and actual points share one space. Some tests run a fresh generator with
 * only a few generators bound, through TownData.Generate. Others build small roads by hand with
 * Road, add them to a RoadGraph and scan it before calling the code under test, because that code
 * works on the roads' navigation nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Generators.Runners;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Utils.Extensions;
using Pathfinding;
using TMPro;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    /// <summary>Roads and navigation through the sample map's generation of the town.</summary>
    [Collection(nameof(GeneratedTown))]
    public class RoadsTests(GeneratedTown town)
    {
        private readonly GeneratedTown _town = town;
        /// <summary>
        /// Built from the same fixture, so its Mapper is the generator's own and node positions can
        /// be compared directly with generated ones.
        /// </summary>
        private readonly TownData _data = new TownData(town);

        /// <summary>
        /// Every property below reads results of this already-run generator; none of them starts a
        /// new generation.
        /// </summary>
        private MapGenerator Gen => _town.SampleMap.Generator;
        private NavigationConfig Navigation => _town.Assets.Get<NavigationConfig>();
        private RoadGraph Graph => Gen.GetInstance<RoadsGraphGenerator>().RoadGraph;
        /// <summary>
        /// Enumerating a Unity Transform yields its direct children, so this lists the objects held
        /// under the named parent.
        /// </summary>
        private List<Transform> Children(string parent) => Gen.GetInstance<MapObjectsHolder>().GetChild(parent).Cast<Transform>().ToList();

        /// <summary>Roads that get lines and crossings: of a highway type not excluded, neither bridge nor tunnel.</summary>
        private List<RoadData> DrawnRoads() => Gen.GetInstance<RoadsDataGenerator>().GetResult().Where(r => _data.Tag(r.OsmId, "highway") is string type
            && !Navigation.roadsConfig.excludedTags.Contains(type) && _data.Tag(r.OsmId, "bridge") == null && _data.Tag(r.OsmId, "tunnel") == null).ToList();

        [Fact]
        public void RoadsAreKeptOnlyWithAnEndInsideTheMap()
        {
            // In ground coordinates this spans x and z from 100 to 500, because At returns a
            // node's XZ position.
            var bound = new Rect(100, 100, 400, 400);
            // Only the road data generator and a fixed bound are bound, so the result reflects the
            // bound filter alone.
            List<long> kept = _data.Generate(b => b.BindInstance<IMapBoundProvider>(new FixedBound(bound)).BindGenerator<RoadsDataGenerator>(), Navigation)
                .GetInstance<RoadsDataGenerator>().GetResult().Select(r => r.OsmId).OrderBy(i => i).ToList();

            // Expected: each road of the tile set whose first or last node lies in the bound, so a
            // road inside the bound only between its ends is dropped.
            Assert.Equal(_town.MapData.GetDataTileSet().Roads.Select(r => r.OsmId).Where(id => bound.Contains(_data.At(_data.Refs(id)[0]))
                || bound.Contains(_data.At(_data.Refs(id)[^1]))).OrderBy(i => i), kept);
            // The railway crosses the bound from west to east with both ends outside.
            Assert.DoesNotContain(_data.WayWith("railway", "rail"), kept);
        }

        [Fact]
        public void TheRoadGraphJoinsRoadsAtTheirSharedNodesAndKeepsOneWaysOneWay()
        {
            List<RoadData> roads = Graph.GetRoads();
            // Pairs each distinct node of a road with that road, then keeps nodes used by more
            // than one road; Distinct stops a closed way, which repeats its first node, from
            // counting as shared with itself.
            var shared = roads.SelectMany(r => _data.Refs(r.OsmId).Distinct().Select(node => (node, road: r.OsmId))).GroupBy(p => p.node).Where(g => g.Count() > 1).ToList();
            List<NavNode> junctions = Graph.NavNodes.Where(n => n.RoadConnections.Count > 1).ToList();

            Assert.NotEmpty(shared);
            // Exactly one junction is expected per shared OSM node, neither merged nor split.
            Assert.Equal(shared.Count, junctions.Count);
            // Each shared node is matched to the one junction within 0.5 units of its mapped
            // position, and the two sets of road ids must be equal.
            foreach (var node in shared)
                Assert.Equal(node.Select(p => p.road).OrderBy(i => i), junctions.Single(j => Vector2.Distance(((Vector3)j.position).ToVector2XZ(), _data.At(node.Key)) < 0.5f)
                    .RoadConnections.Select(r => r.OsmId).OrderBy(i => i));
            // A search from the start of a two-way road must reach every node, so the graph is one
            // connected piece.
            Assert.Equal(Graph.CountNodes(), Reachable(roads.First(r => !r.IsOneWay).FromNavNode).Count);
            // Single also demands exactly one road tagged oneway=yes; the search from its end
            // returns only that node, so no connection leaves it.
            Assert.Single(Reachable(roads.Single(r => _data.Tag(r.OsmId, "oneway") == "yes").ToNavNode));
        }

        [Fact]
        public void TheRoadSurfaceMeshCoversEveryRoadOfTheGraph()
        {
            // The mesh of the child named "road" under the RoadMesh holder.
            Mesh mesh = Children("RoadMesh").Single(c => c.name == "road").GetComponent<MeshFilter>().sharedMesh;
            // Unity's Mesh.vertices and Mesh.triangles return new arrays on each access, so they
            // are read once here.
            Vector3[] v = mesh.vertices;
            int[] t = mesh.triangles;
            foreach (RoadData road in Graph.GetRoads())
                for (int i = 1; i < road.Positions.Count; i++)
                {
                    // Midpoint of each segment on the ground, e.g. (0,0,0) and (10,0,0) give
                    // (5,0).
                    Vector2 p = ((road.Positions[i - 1] + road.Positions[i]) / 2).ToVector2XZ();
                    // Triangle k uses the vertex indices t[3k], t[3k+1] and t[3k+2]; some triangle
                    // must hold the midpoint.
                    Assert.Contains(Enumerable.Range(0, t.Length / 3), k => InTriangle(p, v[t[3 * k]], v[t[3 * k + 1]], v[t[3 * k + 2]]));
                }
        }

        [Fact]
        public void EachDrawnRoadGetsOneLineStoppingShortOfItsEnds()
        {
            List<Transform> lines = Children("Road Lines");
            // The config gives meters; the mapper converts them to world units.
            float inset = _data.Meters(_town.Assets.Get<RoadsDetailsConfig>().lineDistanceFromIntersection);

            // One line per drawn road and no other lines: names are built from the road's Id, not
            // its OsmId.
            Assert.Equal(DrawnRoads().Select(r => "RoadLine_" + r.Id).OrderBy(n => n), lines.Select(l => l.name).OrderBy(n => n));
            foreach (RoadData road in DrawnRoads())
            {
                LineRenderer line = lines.Single(l => l.name == "RoadLine_" + road.Id).GetComponent<LineRenderer>();
                // The line keeps as many points as the OSM way has nodes.
                Assert.Equal(_data.Refs(road.OsmId).Count, line.positionCount);
                // The first point lies the inset away from the way's first node, compared to one
                // decimal place.
                Assert.Equal(inset, Vector2.Distance(line.GetPosition(0).ToVector2XZ(), _data.At(_data.Refs(road.OsmId)[0])), 1);
            }
        }

        [Fact]
        public void CrossingsSitAtTheirDistanceInsideTheEndsOfDrawnRoads()
        {
            float distance = _data.Meters(_town.Assets.Get<RoadsDetailsConfig>().crossingDistanceFromIntersection);
            // Two candidate places per road: from the first position towards the second, and from
            // the last towards the second-last, moved by the distance; a road from (0,0) to (10,0)
            // with distance 2 gives (2,0) and (8,0).
            List<Vector2> places = DrawnRoads().SelectMany(r => new[] { (r.Positions[0], r.Positions[1]), (r.Positions[^1], r.Positions[^2]) })
                .Select(e => e.Item1.ToVector2XZ() + (e.Item2.ToVector2XZ() - e.Item1.ToVector2XZ()).normalized * distance).ToList();
            List<Vector2> crossings = Children("Crossings").Select(c => c.position.ToVector2XZ()).ToList();

            Assert.NotEmpty(crossings);
            // Every crossing must sit near a candidate place, but a place need not hold a
            // crossing.
            Assert.All(crossings, c => Assert.Contains(places, p => TownData.Near(p, c)));
            // No two crossings may share a position.
            Assert.Equal(crossings.Count, crossings.Distinct().Count());
        }

        [Fact]
        public void TunnelEntrancesStandAtBothEndsOfTheTunnelChainFacingOut()
        {
            // Takes both ends of each tunnel way with its neighbouring node and keeps end nodes
            // seen once; pieces A-B and B-C give ends A, B, B and C, so the shared B drops out and
            // A and C remain as the chain's outer ends.
            var ends = _data.Ways.Where(w => TownData.Tag(w, "tunnel") == "yes").Select(_data.Refs).SelectMany(r => new[] { (r[0], r[1]), (r[^1], r[^2]) })
                .GroupBy(e => e.Item1).Where(g => g.Count() == 1).Select(g => g.Single()).ToList();
            List<Transform> entrances = Children("Tunnel");

            // Each chain has two outer ends, so the chain count is half the end count.
            Assert.Equal(ends.Count / 2, Gen.GetResult<List<TunnelsChain>>().Count);
            Assert.Equal(ends.Count, entrances.Count);
            foreach ((long end, long inside) in ends)
            {
                Transform entrance = entrances.Single(e => TownData.Near(e.position.ToVector2XZ(), _data.At(end)));
                // A negative dot product means the entrance faces away from the node inside the
                // tunnel.
                Assert.True(Vector2.Dot(entrance.forward.ToVector2XZ(), _data.At(inside) - _data.At(end)) < 0);
            }
        }

        [Fact]
        public void EachNamedRoadOfTheGraphGetsItsNameOnItsLongestSegment()
        {
            List<RoadData> named = Graph.GetRoads().Where(r => _data.Tag(r.OsmId, "name") != null).ToList();
            List<Transform> labels = Children("StreetName");

            // One label per named road of the graph, named with its OsmId.
            Assert.Equal(named.Select(r => "StreetName_" + r.OsmId).OrderBy(n => n), labels.Select(l => l.name).OrderBy(n => n));
            foreach (RoadData road in named)
            {
                Transform label = labels.Single(l => l.name == "StreetName_" + road.OsmId);
                Assert.Equal(_data.Tag(road.OsmId, "name"), label.GetComponent<TextMeshPro>().text);
                // Pairs consecutive positions and takes the midpoint of the longest pair;
                // positions (0,0,0), (4,0,0), (4,0,10) give segments of 4 and 10, so the midpoint
                // (4,0,5).
                Vector3 middle = Enumerable.Range(1, road.Positions.Count - 1).Select(i => (a: road.Positions[i - 1], b: road.Positions[i]))
                    .OrderByDescending(s => Vector3.Distance(s.a, s.b)).Select(s => (s.a + s.b) / 2).First();
                Assert.True(TownData.Near(middle.ToVector2XZ(), label.position.ToVector2XZ()));
            }
        }

        [Fact]
        public void TheNavigationGraphIsBlockedUnderBuildingsAndWaterAndTaggedByTheLandUnderIt()
        {
            // Fails unless the generated graph is a grid graph.
            var graph = Assert.IsAssignableFrom<GridGraph>(Gen.GetResult<NavGraph>());
            Rect bound = Gen.GetInstance<IMapBoundProvider>().GetBound();
            // The order of this array sets tag numbers: a way matching entry i expects tag i+1,
            // and 0 means no tagged land.
            NavigationConfig.NavigationTagsConfig.NavigationTag[] tags = Navigation.navigationTagsConfig.TagLands;
            List<List<Vector2>> blocked = _data.Ways.Where(w => TownData.Tag(w, "building") != null || TownData.Tag(w, "natural") == "water").Select(_data.Ring).ToList();
            // The relation's outer ring is blocked except for its inner courtyard; Member takes
            // the first member with that role anywhere in the file.
            List<Vector2> outer = _data.Ring(_data.Way(_data.Member("outer"))), courtyard = _data.Ring(_data.Way(_data.Member("inner")));
            // FindIndex gives -1 when no entry matches, so the +1 makes 0 and the filter drops
            // that way.
            var tagged = _data.Ways.Select(w => (ring: _data.Ring(w), tag: Array.FindIndex(tags, t => t.osmTags.Any(o => TownData.Tag(w, o.Key) == o.Value)) + 1))
                .Where(a => a.tag > 0).ToList();
            // Each ring is closed again by appending its first point, so Distance also measures
            // the closing edge.
            List<List<Vector2>> outlines = blocked.Concat(tagged.Select(a => a.ring)).Append(outer).Append(courtyard).Select(r => r.Append(r[0]).ToList()).ToList();

            var seen = new HashSet<(bool, uint)>();
            foreach (GridNode node in graph.nodes)
            {
                Vector2 p = ((Vector3)node.position).ToVector2XZ();
                // Nodes on an outline may fall either way.
                if (!bound.Contains(p) || outlines.Any(r => TownData.Distance(p, r) < 0.05f)) continue;
                // Blocked if inside any building or water ring, or inside the outer ring but
                // outside the courtyard.
                bool under = blocked.Any(r => TownData.Inside(p, r)) || (TownData.Inside(p, outer) && !TownData.Inside(p, courtyard));
                Assert.Equal(!under, node.Walkable);
                // Expects the tag of the first tagged ring, in file order, that holds the point,
                // or 0 if none does.
                Assert.Equal((uint)tagged.Where(a => TownData.Inside(p, a.ring)).Select(a => a.tag).FirstOrDefault(), node.Tag);
                seen.Add((node.Walkable, node.Tag));
            }

            // The grid must show exactly tags.Length + 2 distinct (walkable, tag) pairs, so the
            // checks above ran on more than one kind of node.
            Assert.Equal(tags.Length + 2, seen.Count);
        }

        [Fact]
        public void TheNavigationGraphIsReadBackFromItsCacheOnASecondGeneration()
        {
            // A copy of the shared config asset, so changing its cache and graph type leaves the
            // asset as it was.
            NavigationConfig config = UnityEngine.Object.Instantiate(Navigation);
            // A new empty folder, so the first generation cannot find a cache there.
            config.cacheConfig = new CacheConfig(new DirectoryPath(DirectoryType.System, StandInServers.NewFolder()), "", "graph");
            // Another graph type than the sample map's, so the fixture's graph stays in place.
            config.graphType = NavigationConfig.GraphType.LayerGrid;

            // Two generations with the same config: the second must find what the first left in
            // the cache folder.
            MapGenerator first = _data.Generate(b => b.BindGenerator<NavigationGenerator>(), config);
            bool[] walkable = ((GridGraph)first.GetResult<NavGraph>()).nodes.Select(n => n.Walkable).ToArray();
            MapGenerator second = _data.Generate(b => b.BindGenerator<NavigationGenerator>(), config);

            Assert.False(first.GetInstance<NavigationGenerator>().LoadedFromCache);
            Assert.True(second.GetInstance<NavigationGenerator>().LoadedFromCache);
            // At least one blocked node, so the comparison below is not between two all-walkable
            // grids.
            Assert.Contains(false, walkable);
            Assert.Equal(walkable, Assert.IsType<LayerGridGraph>(second.GetResult<NavGraph>()).nodes.Select(n => n.Walkable));
        }

        [Theory]
        [InlineData("highway=residential", 0, false, true)]
        [InlineData("highway=Steps", 0, false, false)]
        [InlineData("footway=path", 0, false, false)]
        [InlineData("railway=rail", 0, false, false)]
        [InlineData("highway=residential", -1, false, false)]
        [InlineData("highway=primary", -1, true, true)]
        public void OnlyRoadTypesNotExcludedAndNotBelowGroundAreValid(string tag, int layer, bool tunnel, bool valid)
        {
            // Each row gives the "key=value" tag, the layer, the tunnel flag and the expected
            // result; the road has two points one unit apart.
            Assert.Equal(valid, Navigation.roadsConfig.ValidRoadType(Road(1, tunnel, layer, new[] { Vector3.zero, Vector3.right }, tag.Split('=')[0], tag.Split('=')[1])));
        }

        [Fact]
        public void RoadWidthFollowsTheLanesAndSegmentsAreCutAtBothEnds()
        {
            // One lane's width in world units.
            float lane = _data.Meters(Navigation.roadsConfig.Thickness);
            var corner = new[] { Vector3.zero, new Vector3(10, 0, 0), new Vector3(10, 0, 10) };

            // With no lane counts given, a two-way road is expected to be two lanes wide and a
            // one-way road one lane.
            Assert.Equal(2 * lane, Road(1, false, 0, corner).GetRoadThickness(), 4);
            Assert.Equal(lane, Road(2, false, 0, corner, "oneway", "yes", true).GetRoadThickness(), 4);
            // A two-way road tagged with its total lanes only takes half of them each way.
            RoadData fourLanes = new OsmRoadConverter(Navigation.roadsConfig, _data.Mapper).Convert(new OsmRoad { Tags = new Dictionary<string, string> { { "highway", "primary" }, { "lanes", "4" } },
                Geometry = new[] { new OsmPolygon { Polygon = new OsmGeometry { Points = new[] { new GeoMetersCoordinates(0, 0), new GeoMetersCoordinates(10, 0) } } } } });
            Assert.Equal((2, 2), (fourLanes.ForwardLanes, fourLanes.BackwardLanes));
            Assert.Equal(4 * lane, fourLanes.GetRoadThickness(), 4);
            // Cutting 2 units from each end of the corner road (0,0,0)-(10,0,0)-(10,0,10) leaves
            // (2,0,0)-(10,0,0) and (10,0,0)-(10,0,8).
            AssertNear(new[] { new Vector3(2, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 8) },
                Road(3, false, 0, corner).GetAvailableSegments(2).SelectMany(s => new[] { s.a, s.b }));
            // The road is 20 long; cutting 10 at each end leaves nothing.
            Assert.Empty(Road(4, false, 0, corner).GetAvailableSegments(10));
        }

        [Fact]
        public void TunnelPiecesLinkIntoChainsWhateverTheirDirection()
        {
            // Points 20 units apart along x.
            Vector3 P(int i) => new Vector3(20 * i, 0, 0);
            // The first and last pieces run against the middle one; alone shares no point with the
            // others.
            RoadData middle = Road(1, true, 0, new[] { P(1), P(2) }), first = Road(2, true, 0, new[] { P(1), P(0) });
            RoadData last = Road(3, true, 0, new[] { P(3), P(2) }), alone = Road(4, true, 0, new[] { P(5), P(6) });
            // The roads only get navigation nodes once they are added to a graph and scanned,
            // which linking needs.
            var graph = new RoadGraph { active = AstarPathExtensions.GetActiveSafe() };
            foreach (RoadData road in new[] { middle, first, last, alone }) graph.Add(road);
            graph.Scan();

            List<TunnelsChain> chains = TunnelsLinker.Link(new List<RoadData> { middle, first, last, alone });
            // The chain is ordered first, middle, last whatever direction each piece runs.
            Assert.Equal(new[] { first, middle, last }, chains[0].Chain);
            // The first chain runs from P(0) to P(3) with P(1) and P(2) next to its ends; the lone
            // piece forms its own chain from P(5) to P(6).
            AssertNear(new[] { P(0), P(1), P(3), P(2), P(5), P(6) }, new GraphNode[] { chains[0].StartingNode, chains[0].SecondNode,
                chains[0].EndingNode, chains[0].SecondLastNode, chains[1].StartingNode, chains[1].EndingNode }.Select(n => (Vector3)n.position));
            // Asking for the other end with a node that is not one of the road's ends throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => middle.GetOtherNode(alone.FromNavNode));
        }

        [Fact]
        public void AtAJunctionAtTheRoadsEndTheAngleAndPointsFollowItsLastSegment()
        {
            RoadData corner = Road(1, false, 0, new[] { Vector3.zero, new Vector3(10, 0, 0), new Vector3(10, 0, 10) });
            RoadData east = Road(2, false, 0, new[] { new Vector3(10, 0, 10), new Vector3(20, 0, 10) });
            var graph = new RoadGraph { active = AstarPathExtensions.GetActiveSafe() };
            graph.Add(corner);
            graph.Add(east);
            graph.Scan();

            // Leaving the junction, the corner road heads south and the other road east.
            Assert.Equal(270f, corner.AngleBetweenRoads(east, corner.ToNavNode), 3);
            // Ordered from the given end, the corner road's points come out reversed.
            AssertNear(new[] { new Vector3(10, 0, 10), new Vector3(10, 0, 0), Vector3.zero }, corner.GetPointsOrdered(corner.ToNavNode));
        }

        [Fact]
        public void BridgeLinesStopAroundARingAndRampShortBridgesDownToTheirEnds()
        {
            Vector3 P(int x, int z) => new Vector3(x, 0, z);
            // Three roads on layer 1 that close into a triangle.
            RoadData[] ring = { Road(1, false, 1, new[] { P(0, 0), P(30, 0) }), Road(2, false, 1, new[] { P(30, 0), P(0, 30) }), Road(3, false, 1, new[] { P(0, 30), P(0, 0) }) };
            // A 15-unit bridge on layer 1, joined on each side to a road on layer 0.
            RoadData bridge = Road(5, false, 1, new[] { P(100, 0), P(115, 0) });
            RoadData[] all = ring.Append(Road(4, false, 0, new[] { P(90, 0), P(100, 0) })).Append(bridge).Append(Road(6, false, 0, new[] { P(115, 0), P(125, 0) })).ToArray();
            var graph = new RoadGraph { active = AstarPathExtensions.GetActiveSafe() };
            foreach (RoadData road in all) graph.Add(road);
            graph.Scan();

            // The fixture's generator instance is run on these hand-made roads only.
            List<EasyRoadDraft> lines = Gen.GetInstance<EasyRoadsGenerator>().GetRoadLines(all.ToList(), CancellationToken.None);
            // The line rooted at the ring's first road takes up all three ring roads.
            Assert.Equal(ring, Assert.Single(lines, l => l.RootRoad == ring[0]).UsedRoads.OrderBy(r => r.Id));
            // A bridge of 15 units is split once: both its ends are on layer 0, its middle on the bridge's layer.
            Assert.Equal(new[] { 0f, 6f, 0f }, Assert.Single(lines, l => l.RootRoad == bridge).Points.Select(p => p.y));
        }

        /// <summary>
        /// One tag, the id as both ID and OsmId, zero lane counts, and the given one-way, tunnel
        /// and layer values.
        /// </summary>
        private RoadData Road(long id, bool tunnel, int layer, Vector3[] positions, string key = "highway", string value = "service", bool oneWay = false) =>
            new RoadData(new OsmRoad { ID = id, OsmId = id, Tags = new Dictionary<string, string> { { key, value } } }, positions.ToList(),
                new RoadData.ConvertedOsmRoadData(0, 0, oneWay, tunnel, false, layer), 1, _data.Mapper, Navigation.roadsConfig.Thickness);

        /// <summary>
        /// Compares the vectors' string forms, so values that print the same count as equal despite
        /// tiny float differences.
        /// </summary>
        private static void AssertNear(IEnumerable<Vector3> expected, IEnumerable<Vector3> actual) =>
            Assert.Equal(expected.Select(v => v.ToString()), actual.Select(v => v.ToString()));

        /// <summary>
        /// Breadth-first search along outgoing connections only, so a one-way link is followed in
        /// one direction.
        /// </summary>
        private static HashSet<GraphNode> Reachable(GraphNode start)
        {
            var seen = new HashSet<GraphNode> { start };
            var open = new Queue<GraphNode>(seen);
            while (open.Count > 0) open.Dequeue().GetConnections(n => { if (seen.Add(n)) open.Enqueue(n); });
            return seen;
        }

        private static bool InTriangle(Vector2 p, Vector3 a, Vector3 b, Vector3 c)
        {
            // Cross product of (w-u) and (p-u) on the ground, with p.y standing for z; its sign
            // tells which side of edge u-w the point is on.
            float Side(Vector3 u, Vector3 w) => (w.x - u.x) * (p.y - u.z) - (w.z - u.z) * (p.x - u.x);
            float ab = Side(a, b), bc = Side(b, c), ca = Side(c, a);
            // Same sign, or zero, on all three edges means inside or on an edge, whatever the
            // triangle's winding; a=(0,0), b=(1,0), c=(0,1) and p=(0.2,0.2) give 0.2, 0.6 and 0.2.
            return (ab >= 0 && bc >= 0 && ca >= 0) || (ab <= 0 && bc <= 0 && ca <= 0);
        }

        /// <summary>
        /// Returns the given rectangle as the map bound.
        /// </summary>
        private sealed class FixedBound(Rect bound) : IMapBoundProvider
        {
            public Rect GetBound() => bound;
        }
    }

    /// <summary>The town of stubs/Servers/data/town.osm placed in the generated map's space, and more generations over its data.</summary>
    public sealed class TownData(GeneratedTown town)
    {
        /// <summary>
        /// Static, so the file is loaded once and shared by every instance.
        /// </summary>
        private static readonly XElement Osm = XDocument.Load(Path.Combine(StandInServers.DataFolder, "town.osm")).Root;

        public IPositionMapper Mapper => town.SampleMap.Generator.GetInstance<IPositionMapper>();
        public IEnumerable<XElement> Ways => Osm.Elements("way");
        public IEnumerable<XElement> Nodes => Osm.Elements("node");
        /// <summary>
        /// Single throws if the id is absent or appears twice.
        /// </summary>
        public XElement Way(long id) => Ways.Single(w => (long)w.Attribute("id") == id);
        /// <summary>
        /// First throws if no way has the tag.
        /// </summary>
        public long WayWith(string key, string value) => (long)Ways.First(w => Tag(w, key) == value).Attribute("id");
        public long Member(string role) => (long)Osm.Descendants("member").First(m => (string)m.Attribute("role") == role).Attribute("ref");
        public string Tag(long way, string key) => Tag(Way(way), key);
        /// <summary>
        /// Returns null when the way has no such tag.
        /// </summary>
        public static string Tag(XElement element, string key) => (string)element.Elements("tag").FirstOrDefault(t => (string)t.Attribute("k") == key)?.Attribute("v");
        public List<long> Refs(long way) => Refs(Way(way));
        public List<long> Refs(XElement way) => way.Elements("nd").Select(n => (long)n.Attribute("ref")).ToList();
        public float Meters(Runtime.Utils.Metrics.Meter meters) => Mapper.MetricUnits.MeterToWorldUnits(meters);
        /// <summary>
        /// Points within 0.05 world units count as the same place.
        /// </summary>
        public static bool Near(Vector2 a, Vector2 b) => Vector2.Distance(a, b) < 0.05f;

        /// <summary>The outline of a closed way, without the repeated first node.</summary>
        public List<Vector2> Ring(XElement way) => Refs(way).Skip(1).Select(At).ToList();

        /// <summary>
        /// Averages the ring's points; the square (0,0), (2,0), (2,2), (0,2) gives (1,1).
        /// </summary>
        public Vector2 Centre(XElement way) => Ring(way).Aggregate(Vector2.zero, (s, p) => s + p) / Ring(way).Count;

        public Vector2 At(long node) => At(Nodes.Single(n => (long)n.Attribute("id") == node));

        /// <summary>
        /// Longitude and latitude go to Mercator meters, then through the mapper into world space,
        /// keeping only the ground X and Z.
        /// </summary>
        public Vector2 At(XElement node) => Mapper.ToUnitySpace(MercatorGrid.LatLonToMeters(
            new GeoCoordinate(new Longitude((double)node.Attribute("lon")), new Latitude((double)node.Attribute("lat"))))).ToVector2XZ();

        public static bool Inside(Vector2 p, List<Vector2> ring)
        {
            bool inside = false;
            // Even-odd ray cast: j starts at the last point, so the closing edge is tested too,
            // and each edge crossing the horizontal through p to the right of p flips the result.
            for (int i = 0, j = ring.Count - 1; i < ring.Count; j = i++)
                if ((ring[i].y > p.y) != (ring[j].y > p.y) && p.x < (ring[j].x - ring[i].x) * (p.y - ring[i].y) / (ring[j].y - ring[i].y) + ring[i].x)
                    inside = !inside;
            return inside;
        }

        /// <summary>Distance on the ground from the point to the polyline.</summary>
        public static float Distance(Vector2 p, IList<Vector3> line) => Distance(p, line.Select(v => v.ToVector2XZ()).ToList());

        /// <summary>
        /// For each segment, projects p onto it with the factor clamped to 0..1 and takes the
        /// nearest result; p=(5,3) and segment (0,0)-(10,0) give factor 0.5, point (5,0), distance
        /// 3.
        /// </summary>
        public static float Distance(Vector2 p, IList<Vector2> line) => Enumerable.Range(1, line.Count - 1).Min(i =>
            Vector2.Distance(p, line[i - 1] + (line[i] - line[i - 1]) * Mathf.Clamp01(Vector2.Dot(p - line[i - 1], line[i] - line[i - 1]) / (line[i] - line[i - 1]).sqrMagnitude)));

        /// <summary>Generates the town's data again with the bound generators and the given configs (and the map config) only.</summary>
        public MapGenerator Generate(Func<MapGeneratorBuilder, MapGeneratorBuilder> bind, params GeneratorConfig[] configs)
        {
            var list = ScriptableObject.CreateInstance<MapGeneratorConfigs>();
            // The named map config asset is always added first, then the given configs.
            list.Configs.Add(town.Assets.Get<MapConfig>("GenerationMapConfig"));
            list.Configs.AddRange(configs);
            // The new generator shares the fixture's map data, position mapper and servers config,
            // with an empty provider of used points of interest.
            MapGenerator generator = bind(new MapGeneratorBuilder(list, town.MapData, Mapper, town.SampleMap.config.serversConfig, new EmptyUsedPoiProvider())).Build();
            // Runs the generation to its end before returning, so callers can read results at
            // once.
            StandInServers.RunInPlayerLoop(() => generator.GenerateAsync(new CancellationTokenSource()));
            return generator;
        }
    }
}
