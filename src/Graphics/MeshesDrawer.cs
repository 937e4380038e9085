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
    /// light-probe data in a single property block.
    /// </summary>
    public class MeshesDrawer : MonoBehaviour
    {
        [SerializeField] private Mesh mesh;
        
        private IMeshInstancedPropertyBlock _meshInstancedPropertyBlock;
        private Material _material;
        private Matrix4x4[] _matrices;
        private MaterialPropertyBlock _mpb;
        private List<Tuple<string,string>> _materialArrays;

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
            // The property block is built lazily on the first draw, then the source block is
            // released; UpdateMaterialArrays called after that point reads
            // _meshInstancedPropertyBlock and would hit a null.
            if (_mpb == null)
            {
                InitializeMaterialPropertyBlock(_meshInstancedPropertyBlock);
                _meshInstancedPropertyBlock = null;
            }
            
            // Light-probe data is CustomProvided, so the SH and occlusion arrays copied into _mpb
            // must hold one entry per matrix.
            UnityEngine.Graphics.DrawMeshInstanced(mesh, 0, _material, _matrices,
           _matrices.Length, _mpb, ShadowCastingMode.On, true, 0,cam, LightProbeUsage.CustomProvided);
        }
        
        /// <summary>
        /// Takes the mesh, material and matrices from the block and enables drawing; the block is
        /// kept only until the first Draw.
        /// </summary>
        public void DrawMeshInstanced(IMeshInstancedPropertyBlock meshInstancedPropertyBlock)
        {
            _meshInstancedPropertyBlock = meshInstancedPropertyBlock;
            name = meshInstancedPropertyBlock.Mesh.name + " drawer";
            mesh = meshInstancedPropertyBlock.Mesh;
            _material = meshInstancedPropertyBlock.Material;
            _matrices = GetMatrices(meshInstancedPropertyBlock);
            enabled = true;

        }
        /// <summary>
        /// Also fills _matrixIndex; a second instance with an identical matrix is logged and left
        /// out of the index, yet still drawn.
        /// </summary>
        private Matrix4x4[] GetMatrices(IMeshInstancedPropertyBlock meshInstancedPropertyBlock)
        {
            Matrix4x4[] matrices =new Matrix4x4[meshInstancedPropertyBlock.Length];
            
            for (int i = 0; i < meshInstancedPropertyBlock.Length; i++)
            {
                Vector3 position = meshInstancedPropertyBlock.GetPosition(i);
                Quaternion rotation = meshInstancedPropertyBlock.GetRotation(i);
                Vector3 scale = meshInstancedPropertyBlock.GetScale(i);

                matrices[i] = Matrix4x4.TRS(position, rotation, scale);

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

        private void InitializeMaterialPropertyBlock(IMeshInstancedPropertyBlock meshInstancedPropertyBlock)
        {
            _mpb = new MaterialPropertyBlock();

            // All three arrays are sized by Length, matching the matrix count at this moment;
            // matrices added later have no probe data.
            SphericalHarmonicsL2[] harmonics = new SphericalHarmonicsL2[meshInstancedPropertyBlock.Length];
            Vector4[] occlusionProbes = new Vector4[meshInstancedPropertyBlock.Length];
            
            Vector3[] points = new Vector3[meshInstancedPropertyBlock.Length];
            
            for (int i = 0; i < meshInstancedPropertyBlock.Length; i++)
            {
                points[i] = meshInstancedPropertyBlock.GetPosition(i);
            }

            // Samples the baked light probes at each instance position, so instances are lit by
            // their surroundings.
            LightProbes.CalculateInterpolatedLightAndOcclusionProbes(points,harmonics,occlusionProbes);
            
            _mpb.CopySHCoefficientArraysFrom(harmonics);
            _mpb.CopyProbeOcclusionArrayFrom(occlusionProbes);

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
            if (_materialArrays == null || _materialArrays.Count <= 0)
            { return; }
            
            List<Vector4> colors = new List<Vector4>();
            List<float> floats = new List<float>();
            List<float> ints = new List<float>();
            
            foreach ((string name, string property) in _materialArrays)
            {
                // The lists are reused across pairs, so they must be emptied before each pair.
                colors.ClearFast();
                floats.ClearFast();
                ints.ClearFast();
                
                for (int i = 0; i < _meshInstancedPropertyBlock.Length; i++)
                {
                    MaterialPropertyBlockWrapper mpb = _meshInstancedPropertyBlock.GetMaterialPropertyBlockWrapper(i);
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
                
                
                // An array is set only when every instance supplied the property; if even one is
                // missing, the property is skipped to avoid misaligned data.
                if (colors.Count > 0 && colors.Count ==  _meshInstancedPropertyBlock.Length)
                {
                    _mpb.SetVectorArray(name, colors);
                }
                
                if (floats.Count > 0 && floats.Count ==  _meshInstancedPropertyBlock.Length)
                {
                    _mpb.SetFloatArray(name, floats);
                }
                
                if (ints.Count > 0 && ints.Count ==  _meshInstancedPropertyBlock.Length)
                {
                    // Ints are sent as floats because the property block takes float arrays.
                    _mpb.SetFloatArray(name, ints);
                }
            }
           
        }

        /// <summary>
        /// Maps a matrix to its slot in _matrices, so Remove can find the slot; this relies on
        /// exact matrix equality.
        /// </summary>
        private readonly Dictionary<Matrix4x4, int> _matrixIndex = new Dictionary<Matrix4x4, int>();
        
        public void Add(Vector3 position, Quaternion rotation, Vector3 scale)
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
            _matrixIndex.Add(matrix,_matrices.Length-1);
        }

        public void Remove(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            Matrix4x4 matrix = Matrix4x4.TRS(position, rotation, scale);
            
            // Throws KeyNotFoundException when no instance has exactly this transform.
            int index = _matrixIndex[matrix];
            _matrixIndex.Remove(matrix);
            
            RemoveAt(index);
        }
        
        /// <summary>
        /// Shifts every later matrix down one slot and rewrites its index entry, keeping
        /// _matrixIndex in step with _matrices.
        /// </summary>
        public void RemoveAt(int index)
        {
            Matrix4x4[] matrices = new Matrix4x4[_matrices.Length - 1];
            for (int i = 0; i < _matrices.Length -1; i++)
            {
                if (i < index)
                {                  
                    matrices[i] = _matrices[i];
                }
                else
                {
                    _matrixIndex[ _matrices[i + 1]] = i;
                    matrices[i] = _matrices[i + 1];
                }
            }
            
            _matrices = matrices;
        }
    }
}
