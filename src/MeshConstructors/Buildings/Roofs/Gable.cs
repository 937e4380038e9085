/*
 * Builds a gable or hip roof from the straight skeleton of a slightly enlarged footprint, turning
 * each skeleton face into a sloped piece. Holes, a skeleton that fails after every simplification
 * try, or an oversized face leave the draft empty, and a flat roof replaces it. When the outline
 * had to be simplified past the configured limit, a flat cap is added on top of the sloped pieces.
 * Both fallbacks write to the shared RoofConfig.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Geometry.StraightSkeleton;
using MapOperator.Runtime.Utils.Mesh;
using MapOperator.Runtime.Utils.TriangleNetUtillities;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings.Roofs {
    public class Gable : Roof {
        readonly bool _hip;

        public Gable(Polygon foundationPolygon, RoofConfig roofConfig, bool hip = false) : base(foundationPolygon,
            roofConfig) {
            _hip = hip;
        }

        protected override async Task<MeshDraft> ConstructDraft(CancellationToken token) {
            var forceFlatRoofBasedOnTolerance = false;
            // The straight skeleton knows no holes: a footprint with holes takes the flat fallback.
            var draft = FoundationPolygon.HaveHoles ? new MeshDraft() : GenerateGableRoof(out forceFlatRoofBasedOnTolerance);

            // The non-short-circuit | evaluates both tests, and either one brings in a flat roof
            // built with generateLedge false.
            if (draft.VertexCount == 0 | forceFlatRoofBasedOnTolerance) {
                if (forceFlatRoofBasedOnTolerance) RoofConfig.LedgeHeight = 0; // If roof is not generated disable ledge
                if (draft.VertexCount == 0) RoofConfig.RoofType = RoofType.Flat; // if roof is not generated switch to falt roof type
                var flat = new Flat(FoundationPolygon, RoofConfig);
                draft.Add(await flat.Construct(token, generateLedge: false));
            }

            token.ThrowIfCancellationRequested();
            return draft;
        }

        MeshDraft GenerateGableRoof(out bool forceFlatRoof) {
            forceFlatRoof = false;
            // Lerp clamps its factor to 0..1. With ExtendWidth 0.5 and ExtendWidthSurface 100, a
            // footprint of surface 50 gets a shift of 0.255, and any footprint of surface 100 or
            // more gets the full 0.5.
            var shiftAmount = Mathf.Lerp(0.01f, RoofConfig.ExtendWidth, FoundationPolygon.Surface / RoofConfig.ExtendWidthSurface);
            var extendedFoundationPolygon = GetScaledFoundationPolygon(shiftAmount);
            var draftList = new MeshDraft();
            var skeleton = StraightSkeleton(ref extendedFoundationPolygon, out var tolerance);
            if (skeleton == null) return draftList;
            foreach (var skeletonPolygon in skeleton.Polygons) {
                // One oversized face discards everything built so far, which sends ConstructDraft
                // to the flat fallback.
                if (!IsSizeValid(skeletonPolygon)) {
                    draftList.Clear();
                    return draftList;
                }

                if (_hip) {
                    draftList.Add(ConstructContourDraft(skeletonPolygon, RoofConfig.Pitch));
                } else {
                    // Without hip, three-vertex faces such as the triangular ends go to
                    // ConstructGableDraft, and larger faces go to ConstructContourDraft as in the
                    // hip case.
                    if (skeletonPolygon.Count == 3) {
                        draftList.Add(ConstructGableDraft(skeletonPolygon, RoofConfig.Pitch));
                    } else {
                        draftList.Add(ConstructContourDraft(skeletonPolygon, RoofConfig.Pitch));
                    }
                }
            }
            // tolerance holds the last simplification amount applied, or 0 when the first try
            // succeeded.
            forceFlatRoof = tolerance > RoofConfig.SimplificationWithoutSupport;
            // The UV bounds come from the extended outline passed by ref through the skeleton
            // step.
            draftList.CreateUv(1, extendedFoundationPolygon.AABB);
            return draftList;
        }

        // We need to check if size is valid, 
        // because some funky stuff happens in straight skeleton,
        // probably some rounding of float numbers.
        static bool IsSizeValid(List<Vector2> skeletonPolygon) {
            // This sums the distances from the first vertex to every vertex; for (0,0), (10,0),
            // (0,10) that is 0 + 10 + 10 = 20, and any running total over 1000 marks the face as
            // broken.
            var overallLength = 0f;
            for (var j = 0; j < skeletonPolygon.Count; j++) {
                var segment = skeletonPolygon[j] - skeletonPolygon[0];
                overallLength += segment.magnitude;

                if (overallLength > 1000) {
                    Debug.Log("Invalid straight skeleton result");
                    return false;
                }
            }
            return true;
        }

        // Calculates straight skeleton
        // If fails performs additional simplification steps
        StraightSkeleton StraightSkeleton(ref Polygon polygon, out float tolerance) {
            // The skeleton generator is always fed a clockwise outline.
            if (polygon.Orientation != Orientation.Clockwise) polygon.ReverseNodes();
            StraightSkeleton skeleton = null;
            tolerance = 0f;

            // The first try uses the unsimplified outline; after each failed try, tolerance rises
            // by MaxSimplification / MaxSimplificationSets before the next, up to MaxSimplification.
            for (var i = 0; i <= RoofConfig.MaxSimplificationSets; i++) {
                var generatorWrapper = new StraightSkeletonGenerator();
                skeleton = generatorWrapper.Generate(polygon.Nodes);
                if (skeleton != null) break; 
                // With MaxSimplificationSets 4 and MaxSimplification 0.2 there are five tries,
                // after simplifying by 0.05, 0.1, 0.15 and 0.2. A fifth failure leaves tolerance
                // at 0.2 and returns null.
                if (i < RoofConfig.MaxSimplificationSets) {
                    tolerance = RoofConfig.MaxSimplification * ((float) (i + 1) / RoofConfig.MaxSimplificationSets);
                    polygon.Simplify(tolerance);
                }
            }
            return skeleton;
        }
    }
}
