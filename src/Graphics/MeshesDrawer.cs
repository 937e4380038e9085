using System;
using System.Collections.Generic;
using MapOperator.Runtime.MapObjects;
using Pathfinding.Util;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace MapOperator.Runtime.Graphics
{
    /// <summary>
    /// Draws one mesh many times per camera with DrawMeshInstanced, using baked matrices and
    /// light-probe data in one property block per batch of at most 1023 instances.
    /// </summary>
    public class MeshesDrawer : MonoBehaviour
    {
        [SerializeField] private Mesh mesh;
        
        private Material _material;
        private Matrix4x4[] _matrices;
        /// <summary>
        /// One wrapper per matrix, in the same slots, so properties follow their instance through
        /// Add and Remove.
        /// </summary>
        private MaterialPropertyBlockWrapper[] _wrappers;
        /// <summary>
        /// One property block and one matrix array per batch; null until the next draw builds them
        /// from _matrices.
        /// </summary>
        private MaterialPropertyBlock[] _mpbs;
        private Matrix4x4[][] _batches;
        private List<Tuple<string,string>> _materialArrays;
        /// <summary>
        /// Instanced draw calls take at most 1023 matrices, so larger drawers draw in batches.
        /// </summary>
        private const int BatchSize = 1023;

        public static MeshesDrawer CreateInstance()
        {
            return new GameObject("MeshesDrawer", typeof(MeshesDrawer)).GetComponent<MeshesDrawer>();
        }

        private void Awake()
        {
            // Stays off until DrawMeshInstanced supplies data, because Draw reads _matrices and
            // _material.
            enabled = false;
        }

        private void OnEnable()
        {
            // Draws before culling for each camera, so the instances appear in every camera,
            // including scene views.
            Camera.onPreCull += Draw;    
        }
        
        private void OnDisable()
        {
            Camera.onPreCull -= Draw;
        }

        private void Draw(Camera cam)
        {
            // The property blocks are built lazily on the first draw after the instances changed.
            if (_mpbs == null)
            {
                InitializeMaterialPropertyBlock();
            }
            
            // Light-probe data is CustomProvided, so the SH and occlusion arrays copied into each
            // batch's block must hold one entry per matrix of the batch.
            for (int b = 0; b < _batches.Length; b++)
            {
                UnityEngine.Graphics.DrawMeshInstanced(mesh, 0, _material, _batches[b],
               _batches[b].Length, _mpbs[b], ShadowCastingMode.On, true, 0,cam, LightProbeUsage.CustomProvided);
            }
        }
        
        /// <summary>
        /// Takes the mesh, material, matrices and wrappers from the block and enables drawing; the
        /// block itself is not kept.
        /// </summary>
        public void DrawMeshInstanced(IMeshInstancedPropertyBlock meshInstancedPropertyBlock)
        {
            name = meshInstancedPropertyBlock.Mesh.name + " drawer";
            mesh = meshInstancedPropertyBlock.Mesh;
            _material = meshInstancedPropertyBlock.Material;
            // The block replaces every earlier instance, so the index and the property blocks
            // start anew.
            _matrixIndex.Clear();
            _matrices = GetMatrices(meshInstancedPropertyBlock);
            _mpbs = null;
            enabled = true;

        }
        /// <summary>
        /// Also fills _wrappers and _matrixIndex; a second instance with an identical matrix is logged and left
        /// out of the index, yet still drawn.
        /// </summary>
        private Matrix4x4[] GetMatrices(IMeshInstancedPropertyBlock meshInstancedPropertyBlock)
        {
            Matrix4x4[] matrices =new Matrix4x4[meshInstancedPropertyBlock.Length];
            _wrappers = new MaterialPropertyBlockWrapper[meshInstancedPropertyBlock.Length];
            
            for (int i = 0; i < meshInstancedPropertyBlock.Length; i++)
            {
                Vector3 position = meshInstancedPropertyBlock.GetPosition(i);
                Quaternion rotation = meshInstancedPropertyBlock.GetRotation(i);
                Vector3 scale = meshInstancedPropertyBlock.GetScale(i);

                matrices[i] = Matrix4x4.TRS(position, rotation, scale);
                _wrappers[i] = meshInstancedPropertyBlock.GetMaterialPropertyBlockWrapper(i);

                if (_matrixIndex.ContainsKey(matrices[i]))
                {
                    Debug.Log("Meshes Drawer contains two objects at same position " + mesh.name);
                }
                else
                {
                    _matrixIndex.Add(matrices[i],i);
                }
            }

            return matrices;
        }

        private void InitializeMaterialPropertyBlock()
        {
            // Each batch gets its own block, because a draw call reads its per-instance arrays from
            // index 0.
            int batchesCount = (_matrices.Length + BatchSize - 1) / BatchSize;
            _batches = new Matrix4x4[batchesCount][];
            _mpbs = new MaterialPropertyBlock[batchesCount];

            for (int b = 0; b < batchesCount; b++)
            {
                _batches[b] = _matrices.AsSpan(b * BatchSize, Math.Min(BatchSize, _matrices.Length - b * BatchSize)).ToArray();
                _mpbs[b] = new MaterialPropertyBlock();

                // All three arrays are sized by the batch, matching its matrices.
                SphericalHarmonicsL2[] harmonics = new SphericalHarmonicsL2[_batches[b].Length];
                Vector4[] occlusionProbes = new Vector4[_batches[b].Length];
                
                Vector3[] points = new Vector3[_batches[b].Length];
                
                for (int i = 0; i < points.Length; i++)
                {
                    points[i] = _batches[b][i].GetPosition();
                }

                // Samples the baked light probes at each instance position, so instances are lit by
                // their surroundings.
                LightProbes.CalculateInterpolatedLightAndOcclusionProbes(points,harmonics,occlusionProbes);
                
                _mpbs[b].CopySHCoefficientArraysFrom(harmonics);
                _mpbs[b].CopyProbeOcclusionArrayFrom(occlusionProbes);
            }

            UpdateMaterialArrays();
        }

        /// <summary>
        /// Registers a pair: the shader array name and the per-instance property key to read from
        /// each wrapper.
        /// </summary>
        public void Add(string array, string elementName)
        {
            _materialArrays ??= new List<Tuple<string, string>>();
            _materialArrays.Add(new Tuple<string, string>(array,elementName));
        }

        public void UpdateMaterialArrays()
        {
            // Until the next draw builds the blocks there is nothing to update; that draw sets the
            // arrays.
            if (_materialArrays == null || _materialArrays.Count <= 0 || _mpbs == null)
            { return; }
            
            List<Vector4> colors = new List<Vector4>();
            List<float> floats = new List<float>();
            List<float> ints = new List<float>();
            
            for (int b = 0; b < _mpbs.Length; b++)
            foreach ((string name, string property) in _materialArrays)
            {
                // The lists are reused across pairs, so they must be emptied before each pair.
                colors.ClearFast();
                floats.ClearFast();
                ints.ClearFast();
                
                for (int i = b * BatchSize; i < b * BatchSize + _batches[b].Length; i++)
                {
                    MaterialPropertyBlockWrapper mpb = _wrappers[i];
                    if (mpb == null) continue;
                    
                    if (mpb.Colors != null && mpb.Colors.ContainsKey(property))
                    {
                        colors.Add(mpb.Colors[property]);
                    }

                    if (mpb.Floats != null && mpb.Floats.ContainsKey(property))
                    {
                        floats.Add(mpb.Floats[property]);
                    }
                    
                    if (mpb.Ints != null && mpb.Ints.ContainsKey(property))
                    {
                        ints.Add(mpb.Ints[property]);
                    }
                }
                
                
                // An array is set only when every instance of the batch supplied the property; if
                // even one is missing, the property is skipped to avoid misaligned data.
                if (colors.Count > 0 && colors.Count ==  _batches[b].Length)
                {
                    _mpbs[b].SetVectorArray(name, colors);
                }
                
                if (floats.Count > 0 && floats.Count ==  _batches[b].Length)
                {
                    _mpbs[b].SetFloatArray(name, floats);
                }
                
                if (ints.Count > 0 && ints.Count ==  _batches[b].Length)
                {
                    // Ints are sent as floats because the property block takes float arrays.
                    _mpbs[b].SetFloatArray(name, ints);
                }
            }
           
        }

        /// <summary>
        /// Maps a matrix to its slot in _matrices, so Remove can find the slot; this relies on
        /// exact matrix equality.
        /// </summary>
        private readonly Dictionary<Matrix4x4, int> _matrixIndex = new Dictionary<Matrix4x4, int>();
        
        public void Add(Vector3 position, Quaternion rotation, Vector3 scale, MaterialPropertyBlockWrapper wrapper = null)
        {
            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, scale);

            // Duplicate transforms are refused, because the index can hold only one slot per
            // matrix.
            if (_matrixIndex.ContainsKey(matrix))
            {
                Debug.LogError("Not adding duplicated objects");
                return;
            }
            
            // Grows the array by one on each add, so each call costs a full copy.
            Array.Resize(ref _matrices, _matrices.Length + 1);
            _matrices[^1] = matrix;
            Array.Resize(ref _wrappers, _wrappers.Length + 1);
            _wrappers[^1] = wrapper;
            _matrixIndex.Add(matrix,_matrices.Length-1);
            // The next draw rebuilds the blocks, so the new instance gets its probes and properties.
            _mpbs = null;
        }

        public void Remove(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, scale);
            
            // Throws KeyNotFoundException when no instance has exactly this transform.
            int index = _matrixIndex[matrix];
            
            // RemoveAt drops the index entry.
            RemoveAt(index);
        }
        
        /// <summary>
        /// Drops the matrix's index entry, shifts every later matrix and wrapper down one slot and
        /// rewrites its index entry, keeping _matrixIndex in step with _matrices.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (_matrixIndex.TryGetValue(_matrices[index], out int slot) && slot == index)
            {
                _matrixIndex.Remove(_matrices[index]);
            }
            
            Matrix4x4[] matrices = new Matrix4x4[_matrices.Length - 1];
            MaterialPropertyBlockWrapper[] wrappers = new MaterialPropertyBlockWrapper[_wrappers.Length - 1];
            for (int i = 0; i < _matrices.Length -1; i++)
            {
                if (i < index)
                {                  
                    matrices[i] = _matrices[i];
                    wrappers[i] = _wrappers[i];
                }
                else
                {
                    _matrixIndex[ _matrices[i + 1]] = i;
                    matrices[i] = _matrices[i + 1];
                    wrappers[i] = _wrappers[i + 1];
                }
            }
            
            _matrices = matrices;
            _wrappers = wrappers;
            // The next draw rebuilds the blocks, so probes and properties shift with the matrices.
            _mpbs = null;
        }
    }
}
