/*
 * Serializable base description of a spawnable map object: prefab, spawn chance used as its
 * weight, size range, bounds scale, and bounds and prefab name captured from the prefab when
 * validated. Subclasses extend it and may replace OnValidate.
 */
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Drafts
{
    [System.Serializable]
    public class MapObjectDraft : IHasWeight
    {
        [SerializeField]
        protected GameObject _prefab;
        [Range(0, 1)]
        [SerializeField]
        protected float _spawnChance;
        [SerializeField]
        [MeterRange(1, 140)]
        protected Meter _minSize;
        [SerializeField]
        [MeterRange(1, 150)]
        protected Meter _maxSize;
        [SerializeField]
        protected Vector3 boundsScale = Vector3.one;
        [SerializeField]
        [HideInInspector]
        protected Bounds _bounds;
        [SerializeField]
        protected string _prefabName;

        public GameObject Prefab   => _prefab;
        /// <summary>
        /// The spawn chance, limited to 0–1 in the inspector, doubles as the IHasWeight weight.
        /// </summary>
        public float      Weight   => _spawnChance;
        public Meter      MINSize  => _minSize;
        public Meter      MAXSize  => _maxSize;
        public Vector3    BoundsScale => boundsScale;
        public Bounds     Bounds => _bounds;
        public string     PrefabName => _prefabName;

        public virtual void OnValidate()
        {
            // Without a prefab, the previously stored bounds and name are left untouched.
            if (Prefab == null)
            {
                return;
            }

            if (Prefab.TryGetComponent(out MeshFilter meshFilter))
            {
                // Bounds are replaced only when the prefab has a MeshFilter; otherwise the old
                // value stays.
                _bounds = meshFilter.sharedMesh.bounds;
            }

            _prefabName = Prefab.name;
        }
    }
}
