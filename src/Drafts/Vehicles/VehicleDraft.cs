/*
 * Asset for one vehicle prefab. Editor validation copies the prefab's mesh bounds, when the root
 * has a MeshFilter, and its name into public serialized fields.
 */
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;

namespace MapOperator.Runtime.Drafts.Vehicles
{
    [CreateAssetMenu(fileName = "VehicleDraft", menuName = "MapOperator/Vehicle/Draft")]
    public class VehicleDraft : ScriptableObject
    {
        [SerializeField] private GameObject _prefab;

        [SerializeField, HideInInspector] public Bounds bounds;
        [SerializeField, ReadOnlyField] public string prefabName;
        
        public GameObject Prefab => _prefab;

        public void OnValidate()
        {
            if (Prefab == null) return;
            
            if (Prefab.TryGetComponent(out MeshFilter meshFilter)) 
                    bounds = meshFilter.sharedMesh.bounds;
            
            // The name is reassigned on every validation, so renaming the prefab updates the field
            // the next time the editor validates.
            prefabName = Prefab.name;
        }
        
        public bool save = true;
    }
}
