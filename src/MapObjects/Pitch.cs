/*
 * Builds a sports pitch from its centre, direction, length and width. The constructor stores the
 * pitch's frame and derives its ground footprint from the rotated rectangle. Later, on the main
 * thread, CreateObject makes an unscaled root turned along the direction, stretches the sport's
 * pitch prefab under it and places two copies of each additional model, one at each end.
 * DestroyObject releases the copies it recorded, then the root.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A sports pitch: the pitch prefab of its sport stretched over the pitch rectangle (its
    /// length along the prefab's Z axis, its width along X), with the type's additional objects
    /// (goals, hoops) at both ends of the length, facing the centre. The parts hang under an
    /// unscaled root at the centre. The footprint is the rectangle's bounding box.
    /// </summary>
    public class Pitch : CollidingMapObject
    {
        public readonly long OsmId;
        public readonly PitchType PitchType;
        public readonly Vector3 Center;
        public readonly Vector3 Direction;
        public readonly float Length;
        public readonly float Width;

        private readonly MetricUnits _metricUnits;
        /// <summary>
        /// Filled by CreateObject with every additional copy it makes, so DestroyObject can release
        /// them.
        /// </summary>
        private readonly List<PitchAdditionalObject> _additionalObjects = new List<PitchAdditionalObject>();

        /// <summary>
        /// The center's y is the pitch's altitude; direction is the unit vector of its length on
        /// the ground.
        /// </summary>
        public Pitch(long osmId, PitchType pitchType, Vector3 center, Vector2 direction, float length, float width,
            MetricUnits metricUnits)
        {
            OsmId = osmId;
            PitchType = pitchType;
            Center = center;
            Direction = new Vector3(direction.x, 0, direction.y).normalized;
            Length = length;
            Width = width;
            _metricUnits = metricUnits;

            // The footprint is the axis-aligned box around the rotated rectangle: each half extent
            // adds the absolute projections of the half length and the half width. For direction
            // (1,0), length 100 and width 60, the extent is (50,30) and the box is 100 by 60. For
            // direction (1,1), the half vectors are about (35.4,35.4) and (-21.2,21.2), so the
            // extent is (56.6,56.6).
            Vector2 halfLength = direction.normalized * (length * 0.5f);
            Vector2 halfWidth = new Vector2(-direction.normalized.y, direction.normalized.x) * (width * 0.5f);
            Vector2 extent = new Vector2(Mathf.Abs(halfLength.x) + Mathf.Abs(halfWidth.x),
                Mathf.Abs(halfLength.y) + Mathf.Abs(halfWidth.y));
            SetAabb(new Rect(new Vector2(center.x, center.z) - extent, extent * 2));
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // LookRotation turns the root's Z axis along the length, so local Z measures the
            // length and local X the width.
            Quaternion rotation = Quaternion.LookRotation(Direction, Vector3.up);
            GameObject = new GameObject($"Pitch_{OsmId}");
            GameObject.transform.position = Center;
            GameObject.transform.rotation = rotation;

            GameObject surface = Object.Instantiate(PitchType.PitchPrefab, Center, rotation, GameObject.transform);
            Vector3 size = GetPrefabSize(PitchType.PitchPrefab);
            // The surface is scaled so its mesh fills the rectangle: a 10 by 10 mesh on a pitch
            // 100 long and 60 wide gets scale (6, 1, 10). The root stays unscaled, so these values
            // are not multiplied by anything.
            surface.transform.localScale = new Vector3(Width / size.x, 1, Length / size.z);

            // A pitch type with no additional models gets only the surface.
            foreach (AdditionalPitchObjectModel model in PitchType.AdditionalPitchObjectModels ?? new AdditionalPitchObjectModel[0])
            {
                if (model.ObjectPrefab == null)
                {
                    continue;
                }

                // One scale per model, shared by both of its copies.
                Vector3 scale = _metricUnits.GetLocalScaleFromMeters(model.MeterwiseSize, GetPrefabBounds(model.ObjectPrefab));
                foreach (float side in new[] { 1f, -1f })
                {
                    // Side 1 puts a copy at the end ahead along Direction, facing back; side -1
                    // puts one at the opposite end, facing forward. So both copies face the
                    // centre.
                    var additionalObject = new PitchAdditionalObject(model.ObjectPrefab,
                        Center + Direction * (side * Length * 0.5f), -Direction * side, scale);
                    additionalObject.CreateObject(GameObject.transform);
                    _additionalObjects.Add(additionalObject);
                }
            }

            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            foreach (PitchAdditionalObject additionalObject in _additionalObjects)
            {
                additionalObject.Destroy();
            }

            // Emptying the list means a later destroy has no copies left to release again.
            _additionalObjects.Clear();
            if (GameObject != null)
            {
                Object.Destroy(GameObject);
            }
        }

        private static Bounds GetPrefabBounds(GameObject prefab)
        {
            // Only a MeshFilter on the prefab's root counts. Without one, or without a mesh, the
            // bounds fall back to a 1 by 1 by 1 box.
            return prefab.TryGetComponent(out MeshFilter meshFilter) && meshFilter.sharedMesh != null
                ? meshFilter.sharedMesh.bounds
                : new Bounds(Vector3.zero, Vector3.one);
        }

        private static Vector3 GetPrefabSize(GameObject prefab)
        {
            Vector3 size = GetPrefabBounds(prefab).size;
            // An axis of zero size becomes 1, so the surface scale never divides by zero.
            return new Vector3(size.x > 0 ? size.x : 1, size.y > 0 ? size.y : 1, size.z > 0 ? size.z : 1);
        }
    }
}
