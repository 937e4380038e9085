using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Mesh
{
    /// <summary>
    /// Mutable mesh under construction: vertex positions, triangle indices (three per triangle,
    /// clockwise seen from the front as in the engine), optional normals and four UV channels.
    /// A UV channel or the normals count only when they have one entry per vertex; ToMesh
    /// recalculates normals otherwise.
    /// </summary>
    public class MeshDraft
    {
        public List<Vector3> vertices = new List<Vector3>();
        public List<int> triangles = new List<int>();
        public List<Vector3> normals = new List<Vector3>();
        public List<Vector2> uv0 = new List<Vector2>();
        public List<Vector2> uv1 = new List<Vector2>();
        public List<Vector2> uv2 = new List<Vector2>();
        public List<Vector2> uv3 = new List<Vector2>();

        private const int UvChannels = 4;
        private const int SerializationVersion = 1;

        public int VertexCount => vertices.Count;

        public List<Vector2> GetUv(int channel)
        {
            switch (channel)
            {
                case 0: return uv0;
                case 1: return uv1;
                case 2: return uv2;
                case 3: return uv3;
                default: throw new ArgumentOutOfRangeException(nameof(channel), channel, "UV channels are 0 to 3.");
            }
        }

        /// <summary>
        /// Appends the other draft: its triangles are re-indexed after this draft's vertices. A UV
        /// channel the other draft fills is padded with zeros here first, so entries stay aligned
        /// with vertices; normals are kept only when both drafts have them for every vertex.
        /// </summary>
        public MeshDraft Add(MeshDraft draft)
        {
            if (draft == null) return this;
            if (ReferenceEquals(draft, this)) draft = Clone();

            int offset = VertexCount;
            bool keepNormals = normals.Count == offset && draft.normals.Count == draft.VertexCount;

            vertices.AddRange(draft.vertices);
            foreach (var index in draft.triangles) triangles.Add(index + offset);

            if (keepNormals) normals.AddRange(draft.normals);
            else normals.Clear();

            for (int c = 0; c < UvChannels; c++)
            {
                var theirs = draft.GetUv(c);
                if (theirs.Count == 0) continue;
                var mine = GetUv(c);
                Resize(mine, offset, Vector2.zero);
                for (int i = 0; i < theirs.Count && i < draft.VertexCount; i++) mine.Add(theirs[i]);
            }
            return this;
        }

        /// <summary>One triangle with its own three vertices; with calculateNormal they get its face normal.</summary>
        public MeshDraft AddTriangle(Vector3 vertex0, Vector3 vertex1, Vector3 vertex2, bool calculateNormal = false)
        {
            int start = VertexCount;
            vertices.Add(vertex0);
            vertices.Add(vertex1);
            vertices.Add(vertex2);
            triangles.Add(start);
            triangles.Add(start + 1);
            triangles.Add(start + 2);
            AddFaceNormals(start, 3, Vector3.Cross(vertex1 - vertex0, vertex2 - vertex0), calculateNormal);
            return this;
        }

        /// <summary>
        /// A quad from four corners in order, as triangles (0, 1, 2) and (0, 2, 3); with
        /// calculateNormal the corners get its face normal.
        /// </summary>
        public MeshDraft AddQuad(Vector3 vertex0, Vector3 vertex1, Vector3 vertex2, Vector3 vertex3, bool calculateNormal = false)
        {
            int start = VertexCount;
            vertices.Add(vertex0);
            vertices.Add(vertex1);
            vertices.Add(vertex2);
            vertices.Add(vertex3);
            triangles.Add(start);
            triangles.Add(start + 1);
            triangles.Add(start + 2);
            triangles.Add(start);
            triangles.Add(start + 2);
            triangles.Add(start + 3);
            AddFaceNormals(start, 4, Vector3.Cross(vertex1 - vertex0, vertex2 - vertex0), calculateNormal);
            return this;
        }

        public MeshDraft Move(Vector3 vector)
        {
            for (int i = 0; i < vertices.Count; i++) vertices[i] += vector;
            return this;
        }

        public void Clear()
        {
            vertices.Clear();
            triangles.Clear();
            normals.Clear();
            for (int c = 0; c < UvChannels; c++) GetUv(c).Clear();
        }

        /// <summary>Makes this draft an independent copy of source.</summary>
        public void Copy(MeshDraft source)
        {
            if (ReferenceEquals(source, this)) return;
            vertices = new List<Vector3>(source.vertices);
            triangles = new List<int>(source.triangles);
            normals = new List<Vector3>(source.normals);
            uv0 = new List<Vector2>(source.uv0);
            uv1 = new List<Vector2>(source.uv1);
            uv2 = new List<Vector2>(source.uv2);
            uv3 = new List<Vector2>(source.uv3);
        }

        /// <summary>
        /// Planar UVs from above: x and z scaled into 0..1 over the draft's own horizontal bounds.
        /// Replaces the channel.
        /// </summary>
        public void CreateUv(int channel)
        {
            if (VertexCount == 0)
            {
                GetUv(channel).Clear();
                return;
            }
            float xMin = float.MaxValue, zMin = float.MaxValue, xMax = float.MinValue, zMax = float.MinValue;
            foreach (var v in vertices)
            {
                xMin = Mathf.Min(xMin, v.x);
                xMax = Mathf.Max(xMax, v.x);
                zMin = Mathf.Min(zMin, v.z);
                zMax = Mathf.Max(zMax, v.z);
            }
            CreateUv(channel, Rect.MinMaxRect(xMin, zMin, xMax, zMax));
        }

        /// <summary>
        /// Planar UVs from above relative to the given (x, z) rect: its min corner maps to (0, 0)
        /// and its max corner to (1, 1). Replaces the channel.
        /// </summary>
        public void CreateUv(int channel, Rect aabb)
        {
            var uv = GetUv(channel);
            uv.Clear();
            float width = Mathf.Abs(aabb.width) > 1e-6f ? aabb.width : 1f;
            float height = Mathf.Abs(aabb.height) > 1e-6f ? aabb.height : 1f;
            foreach (var v in vertices)
                uv.Add(new Vector2((v.x - aabb.xMin) / width, (v.z - aabb.yMin) / height));
        }

        /// <summary>
        /// UVs in world units: (x + y, z + y). On flat ground this is (x, z); the height term keeps
        /// walls from collapsing to a line, and moving the draft changes the UVs. Replaces the channel.
        /// </summary>
        public void CreateUvWithWorldPosition(int channel)
        {
            var uv = GetUv(channel);
            uv.Clear();
            foreach (var v in vertices) uv.Add(new Vector2(v.x + v.y, v.z + v.y));
        }

        /// <summary>Appends value to the channel until it has an entry for every vertex.</summary>
        public void FillMissingUvPoints(int channel, Vector2 value = default)
        {
            var uv = GetUv(channel);
            while (uv.Count < VertexCount) uv.Add(value);
        }

        /// <summary>
        /// An engine mesh with the vertices, one sub-mesh of triangles and every complete UV
        /// channel. Normals are recalculated when asked or when the draft lacks some.
        /// </summary>
        public UnityEngine.Mesh ToMesh(bool calculateNormals = false)
        {
            var mesh = new UnityEngine.Mesh();
            if (VertexCount > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(vertices);
            mesh.SetTriangles(triangles, 0);
            for (int c = 0; c < UvChannels; c++)
            {
                var uv = GetUv(c);
                if (uv.Count == VertexCount && uv.Count > 0) mesh.SetUVs(c, uv);
            }
            if (!calculateNormals && normals.Count == VertexCount && VertexCount > 0) mesh.SetNormals(normals);
            else mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Binary form for the result cache; Deserialize reads it back.</summary>
        public byte[] Serialize()
        {
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(SerializationVersion);
                writer.Write(vertices.Count);
                foreach (var v in vertices) WriteVector3(writer, v);
                writer.Write(triangles.Count);
                foreach (var t in triangles) writer.Write(t);
                writer.Write(normals.Count);
                foreach (var n in normals) WriteVector3(writer, n);
                for (int c = 0; c < UvChannels; c++)
                {
                    var uv = GetUv(c);
                    writer.Write(uv.Count);
                    foreach (var p in uv)
                    {
                        writer.Write(p.x);
                        writer.Write(p.y);
                    }
                }
            }
            return stream.ToArray();
        }

        /// <summary>Replaces this draft's content with the serialized one and returns this draft.</summary>
        public MeshDraft Deserialize(byte[] bytes)
        {
            Clear();
            using var reader = new BinaryReader(new MemoryStream(bytes));
            int version = reader.ReadInt32();
            if (version != SerializationVersion)
                throw new InvalidDataException($"Unknown mesh draft format {version}.");
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++) vertices.Add(ReadVector3(reader));
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++) triangles.Add(reader.ReadInt32());
            count = reader.ReadInt32();
            for (int i = 0; i < count; i++) normals.Add(ReadVector3(reader));
            for (int c = 0; c < UvChannels; c++)
            {
                var uv = GetUv(c);
                count = reader.ReadInt32();
                for (int i = 0; i < count; i++) uv.Add(new Vector2(reader.ReadSingle(), reader.ReadSingle()));
            }
            return this;
        }

        /// <summary>
        /// A flat disc facing up around center. smoothingAngle is the angle in degrees between
        /// neighbouring rim points (at least 3 rim points; 0 or less gives 32).
        /// </summary>
        public static MeshDraft Circle(float radius, float smoothingAngle, Vector3 center, bool calculateNormals)
        {
            int segments = smoothingAngle > 0f ? Mathf.Max(3, Mathf.CeilToInt(360f / smoothingAngle)) : 32;
            var draft = new MeshDraft();
            draft.vertices.Add(center);
            draft.uv0.Add(new Vector2(0.5f, 0.5f));
            for (int i = 0; i < segments; i++)
            {
                float angle = 2f * Mathf.PI * i / segments;
                float cos = Mathf.Cos(angle), sin = Mathf.Sin(angle);
                draft.vertices.Add(center + new Vector3(cos * radius, 0f, sin * radius));
                draft.uv0.Add(new Vector2(0.5f + cos * 0.5f, 0.5f + sin * 0.5f));
            }
            // Rim points run counter-clockwise seen from above, so (centre, next, current) faces up.
            for (int i = 0; i < segments; i++)
            {
                draft.triangles.Add(0);
                draft.triangles.Add(1 + (i + 1) % segments);
                draft.triangles.Add(1 + i);
            }
            if (calculateNormals)
                for (int i = 0; i < draft.VertexCount; i++) draft.normals.Add(Vector3.up);
            return draft;
        }

        /// <summary>
        /// A UV sphere centred on the origin with outward normals. horizontalSegments divide the
        /// equator, verticalSegments the arc from pole to pole.
        /// </summary>
        public static MeshDraft Sphere(float radius, int horizontalSegments, int verticalSegments)
        {
            return Revolve(horizontalSegments, verticalSegments, t => radius * Mathf.Sin(t), t => radius * Mathf.Cos(t), true);
        }

        /// <summary>
        /// A teardrop (onion dome) centred on the origin: pointed at the top, round at the bottom,
        /// width across at its widest and height from tip to bottom.
        /// </summary>
        public static MeshDraft Teardrop(float width, float height, int horizontalSegments, int verticalSegments)
        {
            // Profile r(t) = sin t · sin(t/2) for t from 0 (tip) to π (bottom), scaled so its widest
            // point is width / 2.
            float max = 0f;
            for (int i = 0; i <= 256; i++)
            {
                float t = Mathf.PI * i / 256f;
                max = Mathf.Max(max, Mathf.Sin(t) * Mathf.Sin(t * 0.5f));
            }
            float scale = width * 0.5f / max;
            return Revolve(horizontalSegments, verticalSegments,
                t => scale * Mathf.Sin(t) * Mathf.Sin(t * 0.5f), t => height * 0.5f * Mathf.Cos(t), false);
        }

        private static MeshDraft Revolve(int horizontalSegments, int verticalSegments, Func<float, float> radiusAt,
            Func<float, float> heightAt, bool sphereNormals)
        {
            horizontalSegments = Mathf.Max(3, horizontalSegments);
            verticalSegments = Mathf.Max(2, verticalSegments);
            var draft = new MeshDraft();
            for (int j = 0; j <= verticalSegments; j++)
            {
                float t = Mathf.PI * j / verticalSegments;
                float r = radiusAt(t);
                float y = heightAt(t);
                for (int i = 0; i <= horizontalSegments; i++)
                {
                    float phi = 2f * Mathf.PI * i / horizontalSegments;
                    var v = new Vector3(r * Mathf.Cos(phi), y, r * Mathf.Sin(phi));
                    draft.vertices.Add(v);
                    draft.uv0.Add(new Vector2((float)i / horizontalSegments, 1f - (float)j / verticalSegments));
                    if (sphereNormals) draft.normals.Add(v.normalized);
                }
            }

            int row = horizontalSegments + 1;
            for (int j = 0; j < verticalSegments; j++)
            {
                for (int i = 0; i < horizontalSegments; i++)
                {
                    int a = j * row + i, b = a + 1, c = a + row, d = c + 1;
                    // (a, b, c) and (b, d, c) face outward; the triangles that would collapse onto
                    // a pole are left out.
                    if (j > 0)
                    {
                        draft.triangles.Add(a);
                        draft.triangles.Add(b);
                        draft.triangles.Add(c);
                    }
                    if (j < verticalSegments - 1)
                    {
                        draft.triangles.Add(b);
                        draft.triangles.Add(d);
                        draft.triangles.Add(c);
                    }
                }
            }
            return draft;
        }

        private MeshDraft Clone()
        {
            var clone = new MeshDraft();
            clone.Copy(this);
            return clone;
        }

        private void AddFaceNormals(int start, int count, Vector3 faceNormal, bool calculateNormal)
        {
            if (calculateNormal && normals.Count == start)
            {
                var n = faceNormal.normalized;
                for (int i = 0; i < count; i++) normals.Add(n);
            }
            else if (normals.Count != VertexCount)
            {
                normals.Clear();
            }
        }

        private static void Resize(List<Vector2> list, int count, Vector2 value)
        {
            if (list.Count > count) list.RemoveRange(count, list.Count - count);
            while (list.Count < count) list.Add(value);
        }

        private static void WriteVector3(BinaryWriter writer, Vector3 v)
        {
            writer.Write(v.x);
            writer.Write(v.y);
            writer.Write(v.z);
        }

        private static Vector3 ReadVector3(BinaryReader reader)
        {
            return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }
    }
}
