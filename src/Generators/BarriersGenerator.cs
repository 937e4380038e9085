/*
 * Creates barrier map objects from map data in two passes. The first takes ways tagged barrier
 * whose value has a draft, is not "kerb" and is not excluded, and converts them. The second takes
 * areas carrying one of the configured land barrier tags and uses their first outline, forced
 * closed. Both passes go through AddBarrier, which builds the object, computes its segments, sets
 * the parent and registers it.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Converters;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class BarriersGenerator : MapObjectsGenerator
    {
        [GeneratorInject(false)] private MapData _mapData;
        [GeneratorInject(false)] private BarriersConfig _config;

        private readonly OsmBarrierWayToBarrierConverter _converter;
        private readonly Transform _parent;
        private readonly IPositionMapper _positionMapper;


        public BarriersGenerator(IPositionMapper positionMapper, MapObjectsHolder holder)
        {
            _positionMapper = positionMapper;
            _converter = new OsmBarrierWayToBarrierConverter(positionMapper);
            _parent = holder.GetParent<MapObjects.Barrier>();
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            // Way barriers are added before land barriers. Both passes run synchronously, so the
            // returned task is already complete.
            GenerateOnBarrierWays(token);
            GenerateOnLands(token);
            return Task.CompletedTask;
        }

        private void GenerateOnBarrierWays(CancellationToken token)
        {
            foreach (OsmWay barrierWay in _mapData.GetDataTileSet().Ways)
            {
                // Ways without a barrier tag are skipped, but they still reach the cancellation
                // check below.
                if (barrierWay.Tags.TryGetValue("barrier", out string barrierTag))
                {
                    if (!_config.HasDraft(barrierTag))
                        continue;
                    // A "kerb" value is skipped even when the config has a draft for it.
                    if (string.Equals(barrierTag, "kerb") || _config.IsExcluded(barrierTag))
                        continue;

                    BarrierData data = _converter.Convert(barrierWay);
                    // Way barriers are not forced closed; only land outlines are.
                    AddBarrier(data, barrierWay, false);
                }

                token.ThrowIfCancellationRequested();
            }
        }

        private void GenerateOnLands(CancellationToken token)
        {
            foreach (OsmArea landusage in _mapData.GetDataTileSet().Areas)
            {
                // Cancellation is checked only after an area that matched, so long runs of
                // non-matching areas are not interrupted.
                if (TryGetBarrierTag(landusage, out OsmTag barrierTag))
                {
                    UnitySpacePosition position =
                        landusage.Geometry[0].ToUnityObjectData(_positionMapper, forceClockWise: true);

                    // The barrier data carries just the matched barrier tag, not the area's other
                    // tags.
                    var data = new BarrierData(landusage.OsmId, landusage.ID, new()
                    {
                        { barrierTag.Key, barrierTag.Value }
                    }, position);

                    AddBarrier(data, null, true);

                    token.ThrowIfCancellationRequested();
                }
            }
        }

        private bool TryGetBarrierTag(OsmArea landusage, out OsmTag barrierTag)
        {
            // Returns the first configured land type whose barrier tag the area has, so the config
            // order decides between several matches.
            foreach (BarrierLand land in _config.lands)
            {
                barrierTag = new OsmTag("barrier", land.barrierType);
                if (landusage.Tags.ContainsOsmTag(barrierTag)) return true;
            }

            barrierTag = default;
            return false;
        }

        private void AddBarrier(BarrierData barrierData, OsmWay osmBarrierway, bool forceClosed)
        {
            MapObjects.Barrier barrierObject = new(barrierData, _config.GetDraft(barrierData),
                _positionMapper, _config.UseGpuInstantiating, _config.CombineMeshes);

            // Segments are computed before registration; forceClosed closes the outline for land
            // areas.
            barrierObject.GetBarrierSegments(forceClosed);
            barrierObject.GameObjectParent = _parent;

            AddMapObject(barrierObject);
        }
    }
}
