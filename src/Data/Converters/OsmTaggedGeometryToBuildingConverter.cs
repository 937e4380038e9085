/*
 * Converts an OSM building into BuildingData. Every geometry is mapped into Unity space with the
 * configured simplification tolerance: the first becomes the main footprint, and the rest become
 * sub-buildings that share its height, base and roof. Heights are resolved in meters from tags,
 * level counts or the config's surface-based defaults, then converted to world units. The stored
 * height is measured upward from the base. When evenHeight is set, config heights replace tagged
 * ones and every base sits at 0. The color is assigned last, through the main-thread dispatcher.
 */
using System;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Configs.Building;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Runtime.Providers.Poi;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Math;
using MapOperator.Runtime.Utils.Metrics;
using MapOperator.Runtime.Utils.Osm;
using MapOperator.Runtime.Utils.Threads;
using UnityEngine;
using Random = System.Random;

namespace MapOperator.Runtime.Data.Converters
{
    public class OsmTaggedGeometryToBuildingConverter : IOsmObjectConverter<OsmBuilding, BuildingData>
    {
        private readonly BuildingsConfig _config;
        private readonly IPositionMapper _positionMapper;

        private readonly IUsedPoiProvider _usedPoiProvider;

        public OsmTaggedGeometryToBuildingConverter(
            BuildingsConfig config,
            IPositionMapper positionMapper,
            IUsedPoiProvider usedPoiProvider)
        {
            _config = config;
            // This is called on the config's height settings in the constructor, before any
            // Convert can ask them for a default height.
            _config.HeightConfig.OrderDefaultBuildingsHeight();
            _positionMapper = positionMapper;
            _usedPoiProvider = usedPoiProvider;
        }

        public BuildingData Convert(OsmBuilding osm)
        {
            UnitySpacePosition[] worldPositions = ConvertToUnitySpacePositions(osm); // first is main actual building, rest here is sub-buildings
            
            // This is the surface of the main footprint in meters. It drives the default height
            // lookup and is also stored with the geometry.
            Meter surface = GetSurface(worldPositions[0]);

            float minHeight = _config.HeightConfig.evenHeight ? 0 : GetMinHeight(osm);
            // Example with a mapper at one world unit per meter: height=20 and min_height=6 give a
            // block 14 tall whose base is at 6.
            float height = GetHeight(surface, osm) - minHeight; // here base is at 0

            RoofType roofType = GetRoofType(osm);

            // The roof is configured from the relative height, not from the absolute top.
            RoofConfig roofConfig = new RoofConfig(roofType, height, _config.RoofsConfig, _positionMapper);

            bool buildingPart = CheckBuildingPart(osm);
            var osmData = new BuildingData.OsmData(osm.OsmId, osm.ID, osm.Tags);
            // Sub-buildings reuse the main building's osm data, height, base and RoofConfig
            // instance; only the footprint and the surface differ.
            BuildingData[] subBuildings = GetSubBuildings(osmData, worldPositions, height, minHeight, roofConfig, buildingPart);

            var geometryData = new BuildingData.GeometryData(worldPositions[0], height, minHeight, surface);
            
            var building = new BuildingData(osmData, geometryData, roofConfig, subBuildings, buildingPart, _usedPoiProvider);

            // Color is not set inline but handed to MainThreadDispatcher.ExecuteInUpdate, so it
            // may still be unset when Convert returns the building.
            MainThreadDispatcher.ExecuteInUpdate(() => { building.Color = GetColor(osm); });
            
            return building;
        }

        private Color GetColor(OsmWay osm)
        {
            // The success flag is ignored, so a building without a usable color tag gets whatever
            // TryGetColor leaves in color.
            osm.TryGetColor(out Color color);
            return color;
        }

        private BuildingData[] GetSubBuildings(
            BuildingData.OsmData osmData, 
            UnitySpacePosition[] unitySpacePositions, 
            float height, float minHeight, RoofConfig roofConfig, bool isBuildingPart)
        {
            // There is one slot per extra geometry, so a single-geometry building gets an empty
            // array. A building with no geometry has already thrown at worldPositions[0] in
            // Convert.
            BuildingData[] subBuildings = new BuildingData[unitySpacePositions.Length - 1];
            for (int i = 1; i < unitySpacePositions.Length; i++) // Only sub buildings will be in next loop iterations
            {
                Meter subSurface = GetSurface(unitySpacePositions[i]);
                var geometryData = new BuildingData.GeometryData(unitySpacePositions[i], height, minHeight, subSurface);
                // Sub-buildings get null instead of their own sub-building array, so nesting stops
                // at one level.
                subBuildings[i - 1] = new BuildingData(osmData, geometryData, roofConfig, null, isBuildingPart, _usedPoiProvider);
            }

            return subBuildings;
        }

        private Meter GetSurface(UnitySpacePosition unitySpacePosition)
        {
            return _positionMapper.MetricUnits.WorldUnitsToMeter(unitySpacePosition.FoundationPolygon.Surface);
        }

        private UnitySpacePosition[] ConvertToUnitySpacePositions(OsmBuilding osmTaggedWay)
        {
            UnitySpacePosition[] worldPolygon = new UnitySpacePosition[osmTaggedWay.Geometry.Length];
            for (int i = 0; i < worldPolygon.Length; i++)
            {
                // The same tolerance applies to every geometry; it is recomputed on each pass but
                // never changes within a call.
                float tolerance = _positionMapper.MetricUnits.MeterToWorldUnits(_config.SimplificationTolerance);
                worldPolygon[i] = osmTaggedWay.Geometry[i].ToUnityObjectData(_positionMapper, tolerance,true);
            }

            return worldPolygon;
        }
       
        private RoofType GetRoofType(OsmWay osmTaggedWay)
        {
            osmTaggedWay.TryGetRoofType(out RoofType roofType);
            return roofType;
        }

        private float GetMinHeight(OsmWay osmTaggedWay)
        {
            // The lookup order is: the min height tag, then a share of the total height by level,
            // then 4.3 m per level, then default(Meter).
            if (!osmTaggedWay.TryGetMinHeight(out Meter height))
            {
                if (osmTaggedWay.TryGetOsmValue("building:min_level", Parsers.TryParse, out float level) &&
                    osmTaggedWay.TryGetOsmValue("building:levels", Parsers.TryParse, out float levels) &&
                    osmTaggedWay.TryGetHeight(out Meter maxHeight))
                {
                    // Example: height=20, building:levels=5 and building:min_level=2 give 20 / 5 *
                    // 2 = 8 m.
                    height = new Meter((float)maxHeight / levels) * (Meter)level;
                }
                else if (osmTaggedWay.TryGetOsmValue("building:min_level", Parsers.TryParse, out float level2))
                {
                    // This branch runs when min_level is present but levels or height is not, and
                    // assumes 4.3 m per level. For example, building:min_level=2 gives 8.6 m.
                    height = new Meter(level2 * 4.3f);
                }
                else
                {
                    height = default(Meter);
                }
            }
            return height.AsWorldUnits(_positionMapper.MetricUnits);
        }

        private float GetHeight(Meter surface, OsmWay osmTaggedWay)
        {
            // The lookup order is: the height tag, then building:levels at 4.3 m each (3 levels
            // give 12.9 m), then the config's surface-based default, drawn with the building's own
            // GetRandom().
            if (!osmTaggedWay.TryGetHeight(out Meter heightInMeters))
            {
                if (osmTaggedWay.TryGetOsmValue("building:levels", Parsers.TryParse, out float levels))
                {
                    heightInMeters = new Meter(levels * 4.3f);
                }
                else
                {
                    heightInMeters = _config.HeightConfig.GetHeight(surface, osmTaggedWay.GetRandom());
                }
            }
            
            // evenHeight replaces even a tagged height with the config default, so while it is
            // set, tags never decide the height.
            if (_config.HeightConfig.evenHeight)
            {
                heightInMeters = _config.HeightConfig.GetHeight(surface, osmTaggedWay.GetRandom());
            }

            return heightInMeters.AsWorldUnits(_positionMapper.MetricUnits);
        }

        private bool CheckBuildingPart(OsmWay osmTaggedWay)
        {
            // Any building:part value other than no marks the way as a part. The flag is passed to
            // the main building and to every sub-building.
            return osmTaggedWay.Tags.ContainsKey("building:part") && osmTaggedWay.Tags["building:part"] != "no";
        }
    }
}
