/*
 * Represents a 2D polygon with optional hole polygons, and offers area, containment, intersection,
 * edge queries, random sampling, triangulation and conversion to OSM geometry. Orientation,
 * rectangle flag and area are computed eagerly by Refresh, while the bounding box, centroid and
 * hole-adjusted area are cached lazily and cleared by Refresh. Any code that changes Nodes in
 * place must call Refresh afterwards so these values match the new shape. Intersection queries
 * reuse one PathClipper per instance, and triangulation feeds the outer ring and hole rings to
 * LibTessDotNet to build a mesh in the XZ plane.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Utils.Clipper;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.LibTessDotNet;
using MapOperator.Runtime.Utils.Mesh;
using MapOperator.Packages.ClipperLib;
using MapOperator.Packages.LibTessDotNet;
using Pathfinding.Util;
using RBush;
using Random = UnityEngine.Random;

namespace MapOperator.Runtime.Utils.Geometry
{
    public partial class Polygon : IBoundingBoxUser, ISpatialData
    {
        public List<Vector2> Nodes { get; private set; }
        public Polygon[] Holes { get; set; }
        public Orientation Orientation { get; private set; }
        public bool IsRectangle { get; private set; }
        public float Surface { get; private set; }

        private Rect _aabb;
        private Vector2 _center;
        /// <summary>
        /// Null means not yet computed; Refresh resets it so the next read recomputes it.
        /// </summary>
        private float? _surfaceWithoutHoles;

        public bool HaveHoles => Holes != null && Holes.Length != 0;
        public float SurfaceWithoutHoles
        {
            get
            {
                // Computed on first read, e.g. Surface 100 with holes of 10 and 5 gives 85.
                if (!_surfaceWithoutHoles.HasValue)
                {
                    if (Holes.IsNullOrEmpty())
                        _surfaceWithoutHoles = Surface;
                    else
                        _surfaceWithoutHoles = Surface - Holes.Sum(h => h.Surface);
                }
                return _surfaceWithoutHoles.Value;
            }
        }

        public Polygon(List<Vector2> nodes, Polygon[] holes = null)
        {
            Nodes = nodes;
            Holes = holes;
            // Computes orientation, rectangle flag and area, and clears the lazy caches before
            // first use.
            Refresh();
        }

        private Rect GetBounds()
        {
            // Rect.zero marks the box as not computed; Refresh sets it back to zero.
            if (_aabb == Rect.zero)
                _aabb = GeometryUtility.GetRect(Nodes);
            return _aabb;
        }

        public Vector2 GetCenter()
        {
            // Vector2.zero marks the centroid as not computed; Refresh sets it back to zero.
            if (_center == Vector2.zero)
                _center = GeometryUtility.PolygonCentroid2D(Nodes);
            return _center;
        }

        /// <summary>
        /// Shared by IntersectionSize and AreIntersecting on this instance, and cleared at the
        /// start of each call, so two calls on one polygon must not run at the same time.
        /// </summary>
        private readonly PathClipper _pathClipper = new PathClipper();
        /// <summary>
        /// Clips the other polygon against this one and adds up the area of every output piece;
        /// returns 0 when clipping reports failure.
        /// </summary>
        public float IntersectionSize(Polygon polygon, bool includeHoles)
        {
            _pathClipper.Clear();
            _pathClipper.AddPolygon(this, PolyType.Clip, includeHoles);
            _pathClipper.AddPolygon(polygon, PolyType.Subject, includeHoles);
            var outPolys = new List<List<Vector2>>();
            float s = 0;
            if (_pathClipper.Clip(ClipType.Intersection, ref outPolys))
            {
                foreach (var x in outPolys)
                {
                    s += GeometryUtility.GetArea(x);
                }
            }

            return s;
        }

        /// <summary>
        /// Returns true as soon as the intersection clip yields any output polygon, so a touching
        /// or overlapping result counts; otherwise false.
        /// </summary>
        public bool AreIntersecting(Polygon polygon, bool includeHoles)
        {
            _pathClipper.Clear();
            _pathClipper.AddPolygon(this, PolyType.Clip, includeHoles);
            _pathClipper.AddPolygon(polygon, PolyType.Subject, includeHoles);
            var outPolys = new List<List<Vector2>>();
            float s = 0;
            if (_pathClipper.Clip(ClipType.Intersection, ref outPolys))
            {
                if (outPolys.Count > 0) return true;

                foreach (var x in outPolys)
                {
                    s += GeometryUtility.GetArea(x);
                }
            }

            return false;
        }

        /// <summary>
        /// Every node of the other polygon must get a result of 1 from ContainsPointInfo; any other
        /// value makes the whole test fail.
        /// </summary>
        public bool Contains(Polygon polygon, bool includeHoles)
        {
            foreach(var n in polygon.Nodes)
            {
                if (ContainsPointInfo(n, includeHoles) != 1) return false;
            }

            return true;
        }

        /// <summary>
        /// True if any rectangle corner lies inside this polygon or any polygon node lies inside
        /// the rectangle, so partial overlap is enough.
        /// </summary>
        public bool Contains(Rect rect)
        {
            foreach (var vec in rect.Corners())
            {
                if (Contains(vec, true)) return true;
            }
            
            foreach (var node in Nodes)
            {
                if (rect.Contains(node)) return true;
            }
            
            return false;
        }
        
        public bool Contains(Vector2 point, bool includeHoles)
        {
            return ContainsPointInfo(point, includeHoles) == 1;
        }

        /// <summary>
        /// Passes the cached bounding box to the point-in-polygon test, and only a result of 1
        /// counts as inside for Contains.
        /// </summary>
        public int ContainsPointInfo(Vector2 point, bool includeHoles)
        {
            if(!includeHoles)
                return GeometryUtility.IsPointInPolygon(Nodes, point, GetBounds());

            int containsResult = GeometryUtility.IsPointInPolygon(Nodes, point, GetBounds());
            // An outside result, or no holes, needs no further checks.
            if (containsResult == 0 || !HaveHoles) return containsResult;

            foreach(var hole in Holes)
            {
                // Each hole is tested with its own holes, so a point inside a hole's hole is not
                // treated as being in that hole.
                if(hole.ContainsPointInfo(point, true) == 1) 
                    return 0;
            }
            return containsResult;
        }

        /// <summary>
        /// Shifts the outer nodes and then every hole recursively, so the shape keeps its holes at
        /// the same offsets.
        /// </summary>
        public void Move(Vector2 displacement)
        {
            GeometryUtility.MovePolygon(Nodes, displacement);
            // Only the hole loop needs holes; Refresh runs either way.
            if (HaveHoles)
            foreach (var hole in Holes) 
                hole.Move(displacement);
            
            Refresh();
        }

        public float GetCircumradius()
        {
            return GeometryUtility.GetCircumradius(AABB);
        }

        public float GetInscribedCircleRadius()
        {
            return GeometryUtility.GetInscribedCircleRadius(Nodes, GetCenter());
        }

        public void ReverseNodes()
        {
            Nodes.Reverse();
        }

        public Segment2 GetLongestEdge()
        {
            return GeometryUtility.GetLongestEdge(Nodes);
        }
        
        public List<Segment2> GetEdges(bool includeHoles = false)
        {
            var buffer = new List<Segment2>();
            GetEdges(buffer, includeHoles);
            return buffer;
        }

        /// <summary>
        /// Appends to the buffer without clearing it; each hole adds its own edges and, through
        /// GetEdges(true), those of its nested holes.
        /// </summary>
        public void GetEdges(List<Segment2> buffer, bool includeHoles = false)
        {
            buffer.AddRange(GetEdges(Nodes));
            if (!includeHoles || Holes == null) return;

            foreach(var hole in Holes)
            {
                buffer.AddRange(hole.GetEdges(true));
            }
        }

        /// <summary>
        /// Only the outermost call may clear the buffer; the recursive hole calls pass false so
        /// their segments are added after the outer ones.
        /// </summary>
        public void GetEdgesIn(List<Segment2> buffer, Rect rect, bool includeHoles = false, bool clearBuffer = true)
        {
            if (clearBuffer) buffer.ClearFast();
            Nodes.GetSegmentsIn(buffer, rect);
            if (!includeHoles || Holes == null) return;

            foreach (var hole in Holes)
            {
                hole.GetEdgesIn(buffer, rect, true, false);
            }
        }
        
        private Segment2[] GetEdges(IList<Vector2> nodes) => nodes.GetSegments();

        public Segment2 GetNearestEdge(Vector2 point)
        {
            // Finds the node closest to the point and returns the edge from that node to the next
            // one, wrapping from the last node back to the first.
            int i = Nodes.NearestPointIndex(point);
            return new Segment2(Nodes[i], Nodes.GetLooped(i + 1));
        }
        
        public Vector2 GetRandomPointInsideUsingTriangulation(Unity.Mathematics.Random random)
        {
            var mesh = GetMeshDraft();
            // Returns Vector2.zero when triangulation gives no triangle.
            if(mesh.triangles.Count < 3) 
                return Vector2.zero;
            
            // Picks a triangle by index with equal chance per triangle, not by area, then samples
            // one point inside it.
            int triIndex = random.NextInt(0, mesh.triangles.Count / 3);
            // Mesh vertices lie in the XZ plane, so X and Z map back to the polygon's 2D
            // coordinates.
            var a = mesh.vertices[mesh.triangles[triIndex * 3]].ToVector2XZ();
            var b = mesh.vertices[mesh.triangles[triIndex * 3 + 1]].ToVector2XZ();
            var c = mesh.vertices[mesh.triangles[triIndex * 3 + 2]].ToVector2XZ();

            return GeometryUtility.GetRandomPointsInTriangle(a, b, c, 1, random).FirstOrDefault();
        }

        public Vector2 GetRandomPointInside(Unity.Mathematics.Random random, int numberOfTries = 100)
        {
            int tries = 0;
            // The pre-increment gives numberOfTries - 1 attempts, e.g. 99 for the default of 100.
            while (++tries < numberOfTries)
            {
                var ranNode = Nodes.GetRandom(ref random);
                var nextNode = Nodes.GetRandom(ref random);
                // Samples a point on a chord between two random nodes and keeps it only if it lies
                // inside the outer ring and outside every hole.
                var vec = Vector2.Lerp(ranNode, nextNode, random.NextFloat());
                if(Contains(vec, true)) return vec;
            }
            // Falls back to the centroid when no attempt succeeds.
            return GetCenter();
        }

        /// <summary>
        /// Triangulates the outer ring and holes into a mesh in the XZ plane, with missing UVs in
        /// channels 0 to 2 filled with zero.
        /// </summary>
        public MeshDraft GetMeshDraft()
        {
            var tessellator = new Tessellator();
            
            tessellator.AddContour(Nodes);
            if(HaveHoles)
                foreach(var hole in Holes) tessellator.AddContour(hole.Nodes);
            
            // Even-odd winding turns every hole contour into a gap whatever its orientation; a
            // polygon size of 3 means triangles only.
            tessellator.Tessellate(WindingRule.EvenOdd, ElementType.Polygons, 3, null, Vector3.back);
            
            var mesh = tessellator.ToMeshDraftXZ();
            mesh.FillMissingUvPoints(0, Vector2.zero);
            mesh.FillMissingUvPoints(1, Vector2.zero);
            mesh.FillMissingUvPoints(2, Vector2.zero);
            
            return mesh;
        }

        public OsmPolygon AsOmsPolygon(IPositionMapper mapper)
        {
            var omsPoly = new OsmPolygon()
            {
                Polygon = new OsmGeometry()
                {
                    Points = Nodes.ToGeoMetersCoordinates(mapper)
                }
            };
            
            if (HaveHoles)
            {
                // Holes are converted in the same order, so each index matches Holes.
                omsPoly.Holes = new OsmGeometry[Holes.Length];
                for (int i = 0; i < Holes.Length; i++)
                {
                    omsPoly.Holes[i] = new OsmGeometry()
                    {
                        Points = Holes[i].Nodes.ToGeoMetersCoordinates(mapper)
                    };
                }
            }
            
            return omsPoly;
        }
        
        public void Simplify(float tolerance, bool highestQuality = true)
        {
            Nodes = Nodes.Simplify(tolerance, highestQuality);
        }

        /// <summary>
        /// Clears the centroid, bounding box and hole-adjusted area caches, and recomputes
        /// orientation, rectangle flag and area from the current Nodes.
        /// </summary>
        public void Refresh()
        {
            _center = Vector2.zero;
            _aabb = Rect.zero;
            Orientation = GeometryUtility.GetOrientation(Nodes);
            IsRectangle = GeometryUtility.IsRectangle(Nodes);
            Surface = GeometryUtility.GetArea(Nodes);
            _surfaceWithoutHoles = null;
        }
    }
}
