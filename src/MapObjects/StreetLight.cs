/*
 * Places a street light prefab scaled so its height matches the draft's height in meters. Before
 * anything is spawned, the constructor computes the scale and an axis-aligned footprint on the XZ
 * plane, which it passes to SetAabb. CreateObject instantiates the prefab with that scale, and
 * DestroyObject removes it.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Drafts.StreetLights;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class StreetLight : CollidingMapObject
    {
        private MetricUnits _metricUnits;
        protected StreetLightDraft Draft;
        protected Quaternion Rotation;
        protected Vector3 LocalScale;

        public StreetLight(StreetLightDraft draft, Vector3 position, Quaternion rotation, MetricUnits metricUnits)
        {
            Draft = draft;
            Position = position;
            Rotation = rotation;
            _metricUnits = metricUnits;
            // The scale comes from the draft's height and its prefab bounds, and it is set before
            // InitializeBounds, which reads it.
            LocalScale = metricUnits.GetLocalScaleFromMeters(draft.Height, Draft.Bounds);
            InitializeBounds();
        }

        public Vector3 Position { get; protected set; }

        private void InitializeBounds()
        {
            // Multiplying by Vector3.one leaves the size unchanged; bounds size (0.4, 5, 0.4) with
            // LocalScale (2, 2, 2) gives (0.8, 10, 0.8).
            Vector3 size = Vector3.Scale(Vector3.Scale(Draft.Bounds.size, LocalScale),
                Vector3.one); //Scale By default is set to 1f
            SetBound(new Vector2(size.x, size.z));
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = Object.Instantiate(
                Draft.Prefab,
                Position,
                Rotation);
            GameObject.transform.localScale = LocalScale;
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            // There is nothing to destroy if CreateObject never ran.
            if (GameObject == null)
            {
                return;
            }

            Object.Destroy(GameObject);
        }

        private void SetBound(Vector2 size)
        {
            // The rectangle is centered on Position's XZ: size (0.8, 0.8) at X 10, Z 4 spans 9.6
            // to 10.4 in X and 3.6 to 4.4 in Z.
            SetAabb(new Rect(
                    Position.ToVector2XZ() - size * 0.5f,
                    size
                )
            );
        }
    }
}
