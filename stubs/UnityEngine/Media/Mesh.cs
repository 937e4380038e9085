// Stand-in for UnityEngine.Mesh, MeshFilter, CombineInstance and Rendering.IndexFormat: mesh data with real bounds/normals/tangents math.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1
    }
}

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    /// <summary>
    /// Arrays are replaced, never changed in place, so a member-wise copy of a mesh is independent.
    /// Getters return copies, as in the engine.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = Array.Empty<Vector3>();
        private Vector3[] _normals = Array.Empty<Vector3>();
        private Vector4[] _tangents = Array.Empty<Vector4>();
        private Color[] _colors = Array.Empty<Color>();
        /// <summary>
        /// This stub has only four UV channels, so SetUVs or GetUV with a channel from 4 to 7
        /// throws IndexOutOfRangeException here. Unity accepts channels 0 to 7.
        /// </summary>
        private Vector2[][] _uvs = { Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>() };
        private int[][] _subMeshes = { Array.Empty<int>() };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;
        /// <summary>
        /// Always true in this stub. In Unity it is false for a mesh imported without Read/Write
        /// enabled.
        /// </summary>
        public bool isReadable => true;

        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                var v = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
                // This stub accepts a vertex array shorter than an index that the triangles use.
                // Unity logs an error that the vertex array is too small.
                if (v.Length != _vertices.Length)
                {
                    // Other channels follow the vertex count, keeping their data where it exists.
                    _normals = Resize(_normals, v.Length);
                    _tangents = Resize(_tangents, v.Length);
                    _colors = Resize(_colors, v.Length);
                    var uvs = new Vector2[_uvs.Length][];
                    for (int i = 0; i < uvs.Length; i++) uvs[i] = Resize(_uvs[i], v.Length);
                    _uvs = uvs;
                }
                _vertices = v;
            }
        }

        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = Channel(value, "normals") ?? _normals; }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = Channel(value, "colors") ?? _colors; }
        public Vector2[] uv { get => GetUV(0); set => SetUVs(0, value); }
        public Vector2[] uv2 { get => GetUV(1); set => SetUVs(1, value); }
        public Vector2[] uv3 { get => GetUV(2); set => SetUVs(2, value); }

        /// <summary>All submeshes' indices one after another; setting makes one submesh and recomputes bounds.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in _subMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                if (!ValidIndices(value)) return;
                _subMeshes = new[] { (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => _subMeshes.Length;
            set
            {
                var s = new int[Math.Max(0, value)][];
                for (int i = 0; i < s.Length; i++) s[i] = i < _subMeshes.Length ? _subMeshes[i] : Array.Empty<int>();
                _subMeshes = s;
            }
        }

        private Vector2[] GetUV(int channel) => (Vector2[])_uvs[channel].Clone();

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        public void SetUVs(int channel, List<Vector2> inUVs) => SetUVs(channel, inUVs?.ToArray());

        public void SetUVs(int channel, Vector2[] inUVs)
        {
            var v = Channel(inUVs, "uv" + (channel == 0 ? "" : (channel + 1).ToString()));
            if (v == null) return;
            var uvs = (Vector2[][])_uvs.Clone();
            uvs[channel] = v;
            _uvs = uvs;
        }

        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(inTriangles?.ToArray(), submesh, calculateBounds, baseVertex);

        public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds = true, int baseVertex = 0)
        {
            if (submesh < 0 || submesh >= _subMeshes.Length)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            var t = inTriangles == null ? Array.Empty<int>() : (int[])inTriangles.Clone();
            if (baseVertex != 0)
                for (int i = 0; i < t.Length; i++) t[i] += baseVertex;
            if (!ValidIndices(t)) return;
            var s = (int[][])_subMeshes.Clone();
            s[submesh] = t;
            _subMeshes = s;
            if (calculateBounds) RecalculateBounds();
        }

        /// <summary>
        /// An out-of-range submesh throws IndexOutOfRangeException here. Unity logs "Failed getting
        /// triangles. Submesh index is out of bounds." and returns an empty array.
        /// </summary>
        public int[] GetTriangles(int submesh) => (int[])_subMeshes[submesh].Clone();

        /// <summary>
        /// keepVertexLayout is ignored in this stub, and every channel is emptied either way. Unity
        /// keeps the vertex attribute layout when the argument is true.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            _vertices = Array.Empty<Vector3>();
            _normals = Array.Empty<Vector3>();
            _tangents = Array.Empty<Vector4>();
            _colors = Array.Empty<Color>();
            _uvs = new[] { Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>() };
            _subMeshes = new[] { Array.Empty<int>() };
            bounds = default;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = default;
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex gets the normalised sum of the (area-weighted) normals of the triangles that use it.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (var s in _subMeshes)
            {
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 a = _vertices[s[i]], b = _vertices[s[i + 1]], c = _vertices[s[i + 2]];
                    var face = Vector3.Cross(b - a, c - a);
                    n[s[i]] += face;
                    n[s[i + 1]] += face;
                    n[s[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }

        /// <summary>Tangents from the first UV channel and the normals (Lengyel's method), w = handedness.</summary>
        public void RecalculateTangents()
        {
            int count = _vertices.Length;
            var uv = _uvs[0];
            var tan = new Vector3[count];
            var bit = new Vector3[count];
            foreach (var s in _subMeshes)
            {
                for (int i = 0; i + 2 < s.Length && uv.Length == count; i += 3)
                {
                    int i0 = s[i], i1 = s[i + 1], i2 = s[i + 2];
                    Vector3 e1 = _vertices[i1] - _vertices[i0], e2 = _vertices[i2] - _vertices[i0];
                    Vector2 d1 = uv[i1] - uv[i0], d2 = uv[i2] - uv[i0];
                    float det = d1.x * d2.y - d2.x * d1.y;
                    if (Mathf.Abs(det) < 1e-12f) continue;
                    float r = 1f / det;
                    var sdir = (e1 * d2.y - e2 * d1.y) * r;
                    var tdir = (e2 * d1.x - e1 * d2.x) * r;
                    tan[i0] += sdir; tan[i1] += sdir; tan[i2] += sdir;
                    bit[i0] += tdir; bit[i1] += tdir; bit[i2] += tdir;
                }
            }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                var n = i < _normals.Length ? _normals[i] : Vector3.up;
                var t = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                if (t == Vector3.zero) t = Vector3.right;
                float w = Vector3.Dot(Vector3.Cross(n, t), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(t.x, t.y, t.z, w);
            }
            _tangents = result;
        }

        /// <summary>Appends the meshes through their matrices; mirrored matrices flip the winding.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            // hasLightmapData is ignored in this stub. In Unity, true makes each instance's second
            // UV channel be scaled and offset by its lightmapScaleOffset.
            var parts = new List<CombineInstance>();
            foreach (var ci in combine)
                if (ci.mesh != null) parts.Add(ci);
            bool hasN = parts.Exists(p => p.mesh._normals.Length > 0), hasT = parts.Exists(p => p.mesh._tangents.Length > 0);
            bool hasC = parts.Exists(p => p.mesh._colors.Length > 0);
            var v = new List<Vector3>();
            var n = new List<Vector3>();
            var t = new List<Vector4>();
            var c = new List<Color>();
            var uvs = new List<Vector2>[_uvs.Length];
            for (int i = 0; i < uvs.Length; i++) uvs[i] = new List<Vector2>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (var p in parts)
            {
                var m = p.mesh;
                var mat = useMatrices ? p.transform : Matrix4x4.identity;
                var normalMat = mat.inverse.transpose;
                int offset = v.Count, count = m._vertices.Length;
                for (int i = 0; i < count; i++)
                {
                    v.Add(mat.MultiplyPoint3x4(m._vertices[i]));
                    if (hasN) n.Add(i < m._normals.Length ? normalMat.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                    if (hasT)
                    {
                        var tg = i < m._tangents.Length ? m._tangents[i] : default;
                        var d = mat.MultiplyVector(new Vector3(tg.x, tg.y, tg.z)).normalized;
                        t.Add(new Vector4(d.x, d.y, d.z, tg.w));
                    }
                    if (hasC) c.Add(i < m._colors.Length ? m._colors[i] : Color.white);
                    for (int ch = 0; ch < uvs.Length; ch++) uvs[ch].Add(i < m._uvs[ch].Length ? m._uvs[ch][i] : Vector2.zero);
                }
                var src = m._subMeshes[Mathf.Clamp(p.subMeshIndex, 0, m._subMeshes.Length - 1)];
                bool flip = mat.determinant < 0f;
                var idx = new int[src.Length];
                for (int i = 0; i < src.Length; i++)
                    idx[i] = offset + (flip && i % 3 == 1 ? src[i + 1] : flip && i % 3 == 2 ? src[i - 1] : src[i]);
                if (mergeSubMeshes) merged.AddRange(idx);
                else subs.Add(idx);
            }
            Clear();
            _vertices = v.ToArray();
            _normals = n.ToArray();
            _tangents = t.ToArray();
            _colors = c.ToArray();
            for (int ch = 0; ch < uvs.Length; ch++)
                _uvs[ch] = parts.Exists(p => p.mesh._uvs[ch].Length > 0) ? uvs[ch].ToArray() : Array.Empty<Vector2>();
            _subMeshes = mergeSubMeshes ? new[] { merged.ToArray() } : subs.Count > 0 ? subs.ToArray() : new[] { Array.Empty<int>() };
            if (_vertices.Length > 65535) indexFormat = IndexFormat.UInt32;
            RecalculateBounds();
        }

        /// <summary>A copy owned by a MeshFilter (what MeshFilter.mesh hands out).</summary>
        internal Mesh CopyInstance()
        {
            return new Mesh
            {
                name = name + " Instance", _vertices = _vertices, _normals = _normals, _tangents = _tangents, _colors = _colors,
                _uvs = _uvs, _subMeshes = _subMeshes, indexFormat = indexFormat, bounds = bounds
            };
        }

        /// <summary>World AABB of a local box through a matrix (all 8 corners).</summary>
        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 min = local.min, max = local.max;
            var first = m.MultiplyPoint3x4(min);
            Vector3 wMin = first, wMax = first;
            for (int i = 1; i < 8; i++)
            {
                var p = m.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z));
                wMin = Vector3.Min(wMin, p);
                wMax = Vector3.Max(wMax, p);
            }
            return new Bounds((wMin + wMax) * 0.5f, wMax - wMin);
        }

        private T[] Channel<T>(T[] value, string channel)
        {
            if (value == null || value.Length == 0) return Array.Empty<T>();
            if (value.Length == _vertices.Length) return (T[])value.Clone();
            Debug.LogError($"Mesh.{channel} is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return null;
        }

        private static T[] Resize<T>(T[] a, int length)
        {
            if (a.Length == 0) return a;
            var r = new T[length];
            Array.Copy(a, r, Math.Min(a.Length, length));
            return r;
        }

        private bool ValidIndices(int[] indices)
        {
            if (indices == null || indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (var i in indices)
            {
                if (i < 0 || i >= _vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh _mesh;
        [NonSerialized] private bool _owned;

        public Mesh sharedMesh
        {
            get => _mesh;
            set
            {
                _mesh = value;
                _owned = false;
            }
        }

        /// <summary>The first read copies a shared mesh (or makes an empty one), so changes stay on this filter.</summary>
        public Mesh mesh
        {
            get
            {
                if (_owned && _mesh != null) return _mesh;
                _mesh = _mesh != null ? _mesh.CopyInstance() : new Mesh();
                _owned = true;
                return _mesh;
            }
            set
            {
                _mesh = value;
                _owned = true;
            }
        }
    }
}
