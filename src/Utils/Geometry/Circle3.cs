using System;
using UnityEngine;

// PolygonRandoms imports this namespace for its circles.
namespace MapOperator.Runtime.Utils.MathX
{
    /// <summary>
    /// A circle in 3D space given by its centre and radius.
    /// </summary>
    [Serializable]
    public struct Circle3
    {
        public Vector3 center;
        public float radius;

        public Circle3(Vector3 center, float radius)
        {
            this.center = center;
            this.radius = radius;
        }

        public override string ToString() => $"Circle3({center}, {radius})";
    }
}
