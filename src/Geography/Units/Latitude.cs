/*
 * Wraps a latitude value as its own type, distinct from Longitude. It converts implicitly to
 * double for arithmetic and supports the basic operators.
 */
using System;
using System.Globalization;

namespace MapOperator.Runtime.Geography.Units
{
    public readonly struct Latitude
    {
        public double Lat { get; }

        public Latitude(double latitude) => Lat = latitude;

        /// <summary>
        /// Implicit, so a Latitude can go straight into double arithmetic and Math calls; the
        /// reverse needs a cast.
        /// </summary>
        public static implicit operator double(Latitude latitude) => latitude.Lat;

        public static explicit operator Latitude(double d) => new Latitude(d);

        public static Latitude operator +(Latitude a, Latitude b) => new Latitude(a.Lat + b.Lat);

        public static Latitude operator +(Latitude a, double b) => new Latitude(a.Lat + b);

        public static Latitude operator -(Latitude a, Latitude b) => new Latitude(a.Lat - b.Lat);

        public static Latitude operator -(Latitude a, double b) => new Latitude(a.Lat - b);

        public static Latitude operator *(Latitude a, double b) => new Latitude(a.Lat * b);

        public static Latitude operator /(Latitude a, double b)
        {
            // Only an exact zero divisor throws; a tiny nonzero divisor still divides normally.
            if (b == 0) throw new DivideByZeroException();
            return new Latitude(a.Lat / b);
        }

        /// <summary>
        /// Compares with double.Equals, so two NaN values count as equal, unlike with ==.
        /// </summary>
        public bool Equals(Latitude other) => Lat.Equals(other.Lat);

        public override bool Equals(object obj) =>
            obj is Latitude latitude && Equals(latitude);

        public override int GetHashCode() => Lat.GetHashCode();

        /// <summary>
        /// Invariant culture always writes a period as the decimal separator.
        /// </summary>
        public override string ToString() => Lat.ToString(CultureInfo.InvariantCulture);
    }
}
