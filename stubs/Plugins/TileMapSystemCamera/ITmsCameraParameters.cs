// Stand-in for the tile-map camera package's parameter contract (TileMapSystemCamera.Parameters.ITmsCameraParameters).
using UnityEngine;

namespace TileMapSystemCamera.Parameters
{
    /// <summary>Speeds and limits a map camera reads: movement, zoom, rotation, height range and X axis angle.</summary>
    public interface ITmsCameraParameters
    {
        float MovementSpeed { get; }
        float MinZoomSpeedModifier { get; }
        float MaxZoomSpeedModifier { get; }
        float RotationSpeed { get; }
        float ZoomSpeed { get; }
        float ZoomAcceleration { get; }
        float MovingToTargetAcceleration { get; }
        float MaxYDistance { get; }
        float MinYDistance { get; }
        float MaxXAxisAngle { get; }
        float MinXAxisAngle { get; }
        AnimationCurve XAxisAngleCurve { get; }
        bool MoveByEdge { get; }
    }
}
