/*
 * Weighted entrance asset with a prefab, height range and material. Validation copies the prefab's
 * mesh, its material when none is set, and the mesh bounds into hidden serialized fields.
 */
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts
{
    [CreateAssetMenu(fileName = "Entrance", menuName = "MapOperator/Entrance/Draft")]
    public class EntranceDraft : ScriptableObject, IHasWeight
    {
        public GameObject Prefab;
        public Meter      MinHeight = new Meter(1);
        public Meter      MaxHeight = new Meter(1);
        public Material   Material;
        [SerializeField]
        private float     weight    = 1f;

        [SerializeField]
        [HideInInspector]
        private Mesh   _mesh;
        [SerializeField]
        [HideInInspector]
        private Bounds _bounds;
        
        /// <summary>
        /// Weight exposed through IHasWeight; defaults to 1.
        /// </summary>
        public float Weight => weight;
        public Mesh Mesh => _mesh;

        public Bounds Bounds => _bounds;


        private void OnValidate()
        {
            if (Prefab != null)
            {
                if (Prefab.TryGetComponent(out MeshFilter meshFilter))
                {
                    _mesh = meshFilter.sharedMesh;
                }

                // An assigned material takes precedence; only an empty slot is filled from the
                // prefab's MeshRenderer.
                if (Material ==null&& Prefab.TryGetComponent(out MeshRenderer meshRenderer))
                {
                   Material = meshRenderer.sharedMaterial;
                }
            }
           
            // Without a cached mesh the bounds become a zero-size Bounds at the origin, and a mesh
            // cached earlier survives a cleared prefab.
            _bounds =_mesh!=null ? _mesh.bounds : new Bounds();
        }
    }
}
