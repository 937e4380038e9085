using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A small prop scattered over open ground (a rock, a bush). Its prefab is scaled uniformly to
    /// the drawn size, then its height alone by the height scale, so copies of one draft differ in
    /// shape. The footprint is the scaled prefab bounds times the draft's bounds scale.
    /// </summary>
    public class Decoration : CollidingMapObject
    {
        public readonly DecorationDraft Draft;
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;

        private readonly Vector3 _localScale;

        public Decoration(DecorationDraft draft, Vector3 position, Meter size, float rotation, MetricUnits metricUnits,
            float heightScale)
        {
            Draft = draft;
            Position = position;
            Rotation = Quaternion.Euler(0, rotation, 0);
            Vector3 scale = metricUnits.GetLocalScaleFromMeters(size, draft.Bounds);
            _localScale = new Vector3(scale.x, scale.y * heightScale, scale.z);
            Vector3 footprint = Vector3.Scale(Vector3.Scale(draft.Bounds.size, _localScale), draft.BoundsScale);
            Vector2 size2 = footprint.ToVector2XZ();
            SetAabb(new Rect(Position.ToVector2XZ() - size2 * 0.5f, size2));
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            GameObject = Object.Instantiate(Draft.Prefab, Position, Rotation);
            GameObject.transform.localScale = _localScale;
            return Task.CompletedTask;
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
