/*
 * Default land spawner: builds a GameObject for one land area from its mesh draft and gives it a
 * color taken from that land's own random source. The renderer is left disabled.
 */
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.ConvertedData;
using Unity.Mathematics;
using UnityEngine;

namespace MapOperator.Runtime.Configs.Lands
{
    public class DefaultLandSpawner : LandSpawner
    {
        public override GameObject Spawn(LandData data)
        {
            var gameObject = new GameObject($"land_{data.OsmId}", typeof(MeshRenderer), typeof(MeshFilter));
            var meshFilter = gameObject.GetComponent<MeshFilter>();
            // If the land has no mesh draft, the filter gets a null mesh.
            meshFilter.mesh = data.GetMeshDraft()?.ToMesh();
            
            var meshRenderer = gameObject.GetComponent<MeshRenderer>();
            // The color comes from the land's random source, so the same land should always get
            // the same tint.
            Unity.Mathematics.Random random = data.GetRandom();
            meshRenderer.material.color = new Color(random.NextFloat(0, 1), random.NextFloat(0, 1), random.NextFloat(0, 1));
            // The object starts hidden; something else has to enable the renderer before it shows.
            meshRenderer.enabled = false;
            return gameObject;
        }
    }
}
