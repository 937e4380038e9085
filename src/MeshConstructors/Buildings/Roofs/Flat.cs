/*
 * Builds a flat roof by tessellating the footprint outline and its holes into triangles. It then
 * adds UVs and, when the config and the footprint size allow, a ledge along the edges.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Packages.LibTessDotNet;
using MapOperator.Runtime.Utils.LibTessDotNet;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs {
    public class Flat : Roof {
        public Flat(Utils.Geometry.Polygon foundationPolygon, RoofConfig roofConfig) : base(foundationPolygon,
            roofConfig) { }

        protected override async Task<MeshDraft> ConstructDraft(CancellationToken token) {
            var draft = FlatWithLibTessDotNet();

            // An outline that tessellates to nothing is returned bare, with no UVs and no ledge.
            if (draft.VertexCount == 0)
                return draft;

            token.ThrowIfCancellationRequested();

            // Channel 1 UVs are made before the ledge is appended, so the fills below supply the
            // ledge vertices, with (2, 2) on channel 1.
            draft.CreateUv(1);
            draft.Add(await CreateRoofLedge(token));

            draft.FillMissingUvPoints(0);
            draft.FillMissingUvPoints(1, new Vector2(2, 2));
            return draft;
        }

        async Task<MeshDraft> CreateRoofLedge(CancellationToken token) {
            // A ledge needs positive height and width and a footprint wider than ten ledge widths.
            // With width 0.5 the square root of the surface must exceed 5, so a 4 by 4 footprint
            // (surface 16) gets none.
            if (RoofConfig.LedgeHeight > 0 && RoofConfig.LedgeWidth > 0 && Mathf.Sqrt(FoundationPolygon.Surface) > (RoofConfig.LedgeWidth * 10)) {
                var ledge = new Ledge(FoundationPolygon, RoofConfig.LedgeWidth, RoofConfig.LedgeHeight);
                return await ledge.ConstructAsync(token);
            }
            return new MeshDraft();
        }

        MeshDraft FlatWithLibTessDotNet() {
            var tess = new Tessellator();
            tess.AddContour(FoundationPolygon.Nodes, ContourOrientation.Original);
            if (FoundationPolygon.HaveHoles)
                foreach (var hole in FoundationPolygon.Holes)
                    tess.AddContour(hole.Nodes, ContourOrientation.Original);

            // A polygon size of 3 makes every output element a triangle.
            tess.Tessellate(WindingRule.NonZero, ElementType.Polygons, 3, null, Vector3.back);
            return tess.ToMeshDraftXZ();
        }
    }
}
