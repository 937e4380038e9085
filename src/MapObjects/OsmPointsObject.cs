using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A prefab instance standing at a tagged OSM point (a bench, a post box, a bus stop...). It
    /// keeps its point, so modifiers can read the tags once the object exists. It is placed where
    /// the map says, so it takes part in no collision check.
    /// </summary>
    public class OsmPointsObject : MapObject
    {
        public readonly OsmPoint OsmPoint;
        public readonly MapObjectDraft Draft;
        public readonly Vector3 Position;
        public readonly Quaternion Rotation;

        private readonly Vector3 _localScale;

        /// <summary>
        /// The size is the height in meters the prefab is scaled to; the rotation is in degrees
        /// around the vertical axis.
        /// </summary>
        public OsmPointsObject(OsmPoint osmPoint, MapObjectDraft draft, Vector3 position, Meter size, float rotation,
            MetricUnits metricUnits)
        {
            OsmPoint = osmPoint;
            Draft = draft;
            Position = position;
            Rotation = Quaternion.Euler(0, rotation, 0);
            _localScale = metricUnits.GetLocalScaleFromMeters(size, draft.Bounds);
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
