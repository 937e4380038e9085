/*
 * Holds a planar position in meters as two floats in public fields, so Unity, MessagePack and
 * Json.NET can all serialize it, and exposes them through read-only Mx and My. GetTile turns the
 * position into a Google-numbered tile at a given zoom by way of the identity Mercator grid.
 */
using System;
using MessagePack;

namespace MapOperator.Runtime.Geography.Coordinates
{
    [Serializable]
    [MessagePackObject]
    public struct GeoMetersCoordinates : ICloneable, IEquatable<GeoMetersCoordinates>
    {
        /// <summary>
        /// MessagePack writes this under key x, Json.NET under X, and FormerlySerializedAs lets
        /// Unity still read data saved under the name X.
        /// </summary>
        [Key("x")] [UnityEngine.Serialization.FormerlySerializedAs("X")] [Newtonsoft.Json.JsonProperty("X")] [UnityEngine.SerializeField] 
        public float _mx;
        /// <summary>
        /// Excluded from both serializers so the value is written once, through the field.
        /// </summary>
        [MessagePack.IgnoreMember]
        [Newtonsoft.Json.JsonIgnore]
        public float Mx => _mx;
        
        [Key("y")] [UnityEngine.Serialization.FormerlySerializedAs("Y")] [Newtonsoft.Json.JsonProperty("Y")] [UnityEngine.SerializeField] 
        public float _my;
        [MessagePack.IgnoreMember]
        [Newtonsoft.Json.JsonIgnore]
        public float My => _my;

        public GeoMetersCoordinates(float x, float y)
        {
            _mx = x;
            _my = y;
        }
        
        /// <summary>
        /// Narrows both doubles to float, so large meter values keep only about seven significant
        /// digits.
        /// </summary>
        public GeoMetersCoordinates(double mX, double mY)
        {
            _mx = (float) mX;
            _my = (float) mY;
        }

        public bool Equals(GeoMetersCoordinates other)
        {
            return Mx.Equals(other.Mx) && My.Equals(other.My);
        }

        public override bool Equals(object obj)
        {
            return obj is GeoMetersCoordinates other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Mx, My);
        }

        public override string ToString()
        {
            return $"Mx-{Mx}_My-{My}";
        }

        public object Clone()
        {
            return new GeoMetersCoordinates(Mx, My);
        }

        /// <summary>
        /// Maps My to y here, while the position mappers put My on the Unity z axis.
        /// </summary>
        public UnityEngine.Vector2 AsVector2()
        {
            return new UnityEngine.Vector2(Mx, My);
        }

        /// <summary>
        /// The grid first yields a tile coordinate from the meters, which is then renumbered into
        /// the Google scheme.
        /// </summary>
        public GoogleGeoTileCoordinate GetTile(int zoom)
        {
            var coordinate = Runtime.Geography.MercatorGrid.IdentityGrid.MetersToTile(this, zoom);
            return MercatorGrid.ConvertToGoogleTileCoordinate(coordinate);
        }
    }
}
