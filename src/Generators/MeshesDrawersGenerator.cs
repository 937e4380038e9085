/*
 * Runs on the main thread and builds one drawer per block of instanced mesh data, splitting large
 * blocks into batches. Each batch becomes a MeshesDrawer object parented under a single container
 * created at construction. GPU map objects are given the drawer that renders them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.Generators.Elevation;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Graphics;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils.Attributes;
using UnityEngine;

namespace MapOperator.Runtime.Generators
{
    [UsedImplicitly]
    public class MeshesDrawersGenerator : LateGenerator
    {
        [GeneratorInject(false)]private WorldObjectsGenerator _lateWorldObjectsGenerator;
        private readonly MeshesDrawersData _meshesDrawersData;
        [GeneratorInject(true)]private TerrainOffsetGenerator _terrain;
        protected override bool RunOnMainThread => true;

        private readonly Transform _drawersParent;
        /// <summary>
        /// Upper instance count per drawer, equal to the 1023-instance limit of Unity's
        /// Graphics.DrawMeshInstanced.
        /// </summary>
        private const int BatchSize = 1023;
        
        public MeshesDrawersGenerator(MeshesDrawersData meshesDrawersData)
        {
            _meshesDrawersData = meshesDrawersData;
            _drawersParent = new GameObject("MeshesDrawers").transform;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            foreach (var drawer in _meshesDrawersData)
            {
                // A block of exactly 1023 instances is drawn whole; only larger ones are split.
                if (drawer.Length > BatchSize)
                {
                    // 2500 instances give ceil(2500 / 1023) = 3 batches of 1023, 1023 and 454,
                    // starting at 0, 1023 and 2046.
                    int batchesCount = Mathf.CeilToInt(drawer.Length / (float)BatchSize);
                    for (int i = 0; i < batchesCount; i++)
                    {
                        int start = i * BatchSize;
                        int count = start + BatchSize > drawer.Length ? drawer.Length - start : BatchSize;
                        CreateMeshDrawer(GetInstance(drawer, start, count));
                    }
                    continue;
                }
                
                CreateMeshDrawer(drawer);
            }
            Progress = 1;
            return Task.CompletedTask;
        }

        private IMeshInstancedPropertyBlock GetInstance(IMeshInstancedPropertyBlock meshInstancedPropertyBlock, int index, int count)
        {
            // Copies a range into a new block of the same kind; transform blocks are copied with
            // null in place of the property block wrappers.
            if (meshInstancedPropertyBlock is DrawMeshInstancedPropertyBlock meshBlock)
            {
                var clonedData = new DrawMeshInstancedPropertyBlock(meshInstancedPropertyBlock.Mesh, meshInstancedPropertyBlock.Material);
                clonedData.AddRange(meshBlock.GetPositions(index, count), meshBlock.GetRotations(index, count), meshBlock.GetScales(index, count), null);
                return clonedData;
            }
            if (meshInstancedPropertyBlock is DrawMapObjectInstancedPropertyBlock mapObjectBlock)
            {
                var clonedData = new DrawMapObjectInstancedPropertyBlock(meshInstancedPropertyBlock.Mesh, meshInstancedPropertyBlock.Material);
                clonedData.AddRange(mapObjectBlock.GPUMapObjects.GetRange(index, count));
                return clonedData;
            }

            // Any other block kind ends generation with an exception.
            throw new NullReferenceException();
        }
        
        private void CreateMeshDrawer(IMeshInstancedPropertyBlock meshInstancedPropertyBlock)
        {
            var drawer = MeshesDrawer.CreateInstance();
            drawer.transform.SetParent(_drawersParent);

            if (meshInstancedPropertyBlock is DrawMapObjectInstancedPropertyBlock mapObjPropertyBlock)
            {
                foreach (GpuMapObject mapObject in mapObjPropertyBlock.GPUMapObjects)
                {
                    // Each object keeps a reference to the drawer that renders it.
                    mapObject.MeshesDrawer = drawer;
                }
            }
            
            drawer.DrawMeshInstanced(meshInstancedPropertyBlock);
            drawer.Add("_Color", "c");
        }
    }
}
