/*
 * Balcony-specific settings on top of a map object draft: a material, wall height and length
 * ranges in meters, a ground-start flag, and a mesh and bounds taken from the prefab during
 * validation.
 */
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts
{
    [System.Serializable]
    public class BalconyDraft : MapObjectDraft
    {
        public          Material      Material;
        [SerializeField]
        [MeterRange(12, 100)]
        private Meter _minWallHeight;
        [SerializeField]
        [MeterRange(12, 100)]
        private Meter _maxWallHeight;
        [SerializeField]
        [MeterRange(3, 50)]
        private Meter _minWallLength;
        [SerializeField]
        [MeterRange(3, 100)]
        private Meter _maxWallLength;

        [SerializeField]
        [HideInInspector]
        private Mesh           _mesh;

        [SerializeField]
        private bool _startOnGround;
        public Mesh Mesh => _mesh;

        public Meter MinWallHeight => _minWallHeight;

        public Meter MaxWallHeight => _maxWallHeight;

        public Meter MinWallLength => _minWallLength;

        public Meter MaxWallLength => _maxWallLength;
        public bool StartOnGround => _startOnGround;


        /// <summary>
        /// Replaces the base validation. The mesh is refreshed whenever the prefab has a
        /// MeshFilter. A material that is already set is kept, and only an empty slot is filled
        /// from the prefab's MeshRenderer.
        /// </summary>
        public override void OnValidate()
        {
            if (Prefab != null)
            {
                if (Prefab.TryGetComponent(out MeshFilter meshFilter))
                {
                    _mesh = meshFilter.sharedMesh;
                }

                if (Material ==null &&  Prefab.TryGetComponent(out MeshRenderer meshRenderer))
                {
                    Material = meshRenderer.sharedMaterial;
                }
            }

            // While no mesh is cached, bounds reset to a zero-size Bounds at the origin. A mesh
            // cached earlier is kept even if the prefab is later cleared.
            _bounds =_mesh!=null? _mesh.bounds : new Bounds();
        }
    }
}
