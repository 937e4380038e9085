using UnityEngine;

namespace MapOperator.Runtime.Data.ConvertedData
{
    public partial class PoiData
    {
        /// <summary>
        /// The fixed-size box around the point on the X/Z plane, for the R-tree.
        /// </summary>
        public Rect Envelope => _aabb;
    }
}
