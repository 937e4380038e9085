using System;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// A 3D segment from a to b.
    /// </summary>
    [Serializable]
    public struct Segment3 : IEquatable<Segment3>
    {
        public Vector3 a;
        public Vector3 b;

        public Segment3(Vector3 a, Vector3 b)
        {
            this.a = a;
            this.b = b;
        }

        public float Length => (b - a).magnitude;

        public Vector3 Center => (a + b) * 0.5f;

        /// <summary>Unit vector from a to b (zero for a zero-length segment).</summary>
        public Vector3 Direction => (b - a).normalized;

        /// <summary>Point at fraction t of the way from a to b; t is not clamped.</summary>
        public Vector3 GetPoint(float t) => Vector3.LerpUnclamped(a, b, t);

        /// <summary>Drops the height: (x, y, z) becomes (x, z).</summary>
        public Segment2 ToSegment2XZ() => new Segment2(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

        /// <summary>
        /// Horizontal vector of length distance, perpendicular to the segment and pointing to its
        /// left seen from above (for a segment along +z it points to -x). Adding it to a point on
        /// the segment moves the point to the left edge of a strip whose half-width is distance.
        /// </summary>
        public Vector3 GetDistanceFromCenterToEdge(float distance)
        {
            var d = b - a;
            var left = new Vector3(-d.z, 0f, d.x);
            return left.sqrMagnitude > 0f ? left.normalized * distance : Vector3.zero;
        }

        public bool Equals(Segment3 other) => a.Equals(other.a) && b.Equals(other.b);

        public override bool Equals(object obj) => obj is Segment3 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(a, b);

        public override string ToString() => $"Segment3({a}, {b})";
    }
}
