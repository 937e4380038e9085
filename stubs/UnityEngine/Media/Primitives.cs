// Stand-in for GameObject.CreatePrimitive and PrimitiveType: the engine's Plane (10x10 units, 11x11 vertices), Cube and Quad meshes.
using System;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public partial class GameObject
    {
        private static Mesh _plane, _cube, _quad;
        private static Material _defaultMaterial;

        /// <summary>A GameObject named after the type with a MeshFilter (the shared built-in mesh), a MeshRenderer and a collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // Sphere, Capsule and Cylinder throw NotSupportedException in this stub, unlike Unity,
            // which builds those meshes with a SphereCollider or CapsuleCollider.
            Mesh mesh = type switch
            {
                PrimitiveType.Plane => _plane ??= PlaneMesh(),
                PrimitiveType.Cube => _cube ??= CubeMesh(),
                PrimitiveType.Quad => _quad ??= QuadMesh(),
                _ => throw new NotSupportedException("Only Plane, Cube and Quad primitives are available.")
            };
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = _defaultMaterial ??= new Material(Shader.Find("Standard")) { name = "Default-Material" };
            if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
            else go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }

        /// <summary>Vertex (row i, column j) lies at (5 - j, 0, 5 - i) with uv (j/10, i/10); normals up.</summary>
        private static Mesh PlaneMesh()
        {
            var v = new Vector3[121];
            var n = new Vector3[121];
            var uv = new Vector2[121];
            var t = new int[600];
            for (int i = 0, k = 0; i <= 10; i++)
            {
                for (int j = 0; j <= 10; j++, k++)
                {
                    v[k] = new Vector3(5 - j, 0, 5 - i);
                    n[k] = Vector3.up;
                    uv[k] = new Vector2(j / 10f, i / 10f);
                }
            }
            for (int i = 0, k = 0; i < 10; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    int a = i * 11 + j;
                    t[k++] = a; t[k++] = a + 11; t[k++] = a + 12;
                    t[k++] = a; t[k++] = a + 12; t[k++] = a + 1;
                }
            }
            return Build("Plane", v, n, uv, t);
        }

        private static Mesh QuadMesh()
        {
            var v = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
            var n = new[] { Vector3.back, Vector3.back, Vector3.back, Vector3.back };
            var uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
            return Build("Quad", v, n, uv, new[] { 0, 3, 1, 3, 0, 2 });
        }

        /// <summary>A unit cube centred on the origin: 24 vertices, 4 per face, outward normals.</summary>
        private static Mesh CubeMesh()
        {
            var dirs = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
            var v = new Vector3[24];
            var n = new Vector3[24];
            var uv = new Vector2[24];
            var t = new int[36];
            for (int f = 0; f < 6; f++)
            {
                var normal = dirs[f];
                var u = f < 2 ? Vector3.forward : Vector3.right;
                var w = Vector3.Cross(normal, u);
                for (int c = 0; c < 4; c++)
                {
                    float su = (c & 1) == 0 ? -0.5f : 0.5f, sw = (c & 2) == 0 ? -0.5f : 0.5f;
                    v[f * 4 + c] = normal * 0.5f + u * su + w * sw;
                    n[f * 4 + c] = normal;
                    uv[f * 4 + c] = new Vector2(su + 0.5f, sw + 0.5f);
                }
                // Clockwise seen from outside (the engine's front face).
                int b = f * 4;
                int[] quad = Vector3.Dot(Vector3.Cross(v[b + 1] - v[b], v[b + 2] - v[b]), normal) > 0
                    ? new[] { b, b + 1, b + 2, b + 2, b + 1, b + 3 }
                    : new[] { b, b + 2, b + 1, b + 1, b + 2, b + 3 };
                Array.Copy(quad, 0, t, f * 6, 6);
            }
            return Build("Cube", v, n, uv, t);
        }

        private static Mesh Build(string name, Vector3[] v, Vector3[] n, Vector2[] uv, int[] t)
        {
            var mesh = new Mesh { name = name, vertices = v, normals = n, uv = uv, triangles = t };
            mesh.RecalculateTangents();
            return mesh;
        }
    }
}
