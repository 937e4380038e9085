using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.Data.ConvertedData
{
    /// <summary>
    /// An OSM footprint converted to world space: the foundation polygon on the X/Z plane, in world
    /// coordinates, and the anchor for the object's GameObject, the centre of the polygon's
    /// bounds at height 0. A mesh built from the polygon is in world coordinates, so an object
    /// placed at the anchor draws it shifted by -GameObjectPosition.
    /// </summary>
    public class UnitySpacePosition
    {
        public Polygon FoundationPolygon { get; }
        public Vector3 GameObjectPosition { get; }

        public UnitySpacePosition(Polygon foundationPolygon)
        {
            FoundationPolygon = foundationPolygon;
            Rect bounds = foundationPolygon.AABB;
            GameObjectPosition = new Vector3(bounds.center.x, 0f, bounds.center.y);
        }

        public UnitySpacePosition(Polygon foundationPolygon, Vector3 gameObjectPosition)
        {
            FoundationPolygon = foundationPolygon;
            GameObjectPosition = gameObjectPosition;
        }
    }
}
