/*
 * Places a tunnel prefab sized to a fixed 5 meters. The constructor registers, through SetAabb, a
 * square XZ footprint 5 meters across in world units. CreateObject spawns the prefab and scales it
 * from its rendered bounds to the same 5 meters. DestroyObject removes it.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class Tunnel : CollidingMapObject
    {
        private MetricUnits _metricUnits;
        private GameObject _prefab;
        protected Vector3 Position;
        protected Quaternion Rotation;

        public Tunnel(Vector3 position, Quaternion rotation, MetricUnits metricUnits, GameObject prefab)
        {
            Position = position;
            Rotation = rotation;
            _metricUnits = metricUnits;
            _prefab = prefab;

            // The same 5-meter value sets the footprint here and the scale in CreateObject;
            // changing only one makes them disagree.
            float size = metricUnits.MeterToWorldUnits(new Meter(5f));
            var vector2Size = new Vector2(size, size);
            SetAabb(
                Position.ToVector2XZ().FromPosition(vector2Size)
            );
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = Object.Instantiate(
                _prefab,
                Position,
                Rotation);

            // These are the world-space bounds of the new instance, so Rotation and the prefab's
            // scale feed into the result; the prefab root needs a MeshRenderer.
            Bounds bounds = GameObject.GetComponent<MeshRenderer>().bounds;
            GameObject.transform.localScale = _metricUnits.GetLocalScaleFromMeters(new Meter(5f), bounds);
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
