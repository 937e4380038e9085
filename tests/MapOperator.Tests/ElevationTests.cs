/*
 * Tests terrain generation and placement on terrain, mostly over the shared generated town.
 * Neighbouring terrain tiles must meet at equal heights, and buildings with their entrances and
 * roof elements must sit on the terrain. One water plane must cover the grid, and bridge pillars
 * must stand only under bridges. One test runs its own generation with terrain elevation switched
 * off and expects flat tiles and no merged elevation generator. Another adds an unresolvable type
 * to the fixture's terrain offset config and removes it again in `finally`.
 */
using System.Collections.Generic;
using System.Linq;
using MapOperator.Runtime.Generators.Elevation;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;
using Xunit;

namespace MapOperator.Tests
{
    [Collection(nameof(GeneratedTown))]
    public class ElevationTests
    {
        private readonly GeneratedTown _town;

        public ElevationTests(GeneratedTown town) => _town = town;

        [Fact]
        public void NeighbouringTilesHaveTheSameHeightsAlongTheirSharedEdge()
        {
            ElevationTile[,] tiles = _town.SampleMap.Generator.GetInstance<MergedElevationGenerator>().Terrains;
            var all = tiles.Cast<ElevationTile>().ToList();
            // At least one non-zero height is required, so equal edges cannot come from terrain
            // that is flat throughout.
            Assert.Contains(all, t => Heights(t).Cast<float>().Any(h => h > 0f));
            int pairs = 0;
            // Pairs each tile with any tile whose position lies exactly one tile size further
            // along x at the same z, that is its east neighbour.
            foreach (var left in all)
            foreach (var right in all.Where(r => Mathf.Abs(r.GameObject.transform.position.x - left.GameObject.transform.position.x - left.Size) < 0.01f &&
                                                 Mathf.Abs(r.GameObject.transform.position.z - left.GameObject.transform.position.z) < 0.01f))
            {
                float[,] a = Heights(left), b = Heights(right);
                // Unity's `GetHeights` indexes as [z, x], so column `res - 1` is the left tile's
                // east edge and column 0 the right tile's west edge. Multiplying by `size.y`
                // compares heights in metres, to three decimals.
                int res = a.GetLength(0);
                for (int z = 0; z < res; z++)
                    Assert.Equal(a[z, res - 1] * left.TerrainData.size.y, b[z, 0] * right.TerrainData.size.y, 3);
                pairs++;
            }
            // Without this check, a layout in which no east neighbours were found would pass
            // vacuously.
            Assert.True(pairs > 0);
        }

        private static float[,] Heights(ElevationTile tile) =>
            tile.TerrainData.GetHeights(0, 0, tile.TerrainData.heightmapResolution, tile.TerrainData.heightmapResolution);

        [Fact]
        public void WithoutTerrainElevationEachTileOfTheGridAndBorderIsFlatTerrain()
        {
            using var servers = StandInServers.Start();
            var sampleMap = servers.StartSampleMap(StandInServers.Settings());
            // The setting is changed before `Generate`, so the whole run goes without elevation.
            sampleMap.config.UseTerrainElevation = false;
            StandInServers.RunInPlayerLoop(() => sampleMap.Generate(StandInServers.TownStartTile));

            ElevationTile[,] tiles = sampleMap.Generator.GetInstance<ElevationTilesGenerator>().GetResult();
            // The start's 3x3 grid with its border.
            Assert.Equal(25, tiles.Length);
            Assert.All(tiles.Cast<ElevationTile>(), t => Assert.All(Heights(t).Cast<float>(), h => Assert.Equal(0f, h)));
            // With elevation off, no merged elevation generator is created, and `GetInstance`
            // throws for it.
            Assert.Throws<System.ArgumentException>(() => sampleMap.Generator.GetInstance<MergedElevationGenerator>());
        }

        [Fact]
        public void ABuildingIsMovedToTheLowestTerrainHeightUnderItsFoot()
        {
            var elevation = _town.SampleMap.Generator.GetInstance<MergedElevationGenerator>();
            // Picks the first placed building whose foundation nodes all have a terrain height;
            // `First` throws if none exists.
            var building = _town.SampleMap.Generator.GetInstance<Runtime.Generators.Buildings.BuildingsGenerator>().Buildings
                .First(b => b.GameObject != null && b.Data.UnitySpacePosition.FoundationPolygon.Nodes.All(n => elevation.GetElevationForPoint(n.ToVector3XZ(), out _)));
            float lowest = building.Data.UnitySpacePosition.FoundationPolygon.Nodes
                .Select(n => { elevation.GetElevationForPoint(n.ToVector3XZ(), out float h); return h; }).Min();
            Assert.True(lowest > 0f);
            // The building stands at the minimum of its nodes' terrain heights, to two decimals.
            Assert.Equal(lowest, building.GameObject.transform.position.y, 2);
            // Entrances and roof elements move with their buildings, once.
            var buildings = _town.SampleMap.Generator.GetInstance<Runtime.Generators.Buildings.BuildingsGenerator>().Buildings.Where(b => b.GameObject != null).ToList();
            Assert.Contains(buildings, b => b.Entrances.Count > 0 && b.RoofElements.Count > 0);
            // Measured from the building's base plus `MinHeight`, each entrance sits between −0.01
            // and the building's height.
            Assert.All(buildings, b => Assert.All(b.Entrances, e =>
                Assert.InRange(e.GameObject.transform.position.y - b.GameObject.transform.position.y - b.Data.MinHeight, -0.01f, b.Data.Height)));
            // Each roof element sits between the building's height (less 0.01) and twice that
            // height.
            Assert.All(buildings, b => Assert.All(b.RoofElements, r =>
                Assert.InRange(r.Position.y - b.GameObject.transform.position.y - b.Data.MinHeight, b.Data.Height - 0.01f, 2 * b.Data.Height)));
        }

        [Fact]
        public void AnElevationEntryWhoseTypeNameDoesNotResolveIsSkipped()
        {
            // The config asset is shared with the fixture, so both additions are removed again in
            // `finally`.
            var config = _town.Assets.Get<Runtime.Configs.TerrainOffsetConfig>();
            config.MapObjectTypes.Add("MapOperator.Runtime.MapObjects.NoSuchObject");
            // Duplicating the first strategy keeps the type and strategy lists the same length.
            config.ElevationStrategies.Add(config.ElevationStrategies[0]);
            try
            {
                // The configured entries but the unresolved one, and the default strategy.
                Assert.Equal(config.MapObjectTypes.Count, _town.SampleMap.Generator.GetInstance<TerrainOffsetGenerator>().GetStrategies().Count);
            }
            finally
            {
                config.MapObjectTypes.RemoveAt(config.MapObjectTypes.Count - 1);
                config.ElevationStrategies.RemoveAt(config.ElevationStrategies.Count - 1);
            }
        }

        [Fact]
        public void OnePlaneOfWaterCoversTheGridWithItsBorderAtTheLowestWaterLevel()
        {
            var generator = _town.SampleMap.Generator;
            // `Single` requires the water parent to hold exactly one child.
            Transform plane = Assert.Single(generator.GetInstance<MapObjectsHolder>().GetParent<WaterMesh>().Cast<Transform>());
            // `true` includes the border, so the plane must span the whole bordered grid. The
            // rect's y axis corresponds to world z.
            Rect grid = _town.MapData.TileGrid.GetGridBound(generator.GetInstance<IPositionMapper>(), true);
            Bounds water = plane.GetComponent<MeshRenderer>().bounds;
            Assert.Equal(grid.width, water.size.x, 1);
            Assert.Equal(grid.height, water.size.z, 1);
            Assert.Equal(grid.center.x, water.center.x, 1);
            Assert.Equal(grid.center.y, water.center.z, 1);
            float? level = generator.GetInstance<MergedElevationGenerator>().MinWaterHeight;
            // `MinWaterHeight` is nullable; when it is null, the comparison is false and the
            // assert fails.
            Assert.True(level > 0f);
            Assert.Equal(level.Value, plane.position.y, 2);
        }

        [Fact]
        public void PillarsStandUnderTheBridgeAndNoneOnARoad()
        {
            var generator = _town.SampleMap.Generator;
            List<EasyRoadDraft> bridges = generator.GetInstance<EasyRoadsGenerator>().GetResult();
            Transform parent = generator.GetInstance<MapObjectsHolder>().GetParent<BridgePillar>();
            var pillars = Enumerable.Range(0, parent.childCount).Select(i => parent.GetChild(i).position.ToVector2XZ()).ToList();
            var segments = generator.GetInstance<RoadsGraphGenerator>().RoadGraph.RoadSegmentsTree.Search();
            Assert.NotEmpty(pillars);
            foreach (var pillar in pillars)
            {
                // Finds the bridge whose polyline passes within 0.01 of the pillar. `First` throws
                // if the pillar lies on no bridge.
                var bridge = bridges.First(d => Enumerable.Range(1, d.Points.Count - 1)
                    .Any(i => Runtime.Utils.Geometry.Distance.PointSegment(pillar, new Runtime.Utils.Geometry.Segment2(d.Points[i - 1].ToVector2XZ(), d.Points[i].ToVector2XZ())) < 0.01f));
                // No road segment that the bridge does not itself carry may pass within 0.5 m of
                // the pillar.
                Assert.DoesNotContain(segments, s => !bridge.UsedRoads.Contains(s.RoadData) && Runtime.Utils.Geometry.Distance.PointSegment(pillar, s.Segment) < 0.5f);
            }
        }
    }
}
