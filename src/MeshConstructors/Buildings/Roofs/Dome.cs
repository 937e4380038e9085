/*
 * Builds a dome roof: a flat cap over the footprint with the ledge turned off, plus a 16 by 16
 * sphere moved over the footprint's centre.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs {
    public class Dome : Roof {
        public Dome(Polygon foundationPolygon, RoofConfig roofConfig) : base(foundationPolygon, roofConfig) { }

        protected override async Task<MeshDraft> ConstructDraft(CancellationToken token) {
            // This writes to the shared RoofConfig, so the ledge also stays off for any later
            // reader of the same config.
            RoofConfig.LedgeHeight = 0;
            var flat = new Flat(FoundationPolygon, RoofConfig);
            var domeDraft = await flat.Construct(token, false);

            var draft = await CreateDomeMeshDraft();

            domeDraft.Add(draft);
            token.ThrowIfCancellationRequested();
            return domeDraft;
        }

        Task<MeshDraft> CreateDomeMeshDraft() {
            var radius = FoundationPolygon.GetInscribedCircleRadius();
            const float radiusTolerance = 0.03f;

            // Footprints whose inscribed radius is 0.03 or less get only the flat cap.
            if (radius <= radiusTolerance) return Task.FromResult(new MeshDraft());

            // The sphere takes 90% of the inscribed radius; a radius of 5 gives a sphere radius of
            // 4.5.
            var draft = MeshDraft.Sphere(radius * 0.9f, 16, 16);

            draft.Move(FoundationPolygon.GetCenter().ToVector3XZ());

            draft.FillMissingUvPoints(0);
            return Task.FromResult(draft);
        }
    }
}
