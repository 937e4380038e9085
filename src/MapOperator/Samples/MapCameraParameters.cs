/*
 * Supplies a fixed set of tuning values for the tile map camera through ITmsCameraParameters, each
 * one a get-only property with a constant initializer.
 */
using TileMapSystemCamera.Parameters;
using UnityEngine;

namespace MapOperator.Samples
{
    public class MapCameraParameters : ITmsCameraParameters
    {
        public float MovementSpeed { get; } = 1000f;
        public float MinZoomSpeedModifier { get; } = 0.1f;
        public float MaxZoomSpeedModifier { get; } = 1f;
        public float RotationSpeed { get; } = 1000f;
        public float ZoomSpeed { get; } = 5000f;
        public float ZoomAcceleration { get; } = 50;
        public float MovingToTargetAcceleration { get; } = 0.01f;

        public float MaxYDistance { get; } = 2000000f;
        public float MinYDistance { get; } = 250f;
        public float MaxXAxisAngle { get; } = 90f;
        public float MinXAxisAngle { get; } = 90f;
        /// <summary>
        /// The linear curve from (0,0) to (1,1) returns its input unchanged.
        /// </summary>
        public AnimationCurve XAxisAngleCurve { get; } = AnimationCurve.Linear(0, 0, 1, 1);
        public bool MoveByEdge { get; } = true;
    }
}
