/*
 * Pairs a Latitude with a Longitude as an immutable value. Equality and the hash both combine the
 * two parts, so equal positions match as dictionary keys. ToString prints the raw Lat and Lon
 * values.
 */
using System;
using MapOperator.Runtime.Geography.Units;

namespace MapOperator.Runtime.Geography.Coordinates
{
    public readonly struct GeoCoordinate
    {
        public Latitude Latitude { get; }
        public Longitude Longitude { get; }

        /// <summary>
        /// Takes longitude first and latitude second, the reverse of the property order.
        /// </summary>
        public GeoCoordinate(Longitude longitude, Latitude latitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public bool Equals(GeoCoordinate other)
        {
            return Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);
        }

        public override bool Equals(object obj)
        {
            return obj is GeoCoordinate other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Latitude, Longitude);
        }

        public override string ToString()
        {
            return $"Latitude-{Latitude.Lat}_Longitude-{Longitude.Lon}";
        }
    }
}
