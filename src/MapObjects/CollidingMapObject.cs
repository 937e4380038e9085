using MapOperator.Runtime.Utils.Collections;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A map object with a footprint on the ground (X/Z plane) that others must not overlap:
    /// WorldObjects checks it against the collision grid, R-trees and quad trees index it.
    /// Subclasses set the footprint in their constructor.
    /// </summary>
    public abstract class CollidingMapObject : MapObject, IBoundingBoxUser, ISpatialData
    {
        private Rect _aabb;

        public Rect AABB => _aabb;

        public Rect Envelope => _aabb;

        protected void SetAabb(Rect aabb)
        {
            _aabb = aabb;
        }
    }
}
