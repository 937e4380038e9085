/*
 * Scatters decorations over the map bounds. The number of candidate points is
 * MaxDecorationsPerTile times the tile grid's width and height. Points are drawn with a Random
 * seeded from that setting, and any point whose land type has the water or road flag is dropped.
 * Each kept point gets a random draft, size, rotation and height scale and is added as a map
 * object.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Terrains;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Extensions;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Generators
{
    public class DecorationsGenerator : CollidingMapObjectsGenerator
    {
        private readonly IPositionMapper _positionMapper;
        private readonly LandTypeGridGenerator _landTypeGridGenerator;
        private readonly TileGrid _tileGrid;

        private readonly DecorationsConfig _config;
        private readonly Transform _decorationsParent;
        private readonly Rect _mapRect;

        public DecorationsGenerator(DecorationsConfig config, MapObjectsHolder mapObjectsHolder,
            IMapBoundProvider mapBoundProvider, IPositionMapper positionMapper,
            LandTypeGridGenerator landTypeGridGenerator, TileGrid tileGrid)
            : base(config)
        {
            _decorationsParent = mapObjectsHolder.GetParent<Decoration>();
            _config = config;
            _mapRect = mapBoundProvider.GetBound();
            _positionMapper = positionMapper;
            _landTypeGridGenerator = landTypeGridGenerator;
            _tileGrid = tileGrid;
        }

        protected override MapObjectsGeneratorConfig GetConfig() => _config;

        protected override Task GenerateAsync(CancellationToken token)
        {
            // The seed comes from MaxDecorationsPerTile, so one setting repeats the same layout
            // and changing it changes the layout.
            Random random = Random.CreateFromIndex((uint)_config.MaxDecorationsPerTile);


            // Example: 3 decorations per tile on a 4×5 grid ask for 60 points.
            foreach (Vector2 position in _mapRect.PseudoEvenlyDistributedPointsPointsInRect(
                         _config.MaxDecorationsPerTile * _tileGrid.Height * _tileGrid.Width, random,
                         new Vector2(2, 2)))
            {
                if (IsPositionValid(position))
                    CreateDecoration(position.ToVector3XZ(), random);
                
                // CreateDecoration receives a copy of the Random struct, so its draws do not
                // advance this one. This call advances the local state once per point, whether the
                // point was kept or not.
                random.NextFloat();
            }

            return Task.CompletedTask;
        }

        private bool IsPositionValid(Vector2 position)
        {
            LandType landType = _landTypeGridGenerator.GetLandType(position.ToVector3XZ());
            // A point is rejected if its land type has either flag, whatever other flags it also
            // has.
            return !landType.HasFlag(LandType.Water) && !landType.HasFlag(LandType.Road);
        }

        private void CreateDecoration(Vector3 position, Random random)
        {
            DecorationDraft decorationDraft = _config.DecorationsSet.decorationsDrafts.GetRandomElement(ref random);

            // The size is drawn in meters between the draft's minimum and maximum; the Decoration
            // is given the metric units along with it.
            var meterSize = random.NextMeter(decorationDraft.MINSize, decorationDraft.MAXSize);
            float eulerAnglesRotation = random.NextFloat(0, 360);
            float drawHeightScale = random.NextFloat(decorationDraft.MINHeightScale, decorationDraft.MAXHeightScale);

            Decoration decoration = new(decorationDraft, position, meterSize, eulerAnglesRotation,
                _positionMapper.MetricUnits, drawHeightScale)
            {
                GameObjectParent = _decorationsParent
            };

            AddMapObject(decoration, false);
        }
    }
}
