using System.Threading;
using System.Threading.Tasks;
using EasyRoads3Dv3;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A pillar standing on the ground (Position, y = 0) under a marker of a bridge road. Like
    /// PillarsElevationStrategy it is scaled for a mesh two units tall: its Y scale is half the gap
    /// to the bridge and its centre sits midway, sunk by 7 % of the scale. Its footprint is Size
    /// square.
    /// </summary>
    public class BridgePillar : CollidingMapObject
    {
        private readonly GameObject _prefab;
        private readonly ERRoad _road;
        private readonly int _markerIndex;
        private readonly Vector3 _bridgePoint;

        public BridgePillar(Vector3 bridgePoint, float size, GameObject prefab, ERRoad road, int markerIndex)
        {
            _bridgePoint = bridgePoint;
            _prefab = prefab;
            _road = road;
            _markerIndex = markerIndex;
            Position = bridgePoint.SetY(0f);
            Size = size;
            SetAabb(Position.ToVector2XZ().FromPosition(size));
        }

        public Vector3 Position { get; }

        public float Size { get; }

        /// <summary>
        /// The bridge marker above the pillar as the road has it now (after the bridge was lifted
        /// onto the terrain), or the bridge point the pillar was made for.
        /// </summary>
        public Vector3 GetMarkerPosition()
        {
            if (_road != null)
            {
                Vector3[] markers = _road.GetMarkerPositions();
                if (_markerIndex < markers.Length)
                {
                    return markers[_markerIndex];
                }
            }

            return _bridgePoint;
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = _prefab != null ? Object.Instantiate(_prefab) : GameObject.CreatePrimitive(PrimitiveType.Cube);
            float bridgeHeight = GetMarkerPosition().y;
            float pillarHeight = (bridgeHeight - Position.y) * 0.5f;
            GameObject.transform.position = Position.SetY((bridgeHeight + Position.y) * 0.5f - pillarHeight * 0.07f);
            GameObject.transform.localScale = new Vector3(Size, pillarHeight, Size);
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
