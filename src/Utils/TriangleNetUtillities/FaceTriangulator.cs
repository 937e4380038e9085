using System.Collections.Generic;
using MapOperator.Packages.LibTessDotNet;
using MapOperator.Runtime.Utils.LibTessDotNet;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.Utils.TriangleNetUtillities
{
    /// <summary>
    /// Triangulates sloped roof faces: a 3D contour whose outline seen from above is a simple polygon.
    /// </summary>
    public static class FaceTriangulator
    {
        /// <summary>
        /// The face's triangles over its outline seen from above, each vertex keeping its height,
        /// wound so that the front faces up.
        /// </summary>
        public static MeshDraft TriangulateFacingUp(IList<Vector3> contour)
        {
            var tessellator = new Tessellator();
            tessellator.AddContour(contour);
            // Triangles come out counter-clockwise about the normal, which is the engine's front
            // side for a normal pointing up.
            tessellator.Tessellate(WindingRule.NonZero, ElementType.Polygons, 3, null, Vector3.up);
            return tessellator.ToMeshDraft();
        }
    }
}
