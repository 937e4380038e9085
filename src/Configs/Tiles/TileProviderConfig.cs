/*
 * Base asset for data tile providers. It holds cache and request settings, and requires each
 * subclass to provide a serializer and a per-tile URL builder. TileProviderParameters reads all
 * four.
 */
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Serializers;
using UnityEngine;
using UnityEngine.Serialization;

namespace MapOperator.Runtime.Configs.Tiles
{
    public abstract class TileProviderConfig : GeneratorConfig
    {
        [SerializeField]
        private CacheConfig cache;
        /// <summary>
        /// Keeps values saved under the field name requestSpecifitation.
        /// </summary>
        [SerializeField, FormerlySerializedAs("requestSpecifitation")]
        private RequestSpecification requestSpecification;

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
        /// Each subclass chooses how tile data is decoded; DataTileProviderConfig uses MessagePack
        /// and OverpassTileProviderConfig a mapping-driven serializer.
        /// </summary>
        public abstract IDataTileSerializer TileSerializer { get; }

        public abstract URLRequest GetURLRequest(GoogleTile geoTile);
    }
}
