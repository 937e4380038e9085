/*
 * Builds the raised rim that runs around a flat roof's edge. For the outer outline and for each
 * hole, it makes a vertical band of quads up to the ledge height and offsets the outline by the
 * ledge width toward the roof's interior. It then makes a second band along the offset path and
 * fills the ring between the two at the top. The per-outline drafts are completed synchronously
 * and merged in yield order.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Packages.LibTessDotNet;
using MapOperator.Runtime.MeshConstructors.Interfaces;
using MapOperator.Runtime.Utils.Clipper;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.LibTessDotNet;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs {
    public class Ledge : IMeshDraftConstructor {
        readonly Polygon _foundationPolygon;
        readonly float _height;
        readonly float _width;

        public Ledge(Polygon foundationPolygon, float width, float height) {
            _foundationPolygon = foundationPolygon;
            _width = width;
            _height = height;
        }

        public async Task<MeshDraft> ConstructAsync(CancellationToken cancellationToken) {
            return await CreateRoofLedge(cancellationToken);
        }

        async Task<MeshDraft> CreateRoofLedge(CancellationToken token) {
            var ledgeDraft = new MeshDraft();
            // All tasks come back already completed, so WhenAll only gathers the results in yield
            // order: the outline first, then each hole.
            var results = await Task.WhenAll(ConstructTasks());
            foreach (var result in results) ledgeDraft.Add(result);

            token.ThrowIfCancellationRequested();
            return ledgeDraft;
        }

        /// <summary>
        /// The outline offsets inward and each hole offsets outward, so in both cases the ledge
        /// grows onto the roof rather than past its edge.
        /// </summary>
        IEnumerable<Task<MeshDraft>> ConstructTasks() {
            //Outside Ledge
            yield return ConstructLedge(_foundationPolygon);

            //Holes Ledges
            if (_foundationPolygon.HaveHoles)
                foreach (var hole in _foundationPolygon.Holes)
                    yield return ConstructLedge(hole, inside: false);
        }

        Task<MeshDraft> ConstructLedge(Polygon foundationPolygon, bool inside = true) {
            var meshDraft = new MeshDraft();

            // The outer band's facing follows the outline's orientation; for holes the flag is
            // inverted, so those bands face the other way.
            var clockWise = foundationPolygon.Orientation == Orientation.Clockwise;
            clockWise = inside ? clockWise : !clockWise;

            CreateWalls(meshDraft, foundationPolygon.Nodes, 0, clockWise);

            var innerOffsetPath = PathOffsetter.Offset(foundationPolygon.Nodes, inside ? -_width : _width);
            // Only the first offset path is used. When the offset yields nothing, for instance
            // when an outline is too narrow for an inward offset of this width, only the first
            // band is returned.
            if (innerOffsetPath == null || innerOffsetPath.Count <= 0 || innerOffsetPath[0] == null || innerOffsetPath[0].Count <= 0)
                return Task.FromResult(meshDraft);

            var secondPolygon = innerOffsetPath[0];

            CreateWalls(meshDraft, secondPolygon, meshDraft.VertexCount, inside);
            ConnectPolygons(meshDraft, foundationPolygon.Nodes, secondPolygon);

            return Task.FromResult(meshDraft);
        }

        void CreateWalls(MeshDraft meshDraft, IList<Vector2> nodes, int startingVertexIndex, bool frontSide) {
            var currentSegmentDraft = new MeshDraft();
            // Each segment gives one quad from y 0 to the ledge height. The scratch draft is
            // cleared after each append, so the next quad starts again at index 0, and reversing
            // its six indices flips that quad's facing.
            foreach (var segment in nodes.GetSegments()) {
                var point1XZ = segment.a.ToVector3XZ();
                var point1XZWithHeight = point1XZ.SetY(_height);

                var point2XZ = segment.b.ToVector3XZ();
                var point2XZWithHeight = point2XZ.SetY(_height);

                currentSegmentDraft.AddQuad(point1XZ, point2XZ, point2XZWithHeight, point1XZWithHeight);

                if (!frontSide) currentSegmentDraft.triangles.Reverse();

                meshDraft.Add(currentSegmentDraft);
                currentSegmentDraft.Clear();
            }
        }

        void ConnectPolygons(MeshDraft meshDraft, IList<Vector2> polygonA, IList<Vector2> polygonB) {
            var tess = new Tessellator();
            // Both contours go in as XZ points, and the up normal passed to Tessellate sets the
            // plane they are projected onto.
            tess.AddContour(polygonA.ToVectors3XZ());
            tess.AddContour(polygonB.ToVectors3XZ());
            // Two nested contours under EvenOdd give the ring between them, lifted to ledge height
            // below.
            tess.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3, null, Vector3.up);

            // The tessellated ring lies at y 0 and is lifted onto the top of the bands.
            var pavementDraft = tess.ToMeshDraft();
            pavementDraft.Move(new Vector3(0, _height, 0));
            meshDraft.Add(pavementDraft);
        }
    }
}
