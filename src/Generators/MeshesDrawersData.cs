/*
 * Groups instance data by mesh so each mesh gets one instanced draw block, holding either raw
 * transforms or GPU map objects. Enumeration yields the blocks, from which the drawers generator
 * builds drawers.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MapOperator.Runtime.Graphics;
using MapOperator.Runtime.MapObjects;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    [UsedImplicitly]
    public sealed class MeshesDrawersData : IEnumerable<IMeshInstancedPropertyBlock>
    {
        private readonly Dictionary<Mesh, IMeshInstancedPropertyBlock> _meshes = new ();
        public void Add(Mesh mesh, Material material, Vector3 position, Quaternion rotation, Vector3 scale, MaterialPropertyBlockWrapper mpbWrapper)
        {
            // The first Add for a mesh fixes the block kind and material; a later Add of the other
            // kind for that mesh is dropped.
            if (_meshes.ContainsKey(mesh))
            {
                if (_meshes[mesh] is DrawMeshInstancedPropertyBlock drawMeshData)
                    drawMeshData.Add(position, rotation, scale, mpbWrapper);
                return;
            }
            var drawMesh = new DrawMeshInstancedPropertyBlock(mesh, material);
            drawMesh.Add(position, rotation, scale, mpbWrapper);
            _meshes.Add(mesh, drawMesh);
        }
        /// <summary>
        /// Keys by the object's mesh, so objects sharing a mesh share one block and the first
        /// object's material.
        /// </summary>
        public void Add(GpuMapObject gpuMapObject)
        {
            Mesh mesh = gpuMapObject.GetMesh();
            if (_meshes.ContainsKey(mesh))
            {
                if (_meshes[mesh] is DrawMapObjectInstancedPropertyBlock drawMeshData)
                    drawMeshData.Add(gpuMapObject);
                return;
            }
            var drawMesh = new DrawMapObjectInstancedPropertyBlock(mesh, gpuMapObject.Material);
            drawMesh.Add(gpuMapObject);
            _meshes.Add(mesh, drawMesh);
        }

        public IEnumerator<IMeshInstancedPropertyBlock> GetEnumerator() { return _meshes.Values.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
