/*
 * Asset describing one street light prefab and its height in meters. Editor validation caches the
 * prefab's mesh bounds and name into serialized fields, so readers get them from the asset itself.
 */
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts.StreetLights
{
    [CreateAssetMenu(fileName = "StreetLightDraft", menuName = "MapOperator/StreetLight/Draft")]
    public class StreetLightDraft : ScriptableObject
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private Meter height;
        [SerializeField, HideInInspector] private Bounds bounds;
        [SerializeField, ReadOnlyField] private string prefabName;
        
        public GameObject Prefab => prefab;
        public Meter Height => height;
        public Bounds Bounds => bounds;
        public string PrefabName => prefabName;
        
        public void OnValidate()
        {
            if (Prefab == null) return;
            
            // Bounds change only when the prefab root has a MeshFilter; otherwise the last cached
            // value stays.
            if (Prefab.TryGetComponent(out MeshFilter meshFilter)) 
                    bounds = meshFilter.sharedMesh.bounds;
            
            // Assigning only on a change avoids rewriting the field when the name is already
            // current.
            if (prefabName != Prefab.name) 
                prefabName = Prefab.name;
        }
    }
}
