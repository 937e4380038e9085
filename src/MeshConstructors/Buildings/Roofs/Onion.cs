/*
 * Builds an onion roof: a flat cap with the ledge turned off, plus a 32 by 32 teardrop sized from
 * the footprint's inscribed circle and moved over its centre.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs {
    public class Onion : Roof {
        public Onion(Polygon foundationPolygon, RoofConfig roofConfig) : base(foundationPolygon, roofConfig) { }

        protected override async Task<MeshDraft> ConstructDraft(CancellationToken token) {
            // This writes to the shared RoofConfig, so the ledge also stays off for later readers
            // of the same config.
            RoofConfig.LedgeHeight = 0;
            var flat = new Flat(FoundationPolygon, RoofConfig);
            var result = await flat.Construct(token, false);
            result.Add(OnionDraft());
            token.ThrowIfCancellationRequested();
            return result;
        }

        MeshDraft OnionDraft() {
            var radius = FoundationPolygon.GetInscribedCircleRadius();
            const float radiusTolerance = 0.03f;

            if (radius <= radiusTolerance) return new MeshDraft();
            // Both teardrop dimensions are 1.4 times the inscribed radius, and the teardrop is
            // raised by half the radius: radius 4 gives 5.6 and a lift of 2. Radii of 0.03 or less
            // add nothing.
            var draft = MeshDraft.Teardrop(radius * 1.4f, radius * 1.4f, 32, 32);
            draft.Move(Vector3.up * (radius * 0.5f));
            draft.Move(FoundationPolygon.GetCenter().ToVector3XZ());

            draft.FillMissingUvPoints(0);
            return draft;
        }
    }
}
