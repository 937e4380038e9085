/*
 * Builds rail track meshes from every map data road that has a "railway" tag, skipping those whose
 * "layer" value is negative. Each track takes the foundation polygon of the road's first geometry
 * in Unity space, the configured width in world units, the configured altitude and the OSM id. A
 * tram value gets the tram material and any other value the train material. The mesh draft is
 * awaited before AddMapObject, and tracks are parented under the RoadMesh parent.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    public class TracksGenerator : MapObjectsGenerator
    {
        [GeneratorInject(false)] private MapData _mapData;
        [GeneratorInject(false)] private IPositionMapper _positionMapper;
        [GeneratorInject(false)] private TracksGeneratorConfig _config;
        private readonly Transform _tracksParent;

        public TracksGenerator(MapObjectsHolder mapObjectsHolder)
        {
            _tracksParent = mapObjectsHolder.GetParent<RoadMesh>();
        }

        protected override async Task GenerateAsync(CancellationToken token)
        {
            // Each track is awaited, so Progress reaches 1 only after every track is added.
            foreach (OsmRoad osmRoad in _mapData.GetDataTileSet().Roads)
            {
                // Skip railways below ground level.
                osmRoad.TryGetOsmValue("layer", int.TryParse, out int layer);
                // The return value of TryGetOsmValue is ignored, so only the out value decides the
                // skip.
                if (layer < 0) continue;
                
                // Any railway value is accepted here; it only selects the material.
                if (!osmRoad.Tags.TryGetValue("railway", out string railwayValue)) continue;
                await CreateTrack(osmRoad, railwayValue, token);
            }

            Progress = 1f;
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        private async Task CreateTrack(OsmRoad road, string railwayValue, CancellationToken token)
        {
            // The width is recomputed for each track rather than once per run.
            var width = _config.width.AsWorldUnits(_positionMapper);
            // Only the road's first geometry is turned into a track.
            UnitySpacePosition unitySpacePosition = road.Geometry[0].ToUnityObjectData(_positionMapper);
            Material mat = GetMaterial(railwayValue);
            var track = new Track(mat, unitySpacePosition.FoundationPolygon.Nodes,
                width, _config.yAltitude, road.OsmId)
            {
                GameObjectParent = _tracksParent
            };
            // The draft is awaited first, so AddMapObject only runs after it is ready.
            await track.GetMeshDraft(token);
            AddMapObject(track);
        }
        
        private Material GetMaterial(string railwayValue)
        {
            // The comparison ignores case, so "Tram" matches too; values such as "rail" or
            // "subway" fall to the train material.
            if (railwayValue.Equals("tram", System.StringComparison.OrdinalIgnoreCase))
            {
                return _config.TracksTramMaterial;
            }

            return _config.TracksTrainMaterial;
        }
    }
}
