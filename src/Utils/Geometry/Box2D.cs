/*
 * Models a rectangle that can be turned about its centre, giving its world corners and testing
 * whether points lie inside it. Corner offsets are rotated from fixed local ones and shifted by
 * Origin, while Contains instead unrotates the queried point.
 */
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
    public struct Box2D
    {
        private readonly Vector2 _halfExtents;
        private float _rotation;
        private Vector2 _rotateTopLeft;
        private Vector2 _rotatedTopRight;
        private Vector2 _rotatedBottomLeft;
        private Vector2 _rotatedBottomRight;
        /// <summary>
        /// Unrotated corner offsets from Origin; they never change, so each Rotate starts from
        /// them.
        /// </summary>
        private Vector2 LocalTopLeft { get; }
        private Vector2 LocalTopRight { get; }
        private Vector2 LocalBottomLeft { get; }
        private Vector2 LocalBottomRight { get; }
        public Vector2 TopLeft => _rotateTopLeft + Origin;
        public Vector2 TopRight => _rotatedTopRight + Origin;
        public Vector2 BottomLeft => _rotatedBottomLeft + Origin;
        public Vector2 BottomRight => _rotatedBottomRight + Origin;
        public Vector2 Origin { get; }

        public Box2D(Vector2 origin, Vector2 halfExtents, float rotationInDegrease) : this(origin, halfExtents)
        {
            _halfExtents = halfExtents;
            Rotate(rotationInDegrease);
        }
        public Box2D(Vector2 origin, Vector2 halfExtents) : this()
        {
            _halfExtents = halfExtents;
            // Example: halfExtents (2,1) gives top-left (-2,1) and bottom-right (2,-1); until
            // Rotate runs, the rotated offsets equal these.
            LocalTopLeft = _rotateTopLeft = new Vector2(-halfExtents.x, halfExtents.y);
            LocalTopRight = _rotatedTopRight = new Vector2(halfExtents.x, halfExtents.y);
            LocalBottomLeft = _rotatedBottomLeft = new Vector2(-halfExtents.x, -halfExtents.y);
            LocalBottomRight = _rotatedBottomRight = new Vector2(halfExtents.x, -halfExtents.y);
            Origin = origin;
        }

        /// <summary>
        /// Rotation is absolute, not cumulative: Rotate(30) followed by Rotate(30) leaves the box
        /// at 30 degrees, because every call starts from the local corners.
        /// </summary>
        public void Rotate(float degrease)
        {
            _rotation = degrease;
            _rotateTopLeft = RotatePointAroundPivot(LocalTopLeft, Vector2.zero, degrease);
            _rotatedTopRight = RotatePointAroundPivot(LocalTopRight, Vector2.zero, degrease);
            _rotatedBottomLeft = RotatePointAroundPivot(LocalBottomLeft, Vector2.zero, degrease);
            _rotatedBottomRight = RotatePointAroundPivot(LocalBottomRight, Vector2.zero, degrease);
        }
        private static Vector2 RotatePointAroundPivot(Vector2 point, Vector2 pivot, float degrease)
        {
            return VectorExtensions.RotateAroundPivot(point, pivot, degrease);
        }

        public bool Contains(Vector2 point)
        {
            // Moves the point into the box's unrotated local frame, so an axis-aligned test is
            // enough.
            point = VectorExtensions.RotateAroundPivot(point, Origin, -_rotation) - Origin;

            // Bounds are inclusive: with Origin (5,5), halfExtents (2,1) and no rotation, (7,6)
            // maps to (2,1) and counts as inside.
            return -_halfExtents.x <= point.x && _halfExtents.x >= point.x &&
                   -_halfExtents.y <= point.y && _halfExtents.y >= point.y;
        }
    }
}
