using UnityEngine;

namespace MapOperator.Runtime.Data.ConvertedData
{
    public partial class LandData
    {
        /// <summary>
        /// Bounds of the foundation polygon on the X/Z plane, for the quad tree and the R-tree.
        /// </summary>
        public Rect AABB => UnitySpacePosition.FoundationPolygon.AABB;

        public Rect Envelope => AABB;
    }
}
