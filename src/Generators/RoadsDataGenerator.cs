/*
 * Converts each OSM road in the map data's tile set into RoadData and keeps it only if its first
 * or last point lies inside the map bound. The converter is built inside GenerateAsync from the
 * navigation roads config and the position mapper. The list is therefore filled synchronously, and
 * the method returns an already completed task. GetResult returns that list, or null before
 * GenerateAsync has run. The injected map data and navigation config must be set before
 * generation, since both are dereferenced without checks.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class RoadsDataGenerator : Generator, IHasResult<List<RoadData>>
    {
        [GeneratorInject(false)] private readonly MapData _mapData;
        [GeneratorInject(false)] private readonly NavigationConfig _navigationConfig;

        private readonly IPositionMapper _positionMapper;

        private OsmRoadConverter _osmRoadConverter;
        private List<RoadData> _roads;

        private Rect _mapBound;

        public RoadsDataGenerator(IMapBoundProvider mapBoundProvider, IPositionMapper positionMapper)
        {
            _positionMapper = positionMapper;
            // Rect is a struct, so the bound is copied once here and later bound changes in the
            // provider do not affect filtering.
            _mapBound = mapBoundProvider.GetBound();
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            _osmRoadConverter = new OsmRoadConverter(_navigationConfig.roadsConfig, _positionMapper);
            ConvertToRoads(_mapData.GetDataTileSet().Roads);

            return Task.CompletedTask;
        }

        private void ConvertToRoads(IEnumerable<OsmRoad> data)
        {
            // A fresh list on every run, so a second run replaces earlier results instead of
            // appending.
            _roads = new List<RoadData>();

            foreach (OsmRoad osmRoad in data)
            {
                RoadData roadData = _osmRoadConverter.Convert(osmRoad);
                // Only the two end points are tested, on the XZ plane. A road that crosses the
                // bound with both ends outside is dropped, and a road with one end inside is kept
                // whole.
                if (_mapBound.Contains(roadData.Positions[0].ToVector2XZ()) ||
                    _mapBound.Contains(roadData.Positions[roadData.Positions.Count - 1].ToVector2XZ()))
                {
                    _roads.Add(roadData);
                }
            }
        }

        public List<RoadData> GetResult()
        {
            return _roads;
        }
    }
}
