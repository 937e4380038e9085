using System;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class MatrixExtensions
    {
        /// <summary>
        /// Splits a TRS matrix back into position, rotation and scale (the scale is lossy, so
        /// negative or skewed scales do not come back).
        /// </summary>
        public static Tuple<Vector3, Quaternion, Vector3> GetTransform(this Matrix4x4 matrix)
        {
            return new Tuple<Vector3, Quaternion, Vector3>(matrix.GetPosition(), matrix.rotation, matrix.lossyScale);
        }
    }
}
