/*
 * Extrudes a polygon's outline into vertical walls from y 0 up to a given height. Each edge
 * becomes its own quad with four unshared vertices, so every wall gets UVs from 0 to 1 on channel
 * 0 and in world units on channel 2; channel 1 is filled afterwards. The WallSide value picks
 * whether quads face out of the ring, into it, or both ways.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.MeshConstructors.Interfaces;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings {
    public class WallConstructor : IMeshDraftConstructor {
        readonly float _height;

        /// <summary>
        /// There is one draft per instance, built by ConstructAsync and returned directly; an
        /// invalid polygon gets it back empty.
        /// </summary>
        readonly MeshDraft _meshDraft;

        readonly Polygon _polygon;

        /// <summary>
        /// The side is read in the capacity sizing and for every edge in CreateWalls.
        /// </summary>
        readonly WallSide _wallSide;

        public WallConstructor(Polygon polygon, float height, WallSide wallSide) {
            _polygon = polygon;
            _height = height;
            _wallSide = wallSide;
            _meshDraft = new MeshDraft();
        }

        public async Task<MeshDraft> ConstructAsync(CancellationToken token) {
            // Outlines with fewer than three nodes enclose no area and yield the empty draft.
            if (!IsValid()) return _meshDraft;

            SetMeshCapacities();

            await CreateWalls();
            // CreateWalls never sets channel 1, so this fill supplies it for every wall vertex.
            _meshDraft.FillMissingUvPoints(1);

            token.ThrowIfCancellationRequested();
            return _meshDraft;
        }

        void SetMeshCapacities() {
            _meshDraft.vertices = new List<Vector3>(_polygon.Nodes.Count * 2);
            
            // There are six indices per edge for one side and twelve when both sides are added, so
            // eight nodes give a capacity of 48 or 96.
            if( _wallSide == WallSide.TwoSided)
                _meshDraft.triangles.Capacity = 12 * _polygon.Nodes.Count;
            else
                _meshDraft.triangles.Capacity = 6 * _polygon.Nodes.Count;
        }

        Task CreateWalls() {
            
            foreach (var segment in _polygon.GetEdges(reverse: false)) {

                // The vertex order per edge is bottom a, top a, bottom b, top b, which the indices
                // below use, counted back from the end, as triangles (0,1,2) and (1,3,2).
                var point1XZ = segment.a.ToVector3XZ();
                var point2XZ = segment.b.ToVector3XZ();

                _meshDraft.vertices.Add(point1XZ);
                _meshDraft.uv0.Add(new Vector2(0, 0));
                _meshDraft.uv2.Add(new Vector2(0, 0));

                _meshDraft.vertices.Add(point1XZ.SetY(_height));
                _meshDraft.uv0.Add(new Vector2(0, 1));
                _meshDraft.uv2.Add(new Vector2(0, _height));

                _meshDraft.vertices.Add(point2XZ);
                _meshDraft.uv0.Add(new Vector2(1, 0));
                // Channel 2 is in world units: an edge 6 long on a wall 10 high gets corners
                // (0,0), (0,10), (6,0) and (6,10).
                _meshDraft.uv2.Add(new Vector2(segment.Length, 0));

                _meshDraft.vertices.Add(point2XZ.SetY(_height));
                _meshDraft.uv0.Add(new Vector2(1, 1));
                _meshDraft.uv2.Add(new Vector2(segment.Length, _height));

                var wallTriangles = new[] {
                    _meshDraft.vertices.Count - 4,
                    _meshDraft.vertices.Count - 3,
                    _meshDraft.vertices.Count - 2,

                    _meshDraft.vertices.Count - 3,
                    _meshDraft.vertices.Count - 1,
                    _meshDraft.vertices.Count - 2
                };
                
                // Reversing the six indices flips both triangles' winding. As built, the quads face
                // the right of the edge, into a clockwise ring: so the side is set by the orientation.
                // Two-sided walls add the quad once more, facing the other way.
                if ((_wallSide == WallSide.Inside) != (_polygon.Orientation == Orientation.Clockwise))
                    System.Array.Reverse(wallTriangles);
                
                _meshDraft.triangles.AddRange(wallTriangles);
                // The first copy of a two-sided wall follows the Outside rule, since only Inside
                // flips it above; the mirrored copy then covers the other face.
                if (_wallSide == WallSide.TwoSided) {
                    System.Array.Reverse(wallTriangles);
                    _meshDraft.triangles.AddRange(wallTriangles);
                }
            }

            // All of the work is synchronous; the completed task only lets ConstructAsync await
            // it.
            return Task.CompletedTask;
        }

        Task FillVertices() {
            var prevNode = _polygon.Nodes[_polygon.Nodes.Count - 1];

            for (var i = 0; i < _polygon.Nodes.Count; i++) {
                AddColumn(_polygon.Nodes[i].ToVector3XZ(), i, prevNode.ToVector3XZ());
                prevNode = _polygon.Nodes[i];
            }

            //if poligon has odd number of edges - do additional column and use it in triangulation
            if (_polygon.Nodes.Count % 2 != 0) AddColumn(_polygon.Nodes[0].ToVector3XZ(), _polygon.Nodes.Count, prevNode.ToVector3XZ());

            return Task.CompletedTask;
        }

        void AddColumn(Vector3 position, int index, Vector3 prevPosition) {
            var wallCornerLength = Vector3.Distance(prevPosition, position);

            _meshDraft.vertices.Add(position);
            _meshDraft.vertices.Add(new Vector3(position.x, _height, position.z));

            AddColumnUV(index, wallCornerLength);
        }

        void AddColumnUV(int index, float wallLength) {
            if (index % 2 == 0) {
                _meshDraft.uv0.Add(new Vector2(0, 0));
                _meshDraft.uv0.Add(new Vector2(0, 1));

                _meshDraft.uv2.Add(new Vector2(0f, 0f));
                _meshDraft.uv2.Add(new Vector2(0f, _height));
            } else {
                _meshDraft.uv0.Add(new Vector2(1, 0));
                _meshDraft.uv0.Add(new Vector2(1, 1));

                _meshDraft.uv2.Add(new Vector2(wallLength, 0f));
                _meshDraft.uv2.Add(new Vector2(wallLength, _height));
            }
        }

        Task FillTriangles() {
            for (var i = 0; i < _polygon.Nodes.Count; i++) {
                if (_wallSide == WallSide.Outside || _wallSide == WallSide.TwoSided) AddOutsideWallTriangles(i);
                if (_wallSide == WallSide.Inside || _wallSide == WallSide.TwoSided) AddInsideWallTriangles(i);
            }

            return Task.CompletedTask;
        }

        void AddOutsideWallTriangles(int i) {
            var firstVertexIndex = _polygon.Nodes.Count % 2 == 0 && i == _polygon.Nodes.Count - 1 ? 0 : (i + 1) * 2;

            _meshDraft.triangles.Add(i * 2);
            _meshDraft.triangles.Add(i * 2 + 1);
            _meshDraft.triangles.Add(firstVertexIndex);

            _meshDraft.triangles.Add(firstVertexIndex);
            _meshDraft.triangles.Add(i * 2 + 1);
            _meshDraft.triangles.Add(firstVertexIndex + 1);
        }

        void AddInsideWallTriangles(int i) {
            var firstVertexIndex = _polygon.Nodes.Count % 2 == 0 && i == _polygon.Nodes.Count - 1 ? 0 : (i + 1) * 2;

            _meshDraft.triangles.Add(i * 2);
            _meshDraft.triangles.Add(firstVertexIndex);
            _meshDraft.triangles.Add(i * 2 + 1);

            _meshDraft.triangles.Add(i * 2 + 1);
            _meshDraft.triangles.Add(firstVertexIndex);
            _meshDraft.triangles.Add(firstVertexIndex + 1);
        }

        /// <summary>
        /// A null node list counts as invalid instead of throwing.
        /// </summary>
        bool IsValid() {
            if (_polygon.Nodes == null || _polygon.Nodes.Count <= 2) return false;

            return true;
        }
    }
}
