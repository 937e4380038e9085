/*
 * Presents a list of GpuMapObject instances to instanced drawing through
 * IMeshInstancedPropertyBlock. Each instance's position, rotation, scale and property wrapper are
 * read from the same list entry.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using MapOperator.Runtime.MapObjects;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace MapOperator.Runtime.Graphics
{
    public sealed class DrawMapObjectInstancedPropertyBlock : IMeshInstancedPropertyBlock
    {
        public Material Material { get; }
        public Mesh Mesh { get; }

        /// <summary>
        /// Reads the public list directly, so objects added to GPUMapObjects from outside are
        /// counted too.
        /// </summary>
        public int Length => GPUMapObjects.Count;

        public readonly List<GpuMapObject> GPUMapObjects = new List<GpuMapObject>();
   
        public DrawMapObjectInstancedPropertyBlock(Mesh mesh,Material material)
        {
            Mesh = mesh;
            Material = material;
        }

        /// <summary>
        /// Indexes the list directly; an index outside 0..Length-1 throws, and the same holds for
        /// the other getters.
        /// </summary>
        public Vector3 GetPosition(int index)
        {
            return GPUMapObjects[index].Position;
        }

        public Quaternion GetRotation(int index)
        {
            return GPUMapObjects[index].Rotation;
        }

        public Vector3 GetScale(int index)
        {
            return GPUMapObjects[index].Scale;
        }
        
        public MaterialPropertyBlockWrapper GetMaterialPropertyBlockWrapper(int index)
        {
            return GPUMapObjects[index].MaterialPropertyBlockWrapper;
        }

        public void Add(GpuMapObject gpuMapObject)
        {
            GPUMapObjects.Add(gpuMapObject);
        }

        /// <summary>
        ///     Adds multiple instances.
        /// </summary>
        public void AddRange([NotNull] List<GpuMapObject> gpuMapObjects)
        {
            // Throws before the list is touched, so a null argument adds nothing.
            if (gpuMapObjects == null) throw new ArgumentNullException(nameof(gpuMapObjects));
            GPUMapObjects.AddRange(gpuMapObjects);
        }
    }
}
