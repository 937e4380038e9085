/*
 * Turns the map's point features into PoiData, keeping only points that match a configured tag
 * unless UseAll is set, and indexes the result in an R-tree for spatial search. Points whose OsmId
 * is -1 are also put in a second tree of imported POIs. AddImportedPoiToBuilding claims for a
 * building those imported POIs that fall inside its foundation polygon grown by a snap range. Each
 * claimed POI is deleted from that tree, so later searches cannot return it. That tree is only
 * filled by generation, so attaching does nothing before GenerateAsync has run.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Converters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Clipper;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using RBush;
using UnityEngine;
using Debug = UnityEngine.Debug;
using GeometryUtility = MapOperator.Runtime.Utils.Geometry.GeometryUtility;
using PoiData = MapOperator.Runtime.Data.ConvertedData.PoiData;

namespace MapOperator.Runtime.Generators
{
    [UsedImplicitly]
    public partial class PoisDataGenerator : Generator, IHasResult<List<PoiData>>
    {
        [GeneratorInject(false)]
        private readonly MapData _mapData;

        private readonly OsmAmenityToPoiConverter _converter;

        private readonly RTree<PoiData> _poiSearch = new();
        private readonly RTree<PoiData> _importedPoiTree = new();

        private List<PoiData> _poisData;

        private readonly PoiConfig _config;

        public PoisDataGenerator(PoiConfig poiConfig, IPositionMapper positionMapper)
        {
            _config = poiConfig;
            _converter = new OsmAmenityToPoiConverter(positionMapper);
        }
        
        protected override Task GenerateAsync(CancellationToken token)
        {
            // With UseAll off and no tags, the filter would reject every point, so generation
            // stops early and leaves the result unset.
            if (!_config.UseAll && _config.UsedTags.Count == 0)
            {
                Debug.LogError("PoiGenerator used without providing any tags to use. See PoiConfig");
                return Task.CompletedTask;
            }

            _poisData = GeneratePoisData(_mapData.GetDataTileSet().Points, token);
            _poiSearch.BulkLoad(_poisData);
            Progress = 1f;
            return Task.CompletedTask;
        }

        public List<PoiData> GetResult() => _poisData;
        
        private List<PoiData> GeneratePoisData(ICollection<OsmPoint> osmPoint, CancellationToken token)
        {
            var poisData = new List<PoiData>();
            var total = osmPoint.Count;
            float loaded = 0f;

            foreach (var amenity in osmPoint)
            {
                token.ThrowIfCancellationRequested();

                // Skipped points still advance loaded, but Progress only changes on kept points.
                // With 4 points where the 2nd and 4th are skipped, Progress goes 0.25, then 0.75,
                // and stays there until GenerateAsync sets it to 1.
                if (!_config.UseAll && !_config.UsedTags.Any(osmTag => amenity.Tags.ContainsOsmTag(osmTag)))
                {
                    loaded++;
                    continue;
                }

                var converted = _converter.Convert(amenity);
                // These points are indexed separately so AddImportedPoiToBuilding can search for
                // them. They are also still added to the main result list.
                if (amenity.OsmId == -1L)
                {
                    _importedPoiTree.Insert(converted);
                }
                
                poisData.Add(converted);

                Progress = ++loaded / total;
            }

            return poisData;
        }

        private void AddImportedPoiToBuilding(Building building)
        {
            if (_importedPoiTree.Count == 0)
            {
                return;
            }

            var polygon = GetScaledPolygon(building.Data.UnitySpacePosition.FoundationPolygon,
                _config.ImportedPoiSnapRange);

            // Fewer than three nodes cannot enclose an area, so no POI can be matched.
            if (polygon.Count < 3)
                return;

            var boundingBox = GeometryUtility.GetRect(polygon);

            foreach (var importedPoi in _importedPoiTree.Search(ref boundingBox))
            {
                var check = GeometryUtility.IsPointInPolygon(polygon, importedPoi.WorldPosition.ToVector2XZ(),
                    boundingBox);

                // Only results 1 and -1 attach the POI. Any other result leaves it in the tree for
                // other buildings.
                if (check is 1 or -1)
                {
                    if (!building.PointsOfInterest.Contains(importedPoi))
                    {
                        building.PointsOfInterest.Add(importedPoi);
                        // Deleting it stops a later building from claiming the same POI.
                        _importedPoiTree.Delete(importedPoi);
                    }
                }
            }
        }

        private List<Vector2> GetScaledPolygon(Polygon polygon, float delta)
        {
            // A zero delta skips offsetting and returns the polygon's own node list.
            if (delta == 0f)
            {
                return polygon.Nodes;
            }

            var scaledPolygon = PathOffsetter.Offset(polygon.Nodes, delta);

            // Offsetting may return several paths or none. Only the first path is used. The
            // original nodes are the fallback when that path is missing or has fewer than three
            // points.
            return scaledPolygon.Count > 0
                ? scaledPolygon[0] is not null && scaledPolygon[0].Count >= 3 ? scaledPolygon[0] : polygon.Nodes
                : polygon.Nodes;
        }
    }
}
