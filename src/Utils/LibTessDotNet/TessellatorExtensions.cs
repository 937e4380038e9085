using System.Collections.Generic;
using MapOperator.Packages.LibTessDotNet;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.Utils.LibTessDotNet
{
    /// <summary>
    /// Feeds world point lists to the tessellator and reads its triangles back as mesh drafts.
    /// 2D contours lie in the tessellator's XY plane; ToMeshDraftXZ lays that plane on the ground.
    /// </summary>
    public static class TessellatorExtensions
    {
        /// <summary>Adds a 2D contour as (x, y, 0) points.</summary>
        public static void AddContour(this Tessellator tessellator, IList<Vector2> contour,
            ContourOrientation orientation = ContourOrientation.Original)
        {
            var vertices = new ContourVertex[contour.Count];
            for (int i = 0; i < contour.Count; i++)
                vertices[i] = new ContourVertex(new Vec3(contour[i].x, contour[i].y, 0f));
            tessellator.AddContour(vertices, orientation);
        }

        /// <summary>Adds a 3D contour as it is.</summary>
        public static void AddContour(this Tessellator tessellator, IEnumerable<Vector3> contour,
            ContourOrientation orientation = ContourOrientation.Original)
        {
            var vertices = new List<ContourVertex>();
            foreach (var point in contour) vertices.Add(new ContourVertex(new Vec3(point.x, point.y, point.z)));
            tessellator.AddContour(vertices, orientation);
        }

        /// <summary>The triangles with the tessellator's (x, y) mapped to the ground's (x, z), at height 0.</summary>
        public static MeshDraft ToMeshDraftXZ(this Tessellator tessellator)
        {
            return ToDraft(tessellator, p => new Vector3(p.X, 0f, p.Y));
        }

        /// <summary>The triangles with the tessellator's 3D positions.</summary>
        public static MeshDraft ToMeshDraft(this Tessellator tessellator)
        {
            return ToDraft(tessellator, p => new Vector3(p.X, p.Y, p.Z));
        }

        private static MeshDraft ToDraft(Tessellator tessellator, System.Func<Vec3, Vector3> map)
        {
            var draft = new MeshDraft();
            var vertices = tessellator.Vertices;
            for (int i = 0; i < tessellator.VertexCount; i++) draft.vertices.Add(map(vertices[i].Position));

            var elements = tessellator.Elements;
            for (int i = 0; i < tessellator.ElementCount; i++)
            {
                int a = elements[i * 3], b = elements[i * 3 + 1], c = elements[i * 3 + 2];
                // LibTess marks unused corners with -1.
                if (a < 0 || b < 0 || c < 0) continue;
                draft.triangles.Add(a);
                draft.triangles.Add(b);
                draft.triangles.Add(c);
            }
            return draft;
        }
    }
}
