/*
 * Immutable pair of double pixel values with value equality and a combined hash, so equal
 * positions match as dictionary keys.
 */
using System;

namespace MapOperator.Runtime.Geography.Coordinates
{
    /// <summary>
    /// Represent pixel coordinate of the world at the to left tile
    /// Non-Unity-Space
    /// </summary>
    public readonly struct GeoPixelCoordinate
    {
        public double Px { get; }
        public double Py { get; }

        public GeoPixelCoordinate(double px, double py)
        {
            Px = px;
            Py = py;
        }

        /// <summary>
        /// Exact double comparison with no tolerance, so values that differ only by rounding count
        /// as different pixels.
        /// </summary>
        public bool Equals(GeoPixelCoordinate other)
        {
            return Px.Equals(other.Px) && Py.Equals(other.Py);
        }

        public override bool Equals(object obj)
        {
            return obj is GeoPixelCoordinate other && Equals(other);
        }
        
        public override int GetHashCode()
        {
            return HashCode.Combine(Px, Py);
        }

        public override string ToString()
        {
            return $"Px-{Px}_Py{Py}";
        }
    }
}
