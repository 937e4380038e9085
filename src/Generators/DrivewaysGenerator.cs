/*
 * Builds a driveway from each building entrance toward that entrance's nearest road point. First,
 * InsertDrivewaysData collects segments, trimmed at the road end by road and pavement thickness
 * and kept only when their length is above zero and below MaxLength. Then each segment becomes a
 * Driveway map object under the driveways parent, with progress reported per segment.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Generators.Buildings;
using MapOperator.Runtime.Generators.Entrances;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Generators.Navigation;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class DrivewaysGenerator : MapObjectsGenerator
    {
        /// <summary>
        /// _driveways holds the created objects, and _drivewaysData holds the segments gathered
        /// before any object is created.
        /// </summary>
        private readonly List<Driveway> _driveways = new List<Driveway>();
        private readonly List<Segment2> _drivewaysData;
        [GeneratorInject(false)] private readonly BuildingsGenerator _buildingsGenerator;
        private readonly DrivewaysConfig _config;
        private readonly Transform _drivewaysParent;
        [GeneratorInject(false)] private RoadsGraphGenerator _roadsGraphGenerator;
        [GeneratorInject(false)] private EntrancesGenerator _entrancesGenerator;
        private readonly IPositionMapper _positionMapper;

        private readonly float _drivewayUnityWidth;
        private readonly float _roadThickness;

        public DrivewaysGenerator(DrivewaysConfig config, IPositionMapper positionMapper,
            MapObjectsHolder mapObjectsHolder, NavigationConfig navigationConfig)
        {
            _positionMapper = positionMapper;
            _drivewaysData = new List<Segment2>();
            _config = config;
            _drivewaysParent = mapObjectsHolder.GetParent<Driveway>();
            _drivewayUnityWidth = _config.DrivewayWidth.AsWorldUnits(_positionMapper);
            // The trim distance is the road thickness plus the pavement thickness, both converted
            // to world units once here.
            _roadThickness = navigationConfig.roadsConfig.Thickness.AsWorldUnits(_positionMapper) +
                             _config.PavementThickness.AsWorldUnits(_positionMapper);
        }

        protected override MapObjectsGeneratorConfig GetConfig() => _config;

        protected override async Task GenerateAsync(CancellationToken token)
        {
            // All segments are gathered first, so the progress below divides by the final count.
            InsertDrivewaysData();

            for (int i = 0; i < _drivewaysData.Count; i++)
            {
                // Progress is set before each driveway; for example, 4 driveways report 0, 0.25,
                // 0.5 and 0.75, and then 1 after the loop.
                Progress = (float)i / _drivewaysData.Count;
                await CreateDriveway(_drivewaysData[i], token);
            }

            Progress = 1;
        }

        private Task CreateDriveway(Segment2 data, CancellationToken token)
        {
            // Width uses the value converted in the constructor, while YAltitude is passed as
            // configured.
            Driveway driveway = new(_config.Prefab, _config.Material, data,
                _drivewayUnityWidth, _config.YAltitude);
            driveway.GameObjectParent = _drivewaysParent;
            _driveways.Add(driveway);
            AddMapObject(driveway);
            return Task.CompletedTask;
        }

        private void InsertDrivewaysData()
        {
            for (var i = 0; i < _buildingsGenerator.Buildings.Count; i++)
            {
                foreach (Entrance entrance in _buildingsGenerator.Buildings[i].Entrances)
                {
                    Segment2 driveway = GetDrivewaySegment(entrance.Position, entrance.GetNearestRoadPoint());
                    // Driveway length is compared after the setback, so an entrance further than
                    // MaxLength from the road edge, or within the setback, gets no driveway.
                    if (driveway.Length > 0 && driveway.Length < _config.MaxLength.AsWorldUnits(_positionMapper))
                        _drivewaysData.Add(driveway);
                }
            }
        }

        private Segment2 GetDrivewaySegment(Vector3 start, Vector3 end)
        {
            // Only X and Z are kept, so the heights of the entrance and the road point play no
            // part in length or trimming.
            var startWorldPoint = new Vector2(start.x, start.z);
            Segment2 driveway = new(startWorldPoint, new Vector2(end.x, end.z));
            // This trims the segment end to leave _roadThickness free. Example: a length of 10 and
            // a thickness of 1.5 give a fraction of 0.85. A segment no longer than the thickness
            // shrinks to its start.
            float fraction = driveway.Length > _roadThickness ? (driveway.Length - _roadThickness) / driveway.Length : 0;
            return new Segment2(startWorldPoint, driveway.GetPoint(fraction));
        }
    }
}
