/*
 * Converts every OSM area of the map data tile set into land data, keeping all lands in a list and
 * water lands also in an R-tree for spatial lookup. One area may yield several lands. Other
 * generators read the results through the getters after this one has run, and the list is handed
 * out live rather than copied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs.Lands;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Converters;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using RBush;

namespace MapOperator.Runtime.Generators
{
    public class LandsDataGenerator : Interfaces.Generator
    {
        
        [GeneratorInject(false)]private readonly MapData _mapData;
        
        public LandsConfig MapObjectsGeneratorConfig => _config;
        
        private readonly List<LandData> _lands = new();
        private readonly RTree<LandData> _waterLands = new();

        private readonly LandsConfig _config;
        private readonly OsmLandusageToLandConverter _converter;

        public LandsDataGenerator(IPositionMapper positionMapper, LandsConfig config)
        {
            _config = config;
            _converter = new OsmLandusageToLandConverter(positionMapper, config);
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            if (_mapData.GetDataTileSet().Areas.Count == 0)
            {
                Progress = 1;
                return Task.CompletedTask;
            }
            
            var areasCount = _mapData.GetDataTileSet().Areas.Count;
            int counter = 0;
            foreach (OsmArea osmArea in _mapData.GetDataTileSet().Areas)
            {
                var convertedLands = _converter.Convert(osmArea);
                foreach (LandData convertedArea in convertedLands)
                {
                    _lands.Add(convertedArea);
                    // Each land's mesh draft is requested during conversion; the returned value is
                    // not kept by this method.
                    convertedArea.GetMeshDraft();
                    if (convertedArea.IsWater) _waterLands.Insert(convertedArea);
                }
                counter++;
                // Progress counts converted areas: after 3 of 12 areas it is 0.25.
                Progress = counter / (float)areasCount;
            }
            Progress = 1;
            return Task.CompletedTask;
        }

        public IEnumerable<LandData> GetLands(IEnumerable<OsmTag> landTags)
        {
            foreach (OsmTag osmTag in landTags)
            {
                // Lands are yielded lazily per tag, so a land matching two of the given tags
                // appears twice.
                foreach (LandData landData in GetLands(osmTag)) yield return landData;
            }
        }

        public List<LandData> GetLands() { return _lands; }
        public RTree<LandData> GetWaterLands() { return _waterLands; }

        public IEnumerable<LandData> GetLands(OsmTag tag)
        {
            // The filter is deferred, so it reflects the list's contents at enumeration time.
            return _lands.Where(l => l.Tags.ContainsOsmTag(tag));
        }

        public int LandsCount => _lands.Count;
    }
}
