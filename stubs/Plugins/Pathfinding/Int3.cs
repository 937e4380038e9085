// Stands in for the A* Pathfinding Project package's Pathfinding.Int3: an integer position in millimetres (1 world unit = 1000).
using System;
using UnityEngine;

namespace Pathfinding
{
    public struct Int3 : IEquatable<Int3>
    {
        public const float FloatPrecision = 1000f;
        public const float PrecisionFactor = 0.001f;

        public int x;
        public int y;
        public int z;

        public static Int3 zero => new Int3();

        public Int3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Int3(Vector3 position)
        {
            x = (int)Math.Round(position.x * FloatPrecision);
            y = (int)Math.Round(position.y * FloatPrecision);
            z = (int)Math.Round(position.z * FloatPrecision);
        }

        public static explicit operator Int3(Vector3 position) => new Int3(position);

        public static explicit operator Vector3(Int3 ob) => new Vector3(ob.x * PrecisionFactor, ob.y * PrecisionFactor, ob.z * PrecisionFactor);

        public static Int3 operator +(Int3 lhs, Int3 rhs) => new Int3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
        public static Int3 operator -(Int3 lhs, Int3 rhs) => new Int3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
        public static Int3 operator -(Int3 lhs) => new Int3(-lhs.x, -lhs.y, -lhs.z);
        public static Int3 operator *(Int3 lhs, int rhs) => new Int3(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
        public static bool operator ==(Int3 lhs, Int3 rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
        public static bool operator !=(Int3 lhs, Int3 rhs) => !(lhs == rhs);

        /// <summary>Length in Int3 units (millimetres).</summary>
        public float magnitude => (float)Math.Sqrt(sqrMagnitudeLong);

        /// <summary>The length rounded to an int: the cost unit of connections.</summary>
        public int costMagnitude => (int)Math.Round(magnitude);

        public float sqrMagnitude => sqrMagnitudeLong;

        public long sqrMagnitudeLong => (long)x * x + (long)y * y + (long)z * z;

        public bool Equals(Int3 other) => this == other;
        public override bool Equals(object obj) => obj is Int3 other && this == other;
        public override int GetHashCode() => x * 73856093 ^ y * 19349669 ^ z * 83492791;
        public override string ToString() => "( " + x + ", " + y + ", " + z + ")";
    }
}
