using UnityEngine;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class BoundsExtensions
    {
        /// <summary>
        /// Footprint of the box on the ground plane: world x/z become rect x/y.
        /// </summary>
        public static Rect ToRect(this Bounds bounds)
        {
            return new Rect(bounds.min.x, bounds.min.z, bounds.size.x, bounds.size.z);
        }
    }
}
