/*
 * Wraps a float distance in meters so that lengths carry their unit, with Unity serializing its
 * single private field. Floats convert to Meter implicitly but convert back only explicitly. The
 * arithmetic operators act on the raw values, the ordering operators go through CompareTo, and
 * conversion to world units is delegated to MetricUnits, which a position mapper can supply.
 */
using System;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Metrics.Converters;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Metrics
{
    [System.Serializable]
    public struct Meter : IEquatable<Meter>, IComparable, IComparable<Meter>, IFormattable
    {
        [SerializeField] private float _value;
        public float Value => _value;

        public Meter(float value)
        {
            _value = value;
        }

        public static explicit operator float(Meter meter) => meter._value;
        public static implicit operator Meter(float f) => new Meter(f);
        public static explicit operator double(Meter meter) => meter._value;

        public static Meter operator +(Meter left, Meter right)        => new Meter(left._value + right._value);
        public static Meter operator -(Meter left, Meter right)        => new Meter(left._value - right._value);
        public static Meter operator *(Meter left, Meter right)        => new Meter(left._value * right._value);
        public static Meter operator /(Meter left, Meter right)        => new Meter(left._value / right._value);
        public static Meter operator -(Meter a)                                   => new Meter(-a._value);
        
        /// <summary>
        /// Equality uses an absolute tolerance of 1e-9, while Equals and GetHashCode compare
        /// exactly, so for values closer than that gap == and Equals can give different answers.
        /// </summary>
        public static bool operator ==(Meter left, Meter right) => System.Math.Abs(left._value - right._value) < 1e-9;
        public static bool operator !=(Meter left, Meter right) => !(left == right);
        public static bool operator <(Meter left, Meter right)  => left.CompareTo(right) < 0;
        public static bool operator >(Meter left, Meter right)  => left.CompareTo(right) > 0;
        public static bool operator <=(Meter left, Meter right) => left.CompareTo(right) <= 0;
        public static bool operator >=(Meter left, Meter right) => left.CompareTo(right) >= 0;

        /// <summary>
        /// float.CompareTo places NaN below every other value, so NaN sorts first.
        /// </summary>
        public int CompareTo(Meter other) => _value.CompareTo(other._value);

        public int CompareTo(object obj)
        {
            if (obj is null)
            {
                // Any Meter sorts after null, following the IComparable convention.
                return 1;
            }

            if (obj is not Meter other)
            {
                // Objects of any other type throw instead of comparing.
                throw new ArgumentException("Object must be of type Meter");
            }

            return CompareTo(other);
        }
        
        /// <summary>
        /// float.Equals treats NaN as equal to NaN, although == does not.
        /// </summary>
        public bool Equals(Meter other) => _value.Equals(other._value);
        public override bool Equals(object obj)
        {
            if (obj is Meter other)
            {
                return this.Equals(other);
            }

            return false;
        }

        public override int GetHashCode() => _value.GetHashCode();

        /// <summary>
        /// The number is formatted first and " meters" is appended: 12.5 with "F1" under the
        /// invariant culture gives "12.5 meters".
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider) => $"{_value.ToString(format, formatProvider)} meters";
        public override string ToString() => $"{_value} meters";

        public float AsWorldUnits(IPositionMapper positionMapper) => AsWorldUnits(positionMapper.MetricUnits);
        /// <summary>
        /// The meter-to-world factor lives entirely in MetricUnits.
        /// </summary>
        public float AsWorldUnits(MetricUnits metricUnits) => metricUnits.MeterToWorldUnits(this);

        public static Meter FromFeet(float feet) => MetricsConverter.FeetToMeters(feet);
    }
}
