using UnityEngine;

namespace MapOperator.Runtime.Utils.Metrics
{
    /// <summary>
    /// Size in meters along the three world axes; operators work per axis.
    /// </summary>
    [System.Serializable]
    public struct Meter3
    {
        public Meter x;
        public Meter y;
        public Meter z;

        public Meter3(Meter x, Meter y, Meter z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Meter3 one => new Meter3(1f, 1f, 1f);

        public static Meter3 operator *(Meter3 left, Meter3 right) => new Meter3(left.x * right.x, left.y * right.y, left.z * right.z);
        public static Meter3 operator *(Meter3 left, Meter right)  => new Meter3(left.x * right, left.y * right, left.z * right);
        public static Meter3 operator *(Meter3 left, float right)  => left * new Meter(right);

        /// <summary>
        /// Reads each component as meters, e.g. a prefab scale of (2, 1, 2) gives 2 m, 1 m, 2 m.
        /// </summary>
        public static explicit operator Meter3(Vector3 vector) => new Meter3(vector.x, vector.y, vector.z);

        public Vector3 AsWorldUnits(MetricUnits metricUnits) => metricUnits.MeterToWorldUnits(this);

        public override string ToString() => $"({x.Value}, {y.Value}, {z.Value}) meters";
    }
}
