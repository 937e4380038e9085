/*
 * Wraps a balcony draft as a map object; the draft supplies the mesh, and through the base
 * constructor, the material. CreateObject builds a GameObject with a MeshFilter and a
 * MeshRenderer, assigns the mesh and material, and applies the stored position, scale and
 * rotation. DestroyObject removes the GameObject only once IsCreated is set.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Drafts;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class Balcony : GpuMapObject
    {
        private BalconyDraft _draft;

        public Balcony(BalconyDraft draft, Vector3 position, Quaternion rotation, Vector3 scale) : base(position, rotation, scale, draft.Material)
        {
            _draft = draft;
        }
        
        public override Mesh GetMesh()
        {
            return _draft.Mesh;
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject = new GameObject("Balcony", typeof(MeshRenderer), typeof(MeshFilter));
            GameObject.GetComponent<MeshFilter>().mesh = GetMesh();
            GameObject.GetComponent<MeshRenderer>().material = Material;
            
            GameObject.transform.position = new Vector3(Position.x, Position.y, Position.z);
            GameObject.transform.localScale = Scale;
            GameObject.transform.rotation = Rotation;

            // All the work is synchronous, so the task is already complete and the token is never
            // consulted.
            return Task.CompletedTask;
        }
        
        protected override void DestroyObject()
        {
            if (IsCreated)
            {
                Object.Destroy(GameObject);
            }
        }
    }
}
