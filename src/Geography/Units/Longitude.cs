/*
 * Wraps a longitude value as its own type, distinct from Latitude. It converts implicitly to
 * double for arithmetic and supports the same operators as Latitude.
 */
using System;
using System.Globalization;

namespace MapOperator.Runtime.Geography.Units
{
    public readonly struct Longitude
    {
        public double Lon { get; }

        public Longitude(double longitude) => Lon = longitude;

        /// <summary>
        /// Implicit, so a Longitude works directly in double math; turning a double into a
        /// Longitude needs an explicit cast.
        /// </summary>
        public static implicit operator double(Longitude longitude) =>  longitude.Lon;

        public static explicit operator Longitude(double d) => new Longitude(d);

        public static Longitude operator +(Longitude a, Longitude b) => new Longitude(a.Lon + b.Lon);

        public static Longitude operator +(Longitude a, double b) => new Longitude(a.Lon + b);
        
        public static Longitude operator -(Longitude a, Longitude b) => new Longitude(a.Lon - b.Lon);

        public static Longitude operator -(Longitude a, double b) => new Longitude(a.Lon - b);
        
        public static Longitude operator *(Longitude a, double b) => new Longitude(a.Lon * b);
        
        public static Longitude operator /(Longitude a, double b)
        {
            // Only a divisor of exactly zero throws DivideByZeroException.
            if (b == 0) throw new DivideByZeroException();
            return new Longitude(a.Lon / b);
        }


        /// <summary>
        /// Relies on double.Equals, under which NaN equals NaN, unlike the == operator.
        /// </summary>
        public bool Equals(Longitude other) => Lon.Equals(other.Lon);

        public override bool Equals(object obj) =>
            obj is Longitude longitude && Equals(longitude);

        public override int GetHashCode() => Lon.GetHashCode();

        /// <summary>
        /// Invariant culture keeps the decimal separator a period whatever the current culture is.
        /// </summary>
        public override string ToString() =>  Lon.ToString(CultureInfo.InvariantCulture);

    }
}
