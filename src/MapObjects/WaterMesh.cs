/*
 * Creates a water surface from Unity's built-in plane primitive with a given material, position
 * and scale, and destroys it in DestroyObject.
 */
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class WaterMesh : MapObject
    {
        private Material _material;
        private Vector3 _position;
        private Vector3 _scale;

        public WaterMesh(Material material, Vector3 position, Vector3 scale)
        {
            _material = material;
            _position = position;
            _scale = scale;
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            // Unity's plane primitive is 10 by 10 units in XZ at scale 1 and comes with a
            // MeshCollider, so a scale X of 3 makes it 30 units wide.
            GameObject = GameObject.CreatePrimitive(PrimitiveType.Plane);
            var renderer = GameObject.GetComponent<MeshRenderer>();
            renderer.material = _material;
            GameObject.transform.position = _position;
            GameObject.transform.localScale = _scale;
            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
