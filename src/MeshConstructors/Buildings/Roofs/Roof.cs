using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.MeshConstructors.Interfaces;
using MapOperator.Runtime.Utils.Clipper;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;
using MapOperator.Runtime.Utils.TriangleNetUtillities;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs
{
    /// <summary>
    /// Base of the roof shapes. A shape builds its draft on the foundation at height 0 (Construct,
    /// which roofs built inside other roofs call); ConstructAsync, the entry of the building mesh,
    /// lifts that draft onto the top of the walls (RoofConfig.BuildingHeight). Drafts are in world
    /// coordinates, like the foundation polygon.
    /// </summary>
    public abstract class Roof : IMeshDraftConstructor
    {
        protected Roof(Polygon foundationPolygon, RoofConfig roofConfig)
        {
            FoundationPolygon = foundationPolygon;
            RoofConfig = roofConfig;
        }

        protected Polygon FoundationPolygon { get; }

        /// <summary>
        /// Shared with the building's other roofs (sub-buildings, nested roofs), so shapes that change
        /// it change it for them too.
        /// </summary>
        protected RoofConfig RoofConfig { get; }

        public async Task<MeshDraft> ConstructAsync(CancellationToken cancellationToken)
        {
            MeshDraft draft = await Construct(cancellationToken);
            draft.Move(Vector3.up * RoofConfig.BuildingHeight);
            return draft;
        }

        /// <summary>
        /// The roof at foundation level. Without generateLedge the ledge height reads 0 while the
        /// shape decides on its ledge, and is restored afterwards.
        /// </summary>
        public Task<MeshDraft> Construct(CancellationToken token, bool generateLedge = true)
        {
            token.ThrowIfCancellationRequested();
            float ledgeHeight = RoofConfig.LedgeHeight;
            if (!generateLedge)
            {
                RoofConfig.LedgeHeight = 0;
            }

            try
            {
                return ConstructDraft(token);
            }
            finally
            {
                if (!generateLedge)
                {
                    RoofConfig.LedgeHeight = ledgeHeight;
                }
            }
        }

        protected abstract Task<MeshDraft> ConstructDraft(CancellationToken token);

        /// <summary>
        /// A new polygon: the foundation grown outward by shiftAmount (negative shrinks), without
        /// holes; a copy of the outline when the offset gives nothing usable.
        /// </summary>
        protected Polygon GetScaledFoundationPolygon(float shiftAmount)
        {
            List<List<Vector2>> paths = PathOffsetter.Offset(FoundationPolygon.Nodes, shiftAmount);
            List<Vector2> best = null;
            float bestArea = 0f;
            foreach (List<Vector2> path in paths)
            {
                if (path == null || path.Count < 3)
                {
                    continue;
                }

                float area = Mathf.Abs(Utils.Geometry.GeometryUtility.GetArea(path));
                if (area > bestArea)
                {
                    best = path;
                    bestArea = area;
                }
            }

            return new Polygon(best ?? new List<Vector2>(FoundationPolygon.Nodes));
        }

        /// <summary>
        /// A sloped face of a straight-skeleton roof: face[0] and face[1] are the eave (an outline
        /// edge, in the outline's clockwise order), the rest are skeleton nodes. Every node rises by
        /// its distance to the eave line times tan(pitch in degrees). Faces up.
        /// </summary>
        protected MeshDraft ConstructContourDraft(List<Vector2> face, float pitch)
        {
            if (face == null || face.Count < 3)
            {
                return new MeshDraft();
            }

            float slope = Mathf.Tan(pitch * Mathf.Deg2Rad);
            var contour = new List<Vector3>(face.Count);
            foreach (Vector2 node in face)
            {
                contour.Add(node.ToVector3XZ().SetY(DistanceToLine(node, face[0], face[1]) * slope));
            }

            MeshDraft draft = FaceTriangulator.TriangulateFacingUp(contour);
            draft.FillMissingUvPoints(0);
            return draft;
        }

        /// <summary>
        /// A triangular skeleton face made a gable: the apex is carried onto the eave line (at the
        /// height it has on the neighbouring slopes), giving a vertical gable wall facing outward, and
        /// the two triangles between the old and the new apex extend the neighbouring slopes to it.
        /// </summary>
        protected MeshDraft ConstructGableDraft(List<Vector2> face, float pitch)
        {
            if (face == null || face.Count != 3)
            {
                return ConstructContourDraft(face, pitch);
            }

            Vector2 a = face[0];
            Vector2 b = face[1];
            Vector2 apex = face[2];
            Vector2 edge = b - a;
            if (edge.sqrMagnitude < 1e-8f)
            {
                return ConstructContourDraft(face, pitch);
            }

            float height = DistanceToLine(apex, a, b) * Mathf.Tan(pitch * Mathf.Deg2Rad);
            Vector2 foot = a + edge * (Vector2.Dot(apex - a, edge) / edge.sqrMagnitude);

            Vector3 a3 = a.ToVector3XZ();
            Vector3 b3 = b.ToVector3XZ();
            Vector3 top = apex.ToVector3XZ().SetY(height);
            Vector3 gableTop = foot.ToVector3XZ().SetY(height);

            var draft = new MeshDraft();
            // The gable wall faces away from the old apex, out of the building.
            AddFacing(draft, a3, gableTop, b3, (foot - apex).ToVector3XZ());
            AddFacing(draft, a3, top, gableTop, Vector3.up);
            AddFacing(draft, b3, gableTop, top, Vector3.up);
            draft.FillMissingUvPoints(0);
            return draft;
        }

        /// <summary>
        /// Adds the triangle wound so that its front faces the given side; a degenerate one is skipped.
        /// </summary>
        private static void AddFacing(MeshDraft draft, Vector3 v0, Vector3 v1, Vector3 v2, Vector3 side)
        {
            Vector3 normal = Vector3.Cross(v1 - v0, v2 - v0);
            if (normal.sqrMagnitude < 1e-12f)
            {
                return;
            }

            if (Vector3.Dot(normal, side) < 0)
            {
                draft.AddTriangle(v0, v2, v1);
            }
            else
            {
                draft.AddTriangle(v0, v1, v2);
            }
        }

        private static float DistanceToLine(Vector2 point, Vector2 a, Vector2 b)
        {
            Vector2 edge = b - a;
            float length = edge.magnitude;
            if (length < 1e-6f)
            {
                return Vector2.Distance(point, a);
            }

            return Mathf.Abs(edge.x * (point.y - a.y) - edge.y * (point.x - a.x)) / length;
        }
    }
}
