/*
 * Places a trash container prefab sized to the draft's height in meters, attached to a building
 * when no other parent was set. The constructor sets a square XZ footprint from that height
 * through SetAabb. CreateObject spawns the prefab and then scales it from its own rendered bounds.
 * DestroyObject removes it.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Generators.TrashContainer;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class TrashContainer : CollidingMapObject
    {
        private MetricUnits _metricUnits;
        protected Building Building;
        protected TrashContainerDraft Draft;
        protected Vector3 Position;
        protected Quaternion Rotation;

        public TrashContainer(TrashContainerDraft draft, Building building, Vector3 position, Quaternion rotation,
            MetricUnits metricUnits)
        {
            Draft = draft;
            Position = position;
            Rotation = rotation;
            _metricUnits = metricUnits;
            Building = building;
            // The draft height sets both sides of the square footprint: a 2 m height gives a
            // square 2 meters across, in world units.
            float size = metricUnits.MeterToWorldUnits(draft.Height);
            var vector2Size = new Vector2(size, size);
            SetAabb(
                Position.ToVector2XZ().FromPosition(vector2Size)
            );
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            if (GameObjectParent == null)
            {
                // A parent set earlier takes precedence; otherwise the building's transform is
                // used only if the building has been created, and null if not.
                GameObjectParent = Building.IsCreated ? Building.GameObject.transform : null;
            }

            GameObject = Object.Instantiate(
                Draft.Prefab,
                Position,
                Rotation);
            // Renderer.bounds are the world-space bounds of the new instance, so the prefab's
            // scale and Rotation affect the scale computed next; the prefab root needs a
            // MeshRenderer.
            Bounds bounds = GameObject.GetComponent<MeshRenderer>().bounds;
            GameObject.transform.localScale = _metricUnits.GetLocalScaleFromMeters(Draft.Height, bounds);
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
