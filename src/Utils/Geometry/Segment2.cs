using System;
using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// A 2D segment from a to b. Compared by value, so it can key a dictionary.
    /// </summary>
    [Serializable]
    public struct Segment2 : IEquatable<Segment2>
    {
        public Vector2 a;
        public Vector2 b;

        public Segment2(Vector2 a, Vector2 b)
        {
            this.a = a;
            this.b = b;
        }

        public float Length => (b - a).magnitude;

        public Vector2 Center => (a + b) * 0.5f;

        /// <summary>Unit vector from a to b (zero for a zero-length segment).</summary>
        public Vector2 Direction => (b - a).normalized;

        public Rect AABB => Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y),
            Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));

        /// <summary>Point at fraction t of the way from a to b; t is not clamped.</summary>
        public Vector2 GetPoint(float t) => Vector2.LerpUnclamped(a, b, t);

        /// <summary>
        /// Cuts the segment into equal pieces no shorter than minLength (as many as fit); a segment
        /// shorter than minLength, or a minLength of zero or less, comes back whole.
        /// </summary>
        public IEnumerable<Segment2> DivideIntoSmallerSegments(float minLength)
        {
            int count = minLength > 0 ? Mathf.Max(1, Mathf.FloorToInt(Length / minLength)) : 1;
            for (int i = 0; i < count; i++)
                yield return new Segment2(GetPoint((float)i / count), i == count - 1 ? b : GetPoint((float)(i + 1) / count));
        }

        public static explicit operator Line2(Segment2 segment) => new Line2(segment.a, segment.Direction);

        public bool Equals(Segment2 other) => a.Equals(other.a) && b.Equals(other.b);

        public override bool Equals(object obj) => obj is Segment2 other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(a, b);

        public static bool operator ==(Segment2 left, Segment2 right) => left.Equals(right);

        public static bool operator !=(Segment2 left, Segment2 right) => !left.Equals(right);

        public override string ToString() => $"Segment2({a}, {b})";
    }
}
