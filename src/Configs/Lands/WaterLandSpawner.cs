/*
 * Spawns a land as a copy of a water prefab, then swaps in the land's own mesh and names the copy
 * after the land's OSM id.
 */
using MapOperator.Runtime.Data.ConvertedData;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Lands
{
    [CreateAssetMenu(fileName = "WaterLandSpawner", menuName = "MapOperator/LandSpawners/WaterLandSpawner")]
    public class WaterLandSpawner : LandSpawner
    {
        [SerializeField]
        private GameObject _waterPrefab;

        public override GameObject Spawn(LandData data)
        {
            // The prefab must have a MeshFilter; otherwise GetComponent returns null and assigning
            // the mesh throws.
            var gameObject = Instantiate(_waterPrefab);
            gameObject.name = $"land_{data.OsmId}";
            // Puts the copy at the origin, presumably so the land mesh vertices land where they
            // are defined whatever the prefab's position.
            gameObject.transform.position = Vector3.zero;
            var meshFilter = gameObject.GetComponent<MeshFilter>();
            meshFilter.mesh = data.GetMeshDraft()?.ToMesh();

            return gameObject;
        }
    }
}
