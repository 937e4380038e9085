/*
 * Builds a single road mesh from the roads returned by the injected roads graph generator. Each
 * road becomes a strip of quads with one RoadSegment per pair of consecutive points. Each segment
 * starts from the previous segment's end corners, so the strip stays joined, and sharp bends are
 * filled with a fan of smaller quads. Every nav node where more than one road meets then gets a
 * circle sized by its thickest road to cover the junction. Progress climbs toward 0.5 over roads
 * and from 0.5 to 1 over nodes, and the finished mesh is registered as a map object.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    public class RoadMeshGenerator : MapObjectsGenerator
    {
        [GeneratorInject(false)]
        private readonly RoadMeshConfig _config;

        private readonly Transform _roadMeshParent;

        [GeneratorInject(false)]
        private readonly RoadsGraphGenerator _roadsGraphGenerator;

        public RoadMesh RoadMesh { get; private set; }

        protected override bool RunOnMainThread => false;

        public RoadMeshGenerator(MapObjectsHolder mapObjectsHolder)
        {
            _roadMeshParent = mapObjectsHolder.GetParent<RoadMesh>();
        }

        protected override MapObjectsGeneratorConfig GetConfig()
        {
            return _config;
        }

        protected override Task GenerateAsync(CancellationToken token)
        {
            MeshDraft meshDraft = new MeshDraft();

            var roadDatas = _roadsGraphGenerator.GetResult();
            for (var i = 0; i < roadDatas.Count; i++)
            {
                AddRoadMesh(roadDatas[i], meshDraft);

                // The index is read before the road counts as done, so with 4 roads progress goes
                // 0, 0.125, 0.25, 0.375, and the node loop then starts at 0.5.
                Progress = (i / 2f) / roadDatas.Count;

                token.ThrowIfCancellationRequested();
            }

            var nodes = _roadsGraphGenerator.RoadGraph.NavNodes;
            // Count() enumerates the nodes once to get the divisor for progress.
            float size = nodes.Count();
            var index = 0;
            foreach (var node in nodes)
            {
                // Only nodes where two or more roads meet get a junction disc; lone road ends are
                // left as the strip ends.
                if (node.RoadConnections.Count > 1)
                {
                    float thicknessMax = 0;
                    foreach (RoadData roadData in node.RoadConnections)
                    {
                        float thickness = roadData.GetRoadThickness();
                        if (thickness > thicknessMax)
                        {
                            thicknessMax = thickness;
                        }
                    }
                    // Using the largest thickness lets the disc cover the widest road meeting at
                    // the node.
                    meshDraft.Add(MeshDraft.Circle(thicknessMax, _config.SmoothingAngle, (Vector3)node.position, false));
                }

                // The pre-increment makes the last node reach exactly 1: with 10 nodes, node 10
                // gives 0.5 + 10 / 10 / 2 = 1.
                Progress = 0.5f + ++index / size / 2f;

                token.ThrowIfCancellationRequested();
            }

            RoadMesh = new RoadMesh(meshDraft, _roadMeshParent, _config.Material);
            AddMapObject(RoadMesh);

            Progress = 1;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Appends one road's strip to the given draft; a road with fewer than two points adds
        /// nothing.
        /// </summary>
        public void AddRoadMesh(RoadData road, MeshDraft mesh)
        {
            if (road.Positions.Count < 2)
            {
                return;
            }

            // The vector points from the second point back to the first, scaled by thickness, so
            // the corners sit thickness away on each side of the centre line and the strip is
            // twice that wide.
            Vector3 upVector = (road.Positions[0] - road.Positions[1]).normalized * road.GetRoadThickness();

            // Rotating by -90 and +90 degrees about the vertical axis gives the two sideways
            // offsets for the first edge.
            Vector3 cornerDirectionLeft = Quaternion.Euler(0, -90, 0) * upVector;
            Vector3 cornerDirectionRight = Quaternion.Euler(0, 90, 0) * upVector;

            Vector3 leftCorner = road.Positions[0] + cornerDirectionLeft;
            Vector3 rightCorner = road.Positions[0] + cornerDirectionRight;

            var points = road.Positions.ToList();
            // A road that starts and ends at the same node gets its first point appended, so the
            // strip closes back on itself.
            if (road.FromNavNode == road.ToNavNode)
            {
                points.Add(points[0]);
            }

            for (int i = 0; i < points.Count - 1; i++)
            {
                // The condition holds only on the last pass (i = Count - 2), so only the final
                // segment gets null and ends square instead of mitred.
                Vector3? next = points.Count - 2 <= i ? null : points[i + 2];
                var roadSegment = RoadSegment.Create(road, leftCorner, rightCorner, points[i + 1], next, _config);

                mesh.Add(roadSegment.MeshDraft);

                // The segment's end corners become the next start corners, so consecutive quads
                // share an edge; X4 feeds the left corner and X3 the right.
                leftCorner = roadSegment.X4;
                rightCorner = roadSegment.X3;
            }
        }

        /// <summary>
        /// Builds the quads for one stretch from the start edge X1–X2 to Target and reports the end
        /// edge X3–X4 that the next stretch starts from.
        /// </summary>
        public class RoadSegment
        {
            public readonly Vector3? NextPoint;
            public readonly RoadMeshConfig RoadMeshConfig;
            public readonly Vector3 Target;
            private readonly RoadData _roadData;
            public readonly Vector3 X1;

            public readonly Vector3 X2;
            private float _thickness;

            /// <summary>
            /// Private so instances come only from Create, which always runs CreateMesh before
            /// returning.
            /// </summary>
            private RoadSegment(RoadData roadData, Vector3 x1, Vector3 x2, Vector3 target, Vector3? nextPoint, RoadMeshConfig roadMeshConfig)
            {
                _roadData = roadData;
                X1 = x1;
                X2 = x2;
                Target = target;
                NextPoint = nextPoint;
                RoadMeshConfig = roadMeshConfig;

                _thickness = roadData.GetRoadThickness();
            }

            public MeshDraft MeshDraft { get; set; }

            public Vector3 X3 { get; set; }

            public Vector3 X4 { get; set; }

            private void CreateMesh()
            {
                MeshDraft = new MeshDraft();
                // X1 - (X1 - X2) / 2 equals (X1 + X2) / 2, the midpoint of the start edge.
                var startPoint = X1 - (X1 - X2) / 2;
                // Squared lengths avoid a square root: with thickness 2 the limit is 4 / 4 = 1, so
                // a target closer than 1 unit adds no quad. Setting X3 = X2 and X4 = X1 hands the
                // start corners on unchanged.
                if ((startPoint - Target).sqrMagnitude < _thickness * _thickness / 4)
                {
                    X3 = X2;
                    X4 = X1;
                    return;
                }

                // On the final segment the end edge is perpendicular to this segment's own
                // direction.
                if (!NextPoint.HasValue)
                {
                    Vector3 inDirection = (startPoint - Target).normalized;
                    X4 = Target + Quaternion.Euler(0, -90, 0) * inDirection * _thickness;
                    X3 = Target + Quaternion.Euler(0, 90, 0) * inDirection * _thickness;
                    MeshDraft.AddQuad(X1, X2, X3, X4, false);
                    return;
                }

                // Both vectors point backward along the road, so their signed angle about the up
                // axis equals the turn from this segment into the next, and its sign gives the
                // turn side.
                float curveAngle = Vector3.SignedAngle(startPoint - Target, Target - (Vector3)NextPoint, Vector3.up);

                // The end edge is perpendicular to the average of the two directions, mitring the
                // joint; if the road doubles straight back, the sum is zero, and Unity's
                // normalized returns zero, collapsing the edge onto Target.
                Vector3 inPoint = ((startPoint - Target).normalized + (Target - (Vector3)NextPoint).normalized).normalized;
                Vector3 endPoint1 = Quaternion.Euler(0, -90, 0) * inPoint * _thickness;
                Vector3 endPoint2 = Quaternion.Euler(0, 90, 0) * inPoint * _thickness;
                X3 = Target + endPoint2;
                X4 = Target + endPoint1;

                // Bends sharper than the config's smoothing angle are drawn by MakeSmoothCurve
                // instead of one quad, and its last edge replaces the mitred edge.
                if (Mathf.Abs(curveAngle) > RoadMeshConfig.SmoothingAngle)
                {
                    Vector3 x3, x4;
                    // For a negative angle X4 is passed as the outer corner, and for a positive
                    // angle X3 is; the out arguments are swapped to match, so X3 and X4 keep their
                    // sides.
                    if (curveAngle < 0)
                        MakeSmoothCurve(X4, X3, curveAngle, X1 - X2, out x3, out x4);
                    else
                        MakeSmoothCurve(X3, X4, curveAngle, X2 - X1, out x4, out x3);
                    X4 = x4;
                    X3 = x3;
                }
                else
                {
                    MeshDraft.AddQuad(X1, X2, X3, X4, false);
                }
            }

            /// <summary>
            /// Draws the bend as a fan around a pivot near the inner corner: one quad from the
            /// start edge, then a series of quads each turned by an equal share of curveAngle,
            /// returning the final edge. The innerPointDirection argument is not read.
            /// </summary>
            public void MakeSmoothCurve(Vector3 outerPoint, Vector3 innerPoint, float curveAngle,
                Vector3 innerPointDirection, out Vector3 lastInner, out Vector3 lastOuter)
            {
                // The offset is a fifth of the inner-to-outer vector, and the pivot sits that far
                // beyond the inner corner, on the side away from the outer one.
                Vector3 direction = -((innerPoint - outerPoint) / 5);
                Vector3 point = innerPoint - direction;
                Vector3 outerPointDir = outerPoint - point;

                // Rotating both offsets back by half the bend places the fan's first edge half a
                // bend before the mitre edge.
                outerPointDir = Quaternion.Euler(0, -(curveAngle / 2), 0) * outerPointDir;
                direction = Quaternion.Euler(0, -(curveAngle / 2), 0) * direction;

                innerPoint = point + direction;
                outerPoint = point + outerPointDir;

                // Vertex order depends on the turn side because inner and outer swap sides between
                // left and right turns.
                if (curveAngle > 0)
                {
                    MeshDraft.AddQuad(X1, X2, outerPoint, innerPoint, false);
                }
                else
                {
                    MeshDraft.AddQuad(X1, X2, innerPoint, outerPoint, false);
                }

                // Truncation sets the step count: curveAngle 50 with SmoothingAngle 20 gives 2
                // parts of 25 degrees, so the edge turns from -25 to 0 to +25 degrees around the
                // mitre position.
                var parts = Mathf.Abs((int)(curveAngle / RoadMeshConfig.SmoothingAngle));
                float angle = curveAngle / parts;

                float sumAngle = 0f;
                // Each step rotates the original offsets by the running total, so after all parts
                // the edge has turned the full curveAngle.
                for (int i = 0; i < parts; i++)
                {
                    sumAngle += angle;
                    Vector3 newOuter = point + Quaternion.Euler(0, sumAngle, 0) * outerPointDir;
                    Vector3 newInner = point + Quaternion.Euler(0, sumAngle, 0) * direction;
                    if (curveAngle > 0)
                    {
                        MeshDraft.AddQuad(innerPoint, outerPoint, newOuter, newInner, false);
                    }
                    else
                    {
                        MeshDraft.AddQuad(outerPoint, innerPoint, newInner, newOuter, false);
                    }

                    outerPoint = newOuter;
                    innerPoint = newInner;
                }

                // The last edge becomes the segment's X3 and X4, and so the next segment's start
                // edge.
                lastInner = innerPoint;
                lastOuter = outerPoint;
            }

            /// <summary>
            /// Runs CreateMesh, so MeshDraft, X3 and X4 are set on the returned segment.
            /// </summary>
            public static RoadSegment Create(RoadData roadData, Vector3 x1, Vector3 x2, Vector3 target,
                Vector3? nextPoint, RoadMeshConfig roadMeshConfig)
            {
                var segment = new RoadSegment(roadData, x1, x2, target, nextPoint, roadMeshConfig);
                segment.CreateMesh();

                return segment;
            }
        }
    }
}
