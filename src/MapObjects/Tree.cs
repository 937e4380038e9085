/*
 * Places a tree prefab, turned about Y and scaled to a height in meters. The constructor computes
 * the scale from the draft bounds and registers, through SetAabb, an axis-aligned XZ footprint
 * centered on the position. CreateObject instantiates the prefab with that scale, stopping first
 * if cancelled, and DestroyObject removes it.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class Tree : CollidingMapObject
    {
        public readonly MapObjectDraft Draft;
        public readonly Meter Height;
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;

        private readonly Vector3 _localScale;

        public Tree(MapObjectDraft draft, Vector3 position, Meter height, float rotation, MetricUnits metricUnits)
        {
            Draft = draft;
            Position = position;
            Height = height;
            Rotation = Quaternion.Euler(0, rotation, 0);
            // Computed before SetFullAABB, which reads it.
            _localScale = metricUnits.GetLocalScaleFromMeters(Height, Draft.Bounds);
            SetFullAABB();
        }

        private void SetFullAABB()
        {
            // Bounds size (2, 6, 2) with scale (1.5, 1.5, 1.5) gives (3, 9, 3), and its XZ part
            // (3, 3) becomes the footprint; rotation is ignored.
            SetAABB((Vector3.Scale(Draft.Bounds.size, _localScale)).ToVector2XZ());
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            GameObject = Object.Instantiate(
                Draft.Prefab,
                Position,
                Rotation);
            GameObject.transform.localScale = _localScale;
            return Task.CompletedTask;
        }

        private void SetAABB(Vector2 size)
        {
            // With size (3, 3) and Position at X 10, Z 4, the rectangle starts at (8.5, 2.5) and
            // measures 3 by 3.
            SetAabb(new Rect(
                    Position.ToVector2XZ() - size * 0.5f,
                    size
                )
            );
        }

        protected override void DestroyObject()
        {
            if (GameObject == null)
            {
                // There is nothing to destroy if CreateObject never ran or threw on cancellation.
                return;
            }

            Object.Destroy(GameObject);
        }
    }
}
