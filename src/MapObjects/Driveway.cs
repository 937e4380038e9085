using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A flat strip of the given width along a segment of the X/Z plane (from an entrance toward a
    /// road), lifted by yAltitude. Its mesh is a quad built around the segment; the GameObject
    /// stands at the segment's start.
    /// </summary>
    public class Driveway : MapObject
    {
        private readonly GameObject _prefab;
        private readonly Material _material;
        private readonly float _width;
        private readonly float _yAltitude;

        public Driveway(GameObject prefab, Material material, Segment2 segment, float width, float yAltitude)
        {
            _prefab = prefab;
            _material = material;
            Segment = segment;
            _width = width;
            _yAltitude = yAltitude;
        }

        public Segment2 Segment { get; }

        /// <summary>
        /// The strip's four corners relative to the segment's start, in the order start left,
        /// start right, end right, end left (left seen looking from start to end).
        /// </summary>
        public Vector3[] GetLocalCorners()
        {
            Vector2 along = Segment.b - Segment.a;
            Vector2 side = new Vector2(-along.y, along.x).normalized * (_width * 0.5f);
            return new[]
            {
                new Vector3(side.x, 0, side.y),
                new Vector3(-side.x, 0, -side.y),
                new Vector3(along.x - side.x, 0, along.y - side.y),
                new Vector3(along.x + side.x, 0, along.y + side.y),
            };
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = _prefab != null
                ? Object.Instantiate(_prefab)
                : new GameObject("Driveway", typeof(MeshFilter), typeof(MeshRenderer));
            GameObject.name = "Driveway";
            GameObject.transform.position = new Vector3(Segment.a.x, _yAltitude, Segment.a.y);
            GameObject.transform.rotation = Quaternion.identity;
            GameObject.transform.localScale = Vector3.one;

            var mesh = new Mesh { name = "Driveway" };
            mesh.vertices = GetLocalCorners();
            // Both triangles wind clockwise seen from above, so the strip faces up.
            mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
            mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();

            if (!GameObject.TryGetComponent(out MeshFilter meshFilter))
            {
                meshFilter = GameObject.AddComponent<MeshFilter>();
            }

            meshFilter.sharedMesh = mesh;
            if (!GameObject.TryGetComponent(out MeshRenderer meshRenderer))
            {
                meshRenderer = GameObject.AddComponent<MeshRenderer>();
            }

            if (_material != null)
            {
                meshRenderer.sharedMaterial = _material;
            }

            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            if (GameObject != null)
            {
                Object.Destroy(GameObject);
            }
        }
    }
}
