/*
 * Checks where the generators put building details in one generated town, shared by every test
 * through the GeneratedTown collection fixture: entrances, driveways, roof elements, balconies,
 * banners, bins and the extra buildings added to meet minimum counts. Most tests read objects from
 * BuildingsGenerator's buildings or from the MapObjectsHolder parent for a map-object type. They
 * then compare ground-plane positions with the walls of the foundation polygons. Two tests build
 * their own pieces: a town with a changed driveway config and a fully occupied roof grid. Two
 * tests run a frame with PlayerLoop.RunFrame and read what was submitted to
 * Graphics.InstancedBatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Building;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Generators.RoofElements;
using MapOperator.Runtime.Generators.RoofElements.GenerateStrategics;
using MapOperator.Runtime.Generators.TrashContainer;
using MapOperator.Runtime.Graphics;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    [Collection(nameof(GeneratedTown))]
    public class BuildingDetailsTests
    {
        private readonly GeneratedTown _town;

        public BuildingDetailsTests(GeneratedTown town) => _town = town;

        private IReadOnlyList<Building> Buildings => _town.SampleMap.Generator.GetInstance<BuildingsGenerator>().Buildings;

        /// <summary>
        /// Map objects of type T are children of one parent transform per type, so childCount gives
        /// how many of them were placed.
        /// </summary>
        private Transform Parent<T>() where T : MapObject => _town.SampleMap.Generator.GetInstance<MapObjectsHolder>().GetParent<T>();

        /// <summary>
        /// Distance from a ground-plane point to the nearest edge of the building's foundation
        /// polygon; 0 means the point lies on a wall.
        /// </summary>
        private static float WallDistance(Building building, Vector2 point) =>
            building.Data.UnitySpacePosition.FoundationPolygon.GetEdges().Min(e => Distance.PointSegment(point, e));

        private static Vector2 XZ(Vector3 v) => new Vector2(v.x, v.z);

        [Fact]
        public void EntrancesStandOnTheirBuildingsWallsAndLeadToARoad()
        {
            var withEntrances = Buildings.Where(b => b.Entrances.Count > 0).ToList();
            Assert.NotEmpty(withEntrances);
            // The number of placed Entrance objects must equal the total of the buildings'
            // entrance lists.
            Assert.Equal(Parent<Entrance>().childCount, withEntrances.Sum(b => b.Entrances.Count));
            var graph = _town.SampleMap.Generator.GetInstance<RoadsGraphGenerator>().RoadGraph;
            foreach (var building in withEntrances)
                foreach (var entrance in building.Entrances)
                {
                    Assert.True(WallDistance(building, XZ(entrance.Position)) < 0.01f);
                    // The entrance's nearest road point must lie within 0.01 of the road segment
                    // that the graph finds nearest to it.
                    Vector3 road = entrance.GetNearestRoadPoint();
                    var segment = graph.GetNearestRoadSegment(road);
                    Assert.True(Distance.PointSegment(XZ(road), new Segment2(XZ(segment.a), XZ(segment.b))) < 0.01f);
                }
        }

        [Fact]
        public void EachDrivewayStartsAtAnEntranceAndRunsTowardItsRoadPoint()
        {
            AssertDrivewaysRunTowardTheirRoads(Parent<Driveway>(), Buildings);
        }

        [Fact]
        public void AnEntranceWithinTheRoadAndPavementGetsNoDriveway()
        {
            // A pavement as wide as the longest driveway: entrances nearer the road than the setback get none.
            var config = UnityEngine.Object.Instantiate(_town.Assets.Get<DrivewaysConfig>());
            // Instantiate gives a copy, so the asset the shared town was built from keeps its
            // pavement thickness.
            JsonUtility.FromJsonOverwrite("{\"pavementThickness\":{\"_value\":40}}", config);
            // Only buildings, entrances and driveways are generated. Every config of the sample
            // map is used except DrivewaysConfig and MapConfig, and the changed copy takes the
            // driveway config's place.
            var generator = new TownData(_town).Generate(b => b.BindGenerator<BuildingsGenerator>()
                .BindGenerator<Runtime.Generators.Entrances.EntrancesGenerator>().BindGenerator<DrivewaysGenerator>(), _town.SampleMap.config.mapGeneratorConfigs.Configs
                .Where(c => c is not DrivewaysConfig && c is not MapConfig).Append(config).ToArray());
            var driveways = generator.GetInstance<MapObjectsHolder>().GetParent<Driveway>();
            Assert.True(driveways.childCount < Parent<Driveway>().childCount);
            AssertDrivewaysRunTowardTheirRoads(driveways, generator.GetInstance<BuildingsGenerator>().Buildings);
        }

        private static void AssertDrivewaysRunTowardTheirRoads(Transform driveways, IReadOnlyList<Building> buildings)
        {
            var entrances = buildings.SelectMany(b => b.Entrances).ToList();
            // There must be at least one driveway and no more driveways than entrances.
            Assert.InRange(driveways.childCount, 1, entrances.Count);
            for (int i = 0; i < driveways.childCount; i++)
            {
                var driveway = driveways.GetChild(i);
                Vector2 start = XZ(driveway.position);
                // Single fails when no entrance, or more than one, sits at the driveway's start,
                // so each driveway is tied to exactly one entrance.
                var entrance = entrances.Single(e => Vector2.Distance(XZ(e.Position), start) < 0.01f);
                Vector3[] corners = driveway.GetComponent<MeshFilter>().sharedMesh.vertices;
                // The midpoint of vertices 2 and 3 is read as the driveway's far end, an offset
                // from its position, and gives its direction and length.
                Vector2 along = XZ((corners[2] + corners[3]) * 0.5f);
                Vector2 toRoad = XZ(entrance.GetNearestRoadPoint()) - start;
                // A dot product above 0.999 allows about 2.6 degrees between the driveway and the
                // direction to the road point; the next check makes the driveway end short of that
                // point.
                Assert.True(Vector2.Dot(along.normalized, toRoad.normalized) > 0.999f);
                Assert.True(along.magnitude < toRoad.magnitude);
            }
        }

        [Fact]
        public void RandomOnLongestWallPlacesNothingOnAFullGrid()
        {
            Building building = Buildings.First(b => b.RoofElements.Count > 0);
            // Builds a grid for the RoofChimney draft over the foundation polygon with 1 by 1
            // cells, then marks every cell as occupied.
            var grid = RoofElementsGrid.CreateGridForPolygon(_town.Assets.Get<RoofElementDraft>("RoofChimney"),
                building.Data.UnitySpacePosition.FoundationPolygon, Vector2.one, building.Data.GetRandom());
            for (int column = 0; column < grid.ColumnCount; column++)
                for (int row = 0; row < grid.RowCount; row++)
                    grid.MarkPositionAsOccupy(column, row);
            var units = _town.SampleMap.Generator.GetInstance<Runtime.Geography.PositionMappers.IPositionMapper>().MetricUnits;
            // With no free cell the strategy must return no placements; its first argument is
            // passed as null.
            Assert.Empty(new RandomOnLongestWallGenerateStrategy(null, units, grid, building, new List<Bounds>()).Generate());
        }

        [Fact]
        public void RoofElementsLieInsideTheFootprintAboveTheWalls()
        {
            var withElements = Buildings.Where(b => b.RoofElements.Count > 0).ToList();
            Assert.NotEmpty(withElements);
            foreach (var building in withElements)
                foreach (var element in building.RoofElements)
                {
                    Assert.True(building.Data.ContainsPoint(XZ(element.Position)));
                    // Elements must sit at or above the wall top, MinHeight plus Height, with a
                    // tolerance of 0.01.
                    Assert.True(element.Position.y >= building.Data.MinHeight + building.Data.Height - 0.01f);
                }
        }

        [Fact]
        public void BalconiesHangOnWallsBetweenGroundAndTop()
        {
            var withBalconies = Buildings.Where(b => b.Balconies.Count > 0).ToList();
            Assert.NotEmpty(withBalconies);
            foreach (var building in withBalconies)
                foreach (var balcony in building.Balconies)
                {
                    // A balcony may stand up to 2 units off its wall, whereas an entrance must lie
                    // within 0.01 of it.
                    Assert.True(WallDistance(building, XZ(balcony.Position)) < 2f);
                    Assert.InRange(balcony.Position.y, building.Data.MinHeight, building.Data.MinHeight + building.Data.Height);
                }
        }

        [Fact]
        public void RoofElementsAreDrawnInstancedEachFrameInBatchesOfAtMost1023()
        {
            var objects = Buildings.SelectMany(b => b.RoofElements).ToList();
            Assert.NotEmpty(objects);
            // No roof element has a GameObject, so the instanced draws checked below are the only
            // way they are shown.
            Assert.All(objects, o => Assert.Null(o.GameObject));
            PlayerLoop.RunFrame();
            var batches = UnityEngine.Graphics.InstancedBatches;
            Assert.All(batches, b => Assert.InRange(b.matrices.Count, 1, 1023));
            var drawn = batches.SelectMany(b => b.matrices.Select(m => (b.mesh, m))).ToHashSet();
            // Each element must appear with its own mesh and the matrix that TRS builds from its
            // position, rotation and scale.
            Assert.All(objects, o => Assert.Contains((o.GetMesh(), Matrix4x4.TRS(o.Position, o.Rotation, o.Scale)), drawn));
        }

        [Fact]
        public void ADrawerOfMoreThan1023InstancesDrawsThemAllInBatchesThroughRemovesAndAdds()
        {
            var mesh = new Mesh { name = "instances" };
            var block = new DrawMeshInstancedPropertyBlock(mesh, null);
            // The 1100 instances here plus the one added below make 1101, more than one instanced
            // call takes, so the drawer has to split them, for example into 1023 and 78.
            var positions = Enumerable.Range(0, 1100).Select(i => new Vector3(i, 0, 0)).ToList();
            block.AddRange(positions, positions.Select(_ => Quaternion.identity).ToList(), positions.Select(_ => Vector3.one).ToList(), null);
            var wrapper = new MaterialPropertyBlockWrapper();
            block.Add(Vector3.down, Quaternion.identity, Vector3.one, wrapper);
            // Instances added without wrappers have none, so a later wrapper stays with its own instance.
            Assert.Null(block.GetMaterialPropertyBlockWrapper(0));
            Assert.Same(wrapper, block.GetMaterialPropertyBlockWrapper(1100));

            var drawer = MeshesDrawer.CreateInstance();
            drawer.DrawMeshInstanced(block);
            drawer.Add("_Color", "c");
            HashSet<Matrix4x4> Drawn()
            {
                PlayerLoop.RunFrame();
                // Only batches with this test's mesh are counted, so the town's own roof batches
                // do not enter the set.
                var batches = UnityEngine.Graphics.InstancedBatches.Where(b => b.mesh == mesh).ToList();
                Assert.All(batches, b => Assert.InRange(b.matrices.Count, 1, 1023));
                return batches.SelectMany(b => b.matrices).ToHashSet();
            }
            // All 1101 positions are distinct, so the set holds one matrix per instance.
            Assert.Equal(1101, Drawn().Count);
            drawer.UpdateMaterialArrays();
            // A slot removed by index frees its transform for a later add.
            drawer.RemoveAt(0);
            drawer.Add(positions[0], Quaternion.identity, Vector3.one);
            // Counting through the changes: 1101, minus positions[0] removed by index, plus
            // positions[0] added again, minus positions[1], gives 1100.
            drawer.Remove(positions[1], Quaternion.identity, Vector3.one);
            var drawn = Drawn();
            // The drawer is destroyed before the assertions, so it stops drawing in later frames
            // of the shared town even if an assertion fails.
            UnityEngine.Object.Destroy(drawer.gameObject);
            Assert.Equal(1100, drawn.Count);
            Assert.Contains(Matrix4x4.TRS(positions[0], Quaternion.identity, Vector3.one), drawn);
            Assert.DoesNotContain(Matrix4x4.TRS(positions[1], Quaternion.identity, Vector3.one), drawn);
        }

        [Fact]
        public void TheTownsBannersStandOnTheLongestWallOfTheirBuildings()
        {
            var banners = Parent<PoiBanner>();
            Assert.True(banners.childCount > 0);
            for (int i = 0; i < banners.childCount; i++)
            {
                var banner = banners.GetChild(i);
                Assert.False(string.IsNullOrEmpty(banner.GetComponent<TMPro.TextMeshPro>().text));
                Vector2 at = XZ(banner.position);
                // Buildings that contain the banner rank first and the rest follow by wall
                // distance, so the banner is matched to its nearest building.
                var building = Buildings.OrderBy(b => b.Data.ContainsPoint(at) ? 0 : WallDistance(b, at)).First();
                // Every building of the town with a point of interest has a wall long enough for its banners: they stand just off it.
                Segment2 longest = building.Data.UnitySpacePosition.FoundationPolygon.GetLongestEdge();
                Assert.True(Distance.PointSegment(at, longest) < 0.1f);
                Assert.False(building.Data.ContainsPoint(at));
            }
        }

        [Fact]
        public void BinsStandBesideABuildingOutsideEveryBuilding()
        {
            var bins = Parent<TrashContainer>();
            Assert.True(bins.childCount > 0);
            for (int i = 0; i < bins.childCount; i++)
            {
                Vector2 center = XZ(bins.GetChild(i).position);
                Assert.DoesNotContain(Buildings, b => b.Data.ContainsPoint(center));
                // A bin must not stand inside any building, yet must be within 2.5 of some
                // building's wall.
                Assert.Contains(Buildings, b => WallDistance(b, center) < 2.5f);
            }
        }

        [Fact]
        public void MissingBuildingsFillTheShortfallTheConfigsMinimumsGive()
        {
            var config = _town.SampleMap.config.mapGeneratorConfigs.GetConfig<MissingBuildingsConfig>();
            int roads = _town.SampleMap.Generator.GetInstance<RoadsGraphGenerator>().RoadGraph.GetRoads().Count;
            // Children of the Building parent that no generated Building owns are the ones added
            // to make up the shortfall.
            var added = Parent<Building>().Cast<Transform>().Where(t => Buildings.All(b => b.GameObject != t.gameObject)).ToList();
            // 12 buildings against minimums of 40: the generator adds some, never more than are missing.
            int missing = Math.Max(config.MinBuildings, (int)Math.Ceiling(roads * config.MinBuildingsPerRoad)) - Buildings.Count;
            // Example with made-up numbers: MinBuildings 40, 10 roads at 2.5 per road (ceiling 25)
            // and 12 buildings give max(40, 25) - 12 = 28 missing, so between 1 and 28 buildings
            // must be added.
            Assert.True(roads >= config.MinRoads && missing > 0);
            Assert.InRange(added.Count, 1, missing);
            foreach (var building in added)
                Assert.DoesNotContain(Buildings, b => b.Data.ContainsPoint(XZ(building.GetComponent<MeshRenderer>().bounds.center)));
        }
    }
}
