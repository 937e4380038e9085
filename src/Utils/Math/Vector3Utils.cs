using UnityEngine;

namespace MapOperator.Runtime.Utils.Math
{
    public static class Vector3Utils
    {
        /// <summary>
        /// Spherical interpolation from a to b around relativeCenter instead of the origin: both
        /// points are taken relative to the centre, slerped, and moved back. A centre far below
        /// the points gives a gentle arc between them; t = 0 gives a and t = 1 gives b.
        /// </summary>
        public static Vector3 RelativeSlerp(Vector3 a, Vector3 b, Vector3 relativeCenter, float t)
        {
            return Vector3.Slerp(a - relativeCenter, b - relativeCenter, t) + relativeCenter;
        }
    }
}
