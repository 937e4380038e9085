/*
 * Turns each tagged point in the map data into a placed map object. The first configured points
 * set whose tag the point carries supplies a random draft, and the point's own random generator
 * drives rotation and size. Rotation is random in 0–360 degrees unless a draw falls below the
 * set's aligned fraction; in that case the roads graph generator supplies a road-aligned angle.
 * Objects are added only when their position lies inside the map bound, and Progress advances once
 * per point. The injected fields are used without checks, so they must be set before GenerateAsync
 * runs.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Generators;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace MapOperator.Runtime.Loaders
{
    public class OsmPointsObjectsLoader : MapObjectsGenerator
    {
        [GeneratorInject(false)] private MapData _mapData;
        [GeneratorInject(false)] private IPositionMapper _positionMapper;
        [GeneratorInject(false)] private OsmPointsObjectsConfig _config;
        [GeneratorInject(false)] private RoadsGraphGenerator _roadsGraphGenerator;

        private Rect _mapBound;
        private readonly Transform _osmPointsParent;

        public OsmPointsObjectsLoader(MapObjectsHolder mapObjectsHolder, IMapBoundProvider mapBoundProvider)
        {
            _mapBound = mapBoundProvider.GetBound();
            _osmPointsParent = mapObjectsHolder.GetParent<OsmPointsObject>();
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            var maximum = _mapData.GetDataTileSet().Points.Count;
            float iterator = 0;

            foreach (var amenity in _mapData.GetDataTileSet().Points)
            {
                iterator++;
                // Unity.Mathematics.Random is a struct, so this local copy holds the draw state;
                // it is passed by ref below so that picking the draft continues the same sequence.
                var random = amenity.GetRandom();

                var position = _positionMapper.ToUnitySpace(amenity.Point);

                var rotation = random.NextFloat(0, 360);

                var selectedSet = FindOsmPointsSet(amenity);
                
                // Points that match no set produce nothing but still count toward Progress.
                if (selectedSet != null)
                {
                    if (random.NextFloat() < selectedSet.Aligned2RoadFraction)
                        rotation = _roadsGraphGenerator.GetRotationAligned2Road(position, selectedSet.RoadAlignmentAngle);
                    
                    var amenityMapObject = CreateOsmPointObject(selectedSet.OsmPointDrafts.GetRandomElement(ref random), position, rotation, amenity);
                    
                    // The object is built before the bound test; Rect.Contains with allowInverse
                    // set to true also matches a bound with negative width or height.
                    if (_mapBound.Contains(position.ToVector2XZ(), true))
                        AddMapObject(amenityMapObject);
                }

                // A float counter avoids integer division; with no points the loop never runs, so
                // maximum is never zero here.
                Progress = iterator / maximum;
            }

            return Task.CompletedTask;
        }

        private OsmPointsSet FindOsmPointsSet(OsmPoint amenity)
        {
            foreach (var osmPointsSet in _config.OsmPointsSets)
                if (amenity.Tags.ContainsOsmTag(osmPointsSet.Tag)) return osmPointsSet;

            return null;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        private OsmPointsObject CreateOsmPointObject(MapObjectDraft draft, Vector3 position, float rotation, OsmPoint osmPoint)
        {
            var size = osmPoint.GetRandom().NextMeter(draft.MINSize, draft.MAXSize);
            return new OsmPointsObject(osmPoint, draft, position, size, rotation, _positionMapper.MetricUnits) {GameObjectParent = _osmPointsParent};
        }
    }
}
