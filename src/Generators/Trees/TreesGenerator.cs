/*
 * Builds the list of placed trees through AddTree, which picks a draft by weight, draws height and
 * rotation, and keeps the tree only if AddMapObject accepts it. Acceptance depends on what was
 * placed before, so the earlier passes win contested spots. Mapped points and forest lands each
 * draw from a Random made from that object. Street and per-tile trees share the generator's
 * _random, so each of their draws depends on how many came before.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Terrains;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators.Trees
{
    /// <summary>
    /// Places the trees of the map, in this order: at the OSM points carrying one of the configured
    /// tags (mapped single trees), at the street positions StreetTreesGenerator picks beside the
    /// roads, in the configured forest lands at their density, and a random number of trees (from
    /// the configured minimum to maximum) at random spots of each tile. Every spot but the mapped
    /// ones is skipped on water or road. A tree that collides with an object placed before is
    /// dropped. Draws are seeded (points and lands by their ids), so a map repeats for its seed.
    /// </summary>
    public class TreesGenerator : CollidingMapObjectsGenerator, IHasResult<List<Tree>>
    {
        /// <summary>
        /// None of the three is set in the constructor; GenerateAsync reads all of them, so they
        /// must be assigned before it runs.
        /// </summary>
        [GeneratorInject(false)] private MapData _mapData;
        [GeneratorInject(false)] private StreetTreesGenerator _streetTreesGenerator;
        [GeneratorInject(false)] private LandsDataGenerator _landsDataGenerator;

        private readonly TreesConfig _config;
        private readonly IPositionMapper _positionMapper;
        private readonly TileGrid _tileGrid;
        private readonly LandTypeGridGenerator _landTypeGridGenerator;
        private readonly Transform _treesParent;
        private readonly List<Tree> _trees = new List<Tree>();
        /// <summary>
        /// Not readonly because it is passed by ref and advanced; Unity.Mathematics.Random is a
        /// struct, so a readonly field would hand out copies that never move on.
        /// </summary>
        private Random _random;

        public TreesGenerator(TreesConfig config, IPositionMapper positionMapper, MapObjectsHolder mapObjectsHolder,
            TileGrid tileGrid, LandTypeGridGenerator landTypeGridGenerator, RNGProvider rngProvider) : base(config)
        {
            _config = config;
            _positionMapper = positionMapper;
            _tileGrid = tileGrid;
            _landTypeGridGenerator = landTypeGridGenerator;
            _treesParent = mapObjectsHolder.GetParent<Tree>();
            _random = rngProvider.GetRNG(this);
        }

        public List<Tree> GetResult()
        {
            return _trees;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            GenerateAtPoints();
            // Progress jumps in fixed quarters per pass, not in proportion to the work done.
            Progress = 0.25f;
            // Cancellation is checked only between passes and after each land, not inside the
            // point or per-tile loops.
            token.ThrowIfCancellationRequested();

            foreach (Vector2 position in _streetTreesGenerator.Positions)
            {
                // Passing _random by ref makes each street tree advance the shared state used
                // later by GenerateRandomPerTile.
                if (IsFree(position)) AddTree(position, ref _random);
            }

            Progress = 0.5f;
            token.ThrowIfCancellationRequested();

            GenerateInForests(token);
            Progress = 0.75f;

            GenerateRandomPerTile();
            return Task.CompletedTask;
        }

        private void GenerateAtPoints()
        {
            OsmTag[] tags = _config.GenerateAtTags;
            if (tags == null || tags.Length == 0) return;

            foreach (OsmPoint point in _mapData.GetDataTileSet().Points)
            {
                foreach (OsmTag tag in tags)
                {
                    // The break below means a point matching several tags still gets only one
                    // tree.
                    if (!point.Tags.ContainsOsmTag(tag)) continue;

                    Random random = point.GetRandom();
                    // Mapped points skip IsFree, so they are placed even on water or road cells.
                    AddTree(_positionMapper.ToUnitySpace(point.Point).ToVector2XZ(), ref random);
                    break;
                }
            }
        }

        /// <summary>
        /// The density counts trees per 1000 square units of the land's outline (holes left out):
        /// 5000 units at density 2 give 10 trees. A land matching several forest types takes the
        /// first.
        /// </summary>
        private void GenerateInForests(CancellationToken token)
        {
            TreesConfig.ForestCoveredLand[] forestTypes = _config.GenerateAtLandTypes;
            if (forestTypes == null || forestTypes.Length == 0) return;

            foreach (LandData land in _landsDataGenerator.GetLands())
            {
                foreach (TreesConfig.ForestCoveredLand forestType in forestTypes)
                {
                    if (!land.Tags.ContainsOsmTag(forestType.LandTag)) continue;

                    // Mathf.RoundToInt rounds halves to even: 1250 units at density 2 give 2.5,
                    // which becomes 2 trees.
                    int count = Mathf.RoundToInt(
                        land.UnitySpacePosition.FoundationPolygon.SurfaceWithoutHoles * 0.001f * forestType.Density);
                    var mesh = land.GetMeshDraft();
                    Random random = land.GetRandom();
                    // random is passed by value here, so the sampling works on a copy and
                    // AddTree's draws start from the same state.
                    foreach (Vector2 position in Utils.Geometry.GeometryUtility.GetRandomPointsInPolygon(
                                 mesh.vertices.ToVectors2XZ(), mesh.triangles, count, random))
                    {
                        if (IsFree(position)) AddTree(position, ref random);
                    }

                    break;
                }

                token.ThrowIfCancellationRequested();
            }
        }

        private void GenerateRandomPerTile()
        {
            // Bounds given in reverse are swapped: min 5 and max 2 act as 2 to 5; max is 0 only
            // when both are 0.
            uint min = System.Math.Min(_config.minRandomTreesPerTile, _config.maxRandomTreesPerTile);
            uint max = System.Math.Max(_config.minRandomTreesPerTile, _config.maxRandomTreesPerTile);
            if (max == 0) return;

            foreach (UnityTile tile in _tileGrid)
            {
                float tileSize = _positionMapper.GetUnityTileSize(tile.GetTsmCoordinate());
                Vector3 corner = tile.GetWorldLeftCornerPosition(tileSize);
                // NextInt excludes its upper bound, hence the + 1: with min 2 and max 5 the count
                // is 2, 3, 4 or 5.
                int count = _random.NextInt((int)min, (int)max + 1);
                for (int i = 0; i < count; i++)
                {
                    // Spots are uniform over the tile's square, measured from its left corner
                    // along x and z.
                    var position = new Vector2(corner.x + _random.NextFloat(0, tileSize),
                        corner.z + _random.NextFloat(0, tileSize));
                    if (IsFree(position)) AddTree(position, ref _random);
                }
            }
        }

        private bool IsFree(Vector2 position)
        {
            LandType landType = _landTypeGridGenerator.GetLandType(position.ToVector3XZ());
            // LandType is tested as flags: a cell is free only when neither the Water nor the Road
            // bit is set.
            return (landType & (LandType.Water | LandType.Road)) == 0;
        }

        private void AddTree(Vector2 position, ref Random random)
        {
            MapObjectDraft draft = _config.TreeSet.Trees.GetRandomElement(ref random);
            // A null draft places nothing, but the draw has already advanced random.
            if (draft == null) return;

            Meter height = random.NextMeter(draft.MINSize, draft.MAXSize);
            float rotation = random.NextFloat(0, 360);
            var tree = new Tree(draft, position.ToVector3XZ(), height, rotation, _positionMapper.MetricUnits)
            {
                GameObjectParent = _treesParent
            };
            // Only trees that AddMapObject accepts reach _trees, so GetResult lists just the
            // placed trees.
            if (AddMapObject(tree))
            {
                _trees.Add(tree);
            }
        }
    }
}
