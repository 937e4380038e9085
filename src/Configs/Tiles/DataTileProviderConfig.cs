/*
 * Data tile provider that requests tiles by x, y and zoom, and stores them as MessagePack files
 * named after those coordinates.
 */
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Serializers;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Tiles
{
    [CreateAssetMenu(fileName = "DataTileProviderConfig", menuName = "MapOperator/Configs/DataTileProviderConfig")]
    public class DataTileProviderConfig : TileProviderConfig
    {
        /// <summary>
        /// The serializer is created once per config instance and shared by every request.
        /// </summary>
        public override IDataTileSerializer TileSerializer { get; } = new MessagePackDataTileSerializer();

        public override URLRequest GetURLRequest(GoogleTile geoTile)
        {
            return new URLRequest(GetURLParameters(geoTile), GetURLDirectory(geoTile));
        }

        public URLParameters GetURLParameters(GoogleTile geoTile)
        {
            // Query parameters are tx, ty and zoom, followed by any custom parameters from the
            // request specification.
            return new URLParameters.Builder(RequestSpecification.Request)
                    .AddParameter("tx", geoTile.Tx)
                    .AddParameter("ty", geoTile.Ty)
                    .AddParameter("zoom", geoTile.Zoom)
                    .AddCustomParameters(RequestSpecification.CustomParameters)
                    .Build();
        }
        
        private URLDirectory GetURLDirectory(GoogleTile geoTile)
        {
            // Example: zoom 12, tx 2048 and ty 1361 give the file "12_2048_1361.msgp" in a
            // directory named after the request string.
            return new URLDirectory.Builder(geoTile.Zoom + "_" + geoTile.Tx
                                            + "_" + geoTile.Ty + ".msgp")
                    .AddDirectory(RequestSpecification.Request)
                    .Build();
        }
    }
}
