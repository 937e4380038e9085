/*
 * Places a vehicle prefab at a given position and rotation, with GameObjectParent set in the
 * constructor. Its XZ footprint comes straight from the draft bounds, and the instance keeps the
 * prefab's own scale.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Drafts.Vehicles;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class Vehicle : CollidingMapObject
    {
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;
        public readonly VehicleDraft Draft;

        public Vehicle(VehicleDraft draft, Vector3 position, Quaternion rotation, Transform parent)
        {
            Draft = draft;
            Position = position;
            Rotation = rotation;
            GameObjectParent = parent;
            // The draft bounds are used unscaled and unrotated: a size of (2, 1.5, 4.5) gives a 2
            // by 4.5 rectangle centered on the position.
            Vector2 bounds = Draft.bounds.size.ToVector2XZ();
            SetAabb(new Rect(position.ToVector2XZ() - bounds * 0.5f, bounds));
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            // No scale is applied, so the prefab's scale must already match the bounds used for
            // the footprint.
            GameObject = Object.Instantiate(
                Draft.Prefab,
                Position,
                Rotation);
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
