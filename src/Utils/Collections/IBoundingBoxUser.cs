using UnityEngine;

namespace MapOperator.Runtime.Utils.Collections
{
    /// <summary>
    /// Object with an axis-aligned 2D box on the XZ plane, as stored by QuadTree.
    /// </summary>
    public interface IBoundingBoxUser
    {
        Rect AABB { get; }
    }
}
