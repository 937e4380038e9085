/*
 * Builds a pyramid roof as a triangle fan from every footprint node to an apex 0.01 above the
 * footprint's centre. The UVs alternate between 0 and 1 along the base and are 0.5 at the tip.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs {
    public class Pyramidal : Roof {
        public Pyramidal(Polygon foundationPolygon, RoofConfig roofConfig) : base(foundationPolygon, roofConfig) { }

        protected override async Task<MeshDraft> ConstructDraft(CancellationToken token) {
            return await PyramidalDraft();
        }

        Task<MeshDraft> PyramidalDraft() {
            var draft = new MeshDraft();
            draft.vertices.AddRange(FoundationPolygon.Nodes.ToVectors3XZ());
            // Even-indexed nodes get u 0 and odd ones u 1; with an odd node count, the last and
            // first nodes both get u 0.
            for (var i = 0; i < draft.VertexCount; i++)
                draft.uv1.Add(new Vector2(i % 2 == 0 ? 0 : 1, 0));

            var top = FoundationPolygon.GetCenter().ToVector3XZ();
            top += new Vector3(0, 0.01f, 0);

            // The apex index is the node count, read before the apex is appended below; for a
            // square the triangles are (1,0,4), (2,1,4), (3,2,4) and (0,3,4).
            for (var i = 0; i < draft.VertexCount; i++) {
                draft.triangles.Add((i + 1) % draft.VertexCount);
                draft.triangles.Add(i);
                draft.triangles.Add(draft.VertexCount);
            }

            draft.uv1.Add(new Vector2(0.5f, 1));
            draft.vertices.Add(top);
            // The fan faces up for a counter-clockwise outline; a clockwise one is turned over.
            if (FoundationPolygon.Orientation == Orientation.Clockwise) draft.triangles.Reverse();

            draft.FillMissingUvPoints(0);
            return Task.FromResult(draft);
        }
    }
}
