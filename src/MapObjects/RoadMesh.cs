/*
 * Turns a prepared road mesh draft into a static GameObject with a mesh and one material. The
 * constructor records the parent in GameObjectParent. CreateObject builds the filter and renderer
 * from the draft, and DestroyObject destroys the object.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class RoadMesh : MapObject
    {
        public readonly MeshDraft MeshDraft;
        private Material _material;

        public RoadMesh(MeshDraft meshDraft, Transform parent, Material material)
        {
            MeshDraft = meshDraft;
            _material = material;
            GameObjectParent = parent;
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = new GameObject("road") { isStatic = true };
            var filter = GameObject.AddComponent<MeshFilter>();
            var renderer = GameObject.AddComponent<MeshRenderer>();
            renderer.material = _material;
            // ToMesh runs on every CreateObject, so each recreation builds a new Mesh from the
            // same draft.
            filter.mesh = MeshDraft.ToMesh();
            // Raises the whole road by 0.001 units; the vertex heights in the draft stay relative
            // to that offset.
            GameObject.transform.position = new Vector3(0, 0.001f, 0);

            return Task.CompletedTask;
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
