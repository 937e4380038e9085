/*
 * Collects per-instance transforms and property wrappers for one mesh and material in four
 * parallel lists that share an index, for instanced drawing through IMeshInstancedPropertyBlock.
 * Add and AddRange grow all four lists together, so Length, taken from the positions, matches each
 * of them. Update overwrites existing slots in place. Create returns an empty block built from a
 * GameObject's renderer and filter.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Jobs;
using UnityEngine.Rendering;
using Random = UnityEngine.Random;

namespace MapOperator.Runtime.Graphics
{
    public sealed class DrawMeshInstancedPropertyBlock : IMeshInstancedPropertyBlock
    {
        public Material Material { get; }
        public Mesh Mesh { get; }

        /// <summary>
        /// Counts positions only, so it relies on every add going to all four lists together.
        /// </summary>
        public int Length => _positions.Count;
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<Quaternion> _rotations = new List<Quaternion>();
        private readonly List<Vector3> _scales = new List<Vector3>();
        public readonly List<MaterialPropertyBlockWrapper> MaterialPropertyBlockWrappers = new List<MaterialPropertyBlockWrapper>();
   
        public DrawMeshInstancedPropertyBlock(Mesh mesh,Material material)
        {
            Mesh = mesh;
            Material = material;
        }

        public Vector3 GetPosition(int index)
        {
            return _positions[index];
        }
        /// <summary>
        /// GetRange returns a new list of count items starting at index and throws if the range
        /// runs past the end; the rotation and scale variants behave the same way.
        /// </summary>
        public List<Vector3> GetPositions(int index,int count)
        {
            return _positions.GetRange(index,count);
        }
                
        public Quaternion GetRotation(int index)
        {
            return _rotations[index];
        }
        public List<Quaternion> GetRotations(int index,int count)
        {
            return _rotations.GetRange(index,count);
        }

        public Vector3 GetScale(int index)
        {
            return _scales[index];
        }
        
        public List<Vector3> GetScales(int index,int count)
        {
            return _scales.GetRange(index,count);
        }
        
        public MaterialPropertyBlockWrapper GetMaterialPropertyBlockWrapper(int index)
        {
            // Batches are copied without wrappers, so an instance may have none.
            return index < MaterialPropertyBlockWrappers.Count ? MaterialPropertyBlockWrappers[index] : null;
        }

        /// <summary>
        /// Overwrites an existing slot, so the index must already exist in all four lists, or the
        /// list indexer throws.
        /// </summary>
        public void Update(int index, Vector3 position, Quaternion rotation, Vector3 scale,MaterialPropertyBlockWrapper mpbWrapper)
        {
            _positions[index] = position;           
            _rotations[index] = rotation;           
            _scales[index] = scale;
            MaterialPropertyBlockWrappers[index] = mpbWrapper;
        }

        /// <summary>
        /// Changes only the position; the rotation, scale and wrapper of that instance stay as they
        /// were.
        /// </summary>
        public void Update(int index, Vector3 position)
        {
            _positions[index] = position; 
        }
        
        public void Add(Vector3 position, Quaternion rotation, Vector3 scale,MaterialPropertyBlockWrapper mpbWrapper)
        {
            _positions.Add(position);           
            _rotations.Add(rotation);           
            _scales.Add(scale);
            MaterialPropertyBlockWrappers.Add(mpbWrapper);
        }
        
        /// <summary>
        ///     Adds multiple instances.
        ///     Behaviour is undefined if the lists do not have the same length.
        /// </summary>
        public void AddRange([NotNull] List<Vector3> positions, [NotNull] List<Quaternion> rotations, [NotNull] List<Vector3> scales, List<MaterialPropertyBlockWrapper> mpbWrapper)
        {
            // All null checks run before any list changes, so a null argument leaves the block
            // untouched.
            if (positions == null) throw new ArgumentNullException(nameof(positions));
            if (rotations == null) throw new ArgumentNullException(nameof(rotations));
            if (scales == null) throw new ArgumentNullException(nameof(scales));

            _positions.AddRange(positions);
            _rotations.AddRange(rotations);
            _scales.AddRange(scales);
            // A null wrapper list gives each instance a null wrapper, so MaterialPropertyBlockWrappers
            // stays as long as Length.
            if (mpbWrapper != null)
            {
                MaterialPropertyBlockWrappers.AddRange(mpbWrapper);
            }
            else
            {
                MaterialPropertyBlockWrappers.AddRange(new MaterialPropertyBlockWrapper[positions.Count]);
            }
        }

        /// <summary>
        /// Returns null unless the GameObject has both a MeshRenderer and a MeshFilter; it takes
        /// the shared mesh and material, so no per-object copies are made.
        /// </summary>
        public static DrawMeshInstancedPropertyBlock Create(GameObject gameObject)
        {
            if (gameObject.TryGetComponent<MeshRenderer>(out var renderer) &&
                gameObject.TryGetComponent<MeshFilter>(out var meshFilter))
            {
                return new DrawMeshInstancedPropertyBlock(meshFilter.sharedMesh, renderer.sharedMaterial);
            }

            return null;
        }
    }
}
