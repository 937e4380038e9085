/*
 * Places a tombstone prefab, turned about Y and scaled to match a given height in meters. The
 * constructor works out that scale and an XZ footprint, which it passes to SetAabb. CreateObject
 * instantiates the prefab with the scale, stopping first if cancelled, and DestroyObject removes
 * it.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class Tombstone : CollidingMapObject
    {
        protected readonly MapObjectDraft Draft;
        protected Meter Height;
        protected Vector3 Position;
        protected Quaternion Rotation;

        private readonly Vector3 _localScale;

        public Tombstone(MapObjectDraft draft, Vector3 position, Meter height, float rotation, MetricUnits metricUnits)
        {
            Draft = draft;
            Position = position;
            Height = height;
            // rotation is a yaw in degrees about the vertical axis.
            Rotation = Quaternion.Euler(0, rotation, 0);
            _localScale = metricUnits.GetLocalScaleFromMeters(Height, Draft.Bounds);
            InitializeBounds();
        }

        private void InitializeBounds()
        {
            // The draft bounds are scaled by the height scale and then by BoundsScale: size (1, 2,
            // 0.5), scale (1.5, 1.5, 1.5) and BoundsScale (0.8, 1, 0.8) give (1.2, 3, 0.6).
            // Rotation is not applied, so the footprint follows the unrotated bounds.
            Vector3 size = Vector3.Scale(Vector3.Scale(Draft.Bounds.size, _localScale),
                Draft.BoundsScale);
            SetBound(new Vector2(size.x, size.z));
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            // A cancelled token throws here, before any GameObject exists.
            cancellationToken.ThrowIfCancellationRequested();
            GameObject = Object.Instantiate(
                Draft.Prefab,
                Position,
                Rotation);
            GameObject.transform.localScale = _localScale;
            return Task.CompletedTask;
        }

        private void SetBound(Vector2 size)
        {
            // Centers the rectangle on Position, so its min corner is Position's XZ minus half the
            // size.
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
                return;
            }

            Object.Destroy(GameObject);
        }
    }
}
