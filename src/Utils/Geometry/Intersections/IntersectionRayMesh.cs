using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry.Intersections
{
    /// <summary>
    /// Ray casts against a mesh draft's triangles, both faces counted.
    /// </summary>
    public static class IntersectionRayMesh
    {
        /// <summary>
        /// Finds the nearest triangle the ray hits in front of its origin and puts the hit point in
        /// hit. False when nothing is hit.
        /// </summary>
        public static bool IntersectRayMesh(Ray ray, MeshDraft mesh, out RaycastHit hit)
        {
            hit = default;
            if (mesh == null) return false;

            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;
            float best = float.MaxValue;
            bool found = false;
            var tris = mesh.triangles;
            var verts = mesh.vertices;
            for (int i = 0; i + 2 < tris.Count; i += 3)
            {
                Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
                if (!IntersectRayTriangle(origin, direction, a, b, c, out float distance)) continue;
                if (distance >= best) continue;
                best = distance;
                found = true;
                hit.point = origin + direction * distance;
            }
            return found;
        }

        /// <summary>Möller–Trumbore: distance along direction to the hit.</summary>
        private static bool IntersectRayTriangle(Vector3 origin, Vector3 direction, Vector3 a, Vector3 b, Vector3 c,
            out float distance)
        {
            distance = 0f;
            Vector3 e1 = b - a, e2 = c - a;
            Vector3 p = Vector3.Cross(direction, e2);
            float det = Vector3.Dot(e1, p);
            if (Mathf.Abs(det) < 1e-12f) return false;
            float inv = 1f / det;
            Vector3 s = origin - a;
            float u = Vector3.Dot(s, p) * inv;
            if (u < 0f || u > 1f) return false;
            Vector3 q = Vector3.Cross(s, e1);
            float v = Vector3.Dot(direction, q) * inv;
            if (v < 0f || u + v > 1f) return false;
            distance = Vector3.Dot(e2, q) * inv;
            return distance >= 0f;
        }
    }
}
