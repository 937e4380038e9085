/*
 * Data tile provider that asks an Overpass-style endpoint for a tile's bounding box. It parses the
 * responses with a serializer built from a mapping text asset.
 */
using System.Globalization;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Serializers;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Tiles
{
    [CreateAssetMenu(fileName = "OverpassTileProviderConfig", menuName = "MapOperator/Configs/OverpassTileProviderConfig")]
    public class OverpassTileProviderConfig : TileProviderConfig
    {
        [SerializeField]
        private TextAsset overpassMapping;

        /// <summary>
        /// Created lazily by TileSerializer and then reused.
        /// </summary>
        private OverpassTileSerializer _overpassTileSerializer;

        public override IDataTileSerializer TileSerializer
            => _overpassTileSerializer ??= new OverpassTileSerializer(overpassMapping.text);

        public override URLRequest GetURLRequest(GoogleTile geoTile)
        {
            // No directory is given; the whole request is the bbox query.
            return new URLRequest(GetURLParameters(geoTile), null);
        }

        public URLParameters GetURLParameters(GoogleTile geoTile)
        {
            // Converts the tile to latitude and longitude bounds through its TSM coordinate.
            MercatorGrid.GeoExtent tileBounds =  MercatorGrid.TileLatLonBounds(geoTile.GetTsmCoordinate());
            return new URLParameters.Builder(RequestSpecification.Request)
                    .AddParameter("bbox", tileBounds.West.ToString(CultureInfo.InvariantCulture)+','+
                                          tileBounds.South.ToString(CultureInfo.InvariantCulture)+','+
                                          tileBounds.East.ToString(CultureInfo.InvariantCulture)+','+
                                          tileBounds.North.ToString(CultureInfo.InvariantCulture))
                    .Build();
        }
    }
}
