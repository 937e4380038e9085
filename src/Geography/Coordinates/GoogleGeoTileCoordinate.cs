/*
 * Immutable tile index in Google numbering, made of x, y and zoom. MessagePack serializes it under
 * the string keys Tx, Ty and Zoom, and equality and hashing cover all three values.
 */
using System;
using MessagePack;

namespace MapOperator.Runtime.Geography.Coordinates
{
    [Serializable]
    [MessagePackObject]
    public readonly struct GoogleGeoTileCoordinate : IEquatable<GoogleGeoTileCoordinate>
    {
        [Key("Tx")] 
        public int Tx { get; }

        [Key("Ty")] 
        public int Ty { get; }
        
        [Key("Zoom")]
        public int Zoom { get; }

        public GoogleGeoTileCoordinate(int tx, int ty, int zoom)
        {
            Tx = tx;
            Ty = ty;
            Zoom = zoom;
        }
        
        /// <summary>
        /// Zoom takes part, so index (1,1) at zoom 2 and (1,1) at zoom 3 are different tiles.
        /// </summary>
        public bool Equals(GoogleGeoTileCoordinate other)
        {
            return Tx == other.Tx && Ty == other.Ty && Zoom == other.Zoom;
        }

        public override bool Equals(object obj)
        {
            return obj is GoogleGeoTileCoordinate other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Tx, Ty, Zoom);
        }

        public override string ToString()
        {
            return $"Tx_{Tx}-Ty_{Ty}-Zoom_{Zoom}";
        }
    }
}
