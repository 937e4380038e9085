using System;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// An infinite 2D line through origin along direction.
    /// </summary>
    [Serializable]
    public struct Line2
    {
        public Vector2 origin;
        public Vector2 direction;

        public Line2(Vector2 origin, Vector2 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        /// <summary>
        /// Foot of the perpendicular from point onto the line; a zero direction gives the origin.
        /// </summary>
        public Vector2 NearestPoint(Vector2 point)
        {
            float sqr = direction.sqrMagnitude;
            if (sqr <= 0f) return origin;
            float t = Vector2.Dot(point - origin, direction) / sqr;
            return origin + direction * t;
        }

        public override string ToString() => $"Line2({origin}, {direction})";
    }
}
