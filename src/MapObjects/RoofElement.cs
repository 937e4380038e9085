/*
 * Represents a roof decoration taken from a draft that supplies its prefab, mesh and material. The
 * mesh reaches the GpuMapObject base through the GetMesh override, and the material through
 * Material. CreateObject can also spawn the draft's prefab and attach it to the owning building.
 * Bounds come from the position and the given size.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Generators.RoofElements;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class RoofElement : GpuMapObject
    {
        private Building _building;
        private Mesh _mesh;

        public RoofElement(Vector3 position, Quaternion rotation, Vector3 size, Vector3 scale, Building building,
            RoofElementDraft draft) : base(position, rotation, scale, null)
        {
            _building = building;
            Draft = draft;
            _mesh = Draft.Mesh;
            Material = Draft.Material;
            // size is used only for these bounds, which are centered on position; the base
            // receives scale, not size.
            Bounds = new Bounds(position, size);
        }

        public RoofElementDraft Draft { get; private set; }
        public Bounds Bounds { get; }

        public override Mesh GetMesh()
        {
            return _mesh;
        }

        protected override async Task CreateObject(CancellationToken cancellationToken)
        {
            GameObject =
                Object.Instantiate(Draft.Prefab, Position, Rotation);
            GameObject.transform.localScale = Scale;
            // The prefab is attached only if the building already exists; otherwise it stays at
            // the scene root.
            if (_building.IsCreated)
            {
                // SetParent keeps the world position, rotation and scale, so Unity adjusts the
                // local values to the building's transform.
                GameObject.transform.SetParent(_building.GameObject.transform);
            }
        }

        protected override void DestroyObject()
        {
            Object.Destroy(GameObject);
        }
    }
}
