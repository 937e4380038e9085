/*
 * Holds settings for elevation tiles: cache, request details, a flat-terrain switch and the prefab
 * used for each tile. Its URL building matches DataTileProviderConfig: query parameters tx, ty and
 * zoom plus custom ones, and a "zoom_tx_ty.msgp" file under a directory named after the request
 * string.
 */
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects.Graphics;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Serializers;
using UnityEngine;
using UnityEngine.Serialization;

namespace MapOperator.Runtime.Configs.Tiles
{
    public class ElevationConfig : MapObjectsGeneratorConfig
    {
        [SerializeField]
        private CacheConfig cache;
        /// <summary>
        /// FormerlySerializedAs lets assets that stored this field under the name
        /// requestSpecifitation still load their value into it.
        /// </summary>
        [SerializeField, FormerlySerializedAs("requestSpecifitation")]
        private RequestSpecification requestSpecification;
        [Tooltip("Enabling will result with generating flat terrain")]
        public bool FlatTerrain;
        public ElevationTileObject ElevationTilePrefab;
        
        public CacheConfig Cache
        {
            get => cache;
            set => cache = value;
        }

        public RequestSpecification RequestSpecification
        {
            get => requestSpecification;
            set => requestSpecification = value;
        }

        /// <summary>
        /// Combines the query parameters and the file path for one tile into a single request.
        /// </summary>
        public URLRequest GetURLRequest(GoogleTile geoTile)
        {
            return new URLRequest(GetURLParameters(geoTile), GetURLDirectory(geoTile));
        }

        public URLParameters GetURLParameters(GoogleTile geoTile)
        {
            // Custom parameters are added after tx, ty and zoom.
            return new URLParameters.Builder(RequestSpecification.Request)
                    .AddParameter("tx", geoTile.Tx)
                    .AddParameter("ty", geoTile.Ty)
                    .AddParameter("zoom", geoTile.Zoom)
                    .AddCustomParameters(RequestSpecification.CustomParameters)
                    .Build();
        }

        private URLDirectory GetURLDirectory(GoogleTile geoTile)
        {
            // Example: zoom 10, tx 512 and ty 340 give "10_512_340.msgp".
            return new URLDirectory.Builder(geoTile.Zoom + "_" + geoTile.Tx
                                           + "_" + geoTile.Ty + ".msgp")
                    .AddDirectory(RequestSpecification.Request)
                    .Build();
        }
    }
}
