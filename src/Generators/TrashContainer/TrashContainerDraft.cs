using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Generators.TrashContainer
{
    /// <summary>
    /// One trash container model: its prefab, its height (which is also its footprint's side) and
    /// its weight among the config's drafts. Bounds come from the prefab's mesh in OnValidate.
    /// </summary>
    [CreateAssetMenu(fileName = "TrashContainerDraft", menuName = "MapOperator/TrashContainer/Draft")]
    public class TrashContainerDraft : ScriptableObject, IHasWeight
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private Meter height = new Meter(1.5f);
        [SerializeField] private float weight = 1f;
        [SerializeField, HideInInspector] private Bounds bounds;

        public GameObject Prefab => prefab;

        public Meter Height => height;

        public float Weight => weight;

        public Bounds Bounds => bounds;

        public void OnValidate()
        {
            if (prefab != null && prefab.TryGetComponent(out MeshFilter meshFilter) && meshFilter.sharedMesh != null)
            {
                bounds = meshFilter.sharedMesh.bounds;
            }
        }
    }
}
