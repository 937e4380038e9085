/*
 * Holds the state for generating street name labels: the roads graph generator, the config, an
 * initially empty RTree of StreetName, a label distance converted from metres to world units, and
 * the parent transform under which labels are placed. GetConfig hands the street names config to
 * the MapObjectsGenerator base.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using RBush;
using TMPro;
using Unity.Mathematics;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    [UsedImplicitly]
    public partial class StreetNamesGenerator : MapObjectsGenerator
    {
        private readonly Navigation.RoadsGraphGenerator _roadsGraphGenerator;
        private readonly StreetNamesGeneratorConfig _config;
        /// <summary>
        /// Created empty here; StreetName supplies its rect as the Envelope used by this tree.
        /// </summary>
        private readonly RTree<StreetName> _tree;
        private readonly float _distance;
        private Transform _parent;

        public StreetNamesGenerator(Navigation.RoadsGraphGenerator roadsGraphGenerator,
            StreetNamesGeneratorConfig config, TileGrid tileGrid, IPositionMapper positionMapper,
            MapObjectsHolder mapObjectsHolder)
        {
            _roadsGraphGenerator = roadsGraphGenerator;
            _config = config;
            _tree = new RTree<StreetName>();

            // The config value is in metres and is converted to world units once, at construction.
            _distance = positionMapper.MetricUnits.MeterToWorldUnits(_config.Distance);
            _parent = mapObjectsHolder.GetParent<StreetName>();
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }
    }
}
