// Stand-in for the Triangle.NET library (TriangleNet.Geometry, .Meshing, .Meshing.Algorithm, .Topology): constrained triangulation of contours, refined to a maximum triangle area.
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;

namespace TriangleNet
{
    /// <summary>
    /// A triangulation: every vertex has ID == its index in Vertices; triangles are counter-clockwise.
    /// </summary>
    public class Mesh
    {
        internal Mesh(List<Vertex> vertices, List<Triangle> triangles)
        {
            Vertices = vertices;
            Triangles = triangles;
        }

        public ICollection<Vertex> Vertices { get; }
        public ICollection<Triangle> Triangles { get; }
    }
}

namespace TriangleNet.Topology
{
    public class Triangle
    {
        private readonly Vertex[] _vertices;

        internal Triangle(Vertex a, Vertex b, Vertex c)
        {
            _vertices = new[] { a, b, c };
        }

        /// <summary>Corner 0, 1 or 2, in counter-clockwise order.</summary>
        public Vertex GetVertex(int index)
        {
            return _vertices[index];
        }
    }
}

namespace TriangleNet.Meshing
{
    /// <summary>The algorithm that builds the first triangulation; here all of them share the one in Polygon.Triangulate.</summary>
    public interface ITriangulator
    {
    }

    public class ConstraintOptions
    {
        /// <summary>Kept for the caller; the result is the constrained Delaunay triangulation.</summary>
        public bool ConformingDelaunay { get; set; }
        /// <summary>0: segments may be split; 1: not those on the mesh boundary; 2: none.</summary>
        public int SegmentSplitting { get; set; }
    }

    public class QualityOptions
    {
        /// <summary>Triangles larger than this are split (0 or less: no limit).</summary>
        public double MaximumArea { get; set; }
        /// <summary>Kept for the caller; not enforced (longest-edge splits with Delaunay flips keep the input's angles).</summary>
        public double MinimumAngle { get; set; }
    }
}

namespace TriangleNet.Meshing.Algorithm
{
    public class Dwyer : ITriangulator
    {
    }

    public class Incremental : ITriangulator
    {
    }

    public class SweepLine : ITriangulator
    {
    }
}

namespace TriangleNet.Geometry
{
    public class Vertex
    {
        public Vertex(double x, double y, int mark)
        {
            X = x;
            Y = y;
            Label = mark;
        }

        public int ID { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        /// <summary>The boundary marker.</summary>
        public int Label { get; set; }
    }

    /// <summary>A closed ring of vertices (the last joins the first).</summary>
    public class Contour
    {
        public Contour(IEnumerable<Vertex> points, int marker)
        {
            Points = new List<Vertex>(points);
            Marker = marker;
        }

        public List<Vertex> Points { get; }
        public int Marker { get; }
    }

    /// <summary>
    /// Contours that may nest but not cross. Every contour is a constraint; the area inside the outermost
    /// contours is meshed, except the regions of contours added as holes (islands inside them are meshed again).
    /// </summary>
    public class Polygon
    {
        internal readonly List<Contour> Contours = new List<Contour>();
        internal readonly List<bool> IsHole = new List<bool>();

        public void Add(Contour contour, bool hole = false)
        {
            Contours.Add(contour);
            IsHole.Add(hole);
        }

        public Mesh Triangulate(ConstraintOptions options, QualityOptions quality, ITriangulator triangulator)
        {
            return new Mesher(options ?? new ConstraintOptions(), quality ?? new QualityOptions()).Run(this);
        }
    }

    /// <summary>
    /// Ear clipping of each region (holes bridged into their outer ring), Lawson flips to the constrained
    /// Delaunay triangulation, then longest-edge midpoint splits of triangles above the maximum area.
    /// </summary>
    internal class Mesher
    {
        /// <summary>long's own hash (low ^ high word) collides for every pair of small vertex numbers.</summary>
        private class EdgeComparer : IEqualityComparer<long>
        {
            public static readonly EdgeComparer Instance = new EdgeComparer();
            public bool Equals(long x, long y) => x == y;
            public int GetHashCode(long x) => (int)(x >> 32) * 486187739 ^ (int)x;
        }

        private readonly List<Vertex> _vertices = new List<Vertex>();
        private readonly List<int[]> _triangles = new List<int[]>();
        private readonly Dictionary<long, int> _edgeOwner = new Dictionary<long, int>(EdgeComparer.Instance);
        private readonly HashSet<long> _segments = new HashSet<long>(EdgeComparer.Instance);
        private readonly Stack<long> _flips = new Stack<long>();
        private readonly Queue<int> _refine = new Queue<int>();
        private readonly List<int> _touched = new List<int>();
        private readonly double _maxArea;
        private readonly int _segmentSplitting;

        public Mesher(ConstraintOptions options, QualityOptions quality)
        {
            _maxArea = quality.MaximumArea;
            _segmentSplitting = options.SegmentSplitting;
        }

        private static long Key(int a, int b) => ((long)a << 32) | (uint)b;
        private static long SegmentKey(int a, int b) => a < b ? Key(a, b) : Key(b, a);

        private double Orient(int a, int b, int c)
        {
            Vertex pa = _vertices[a], pb = _vertices[b], pc = _vertices[c];
            return (pb.X - pa.X) * (pc.Y - pa.Y) - (pb.Y - pa.Y) * (pc.X - pa.X);
        }

        private static double Orient(double ax, double ay, double bx, double by, double cx, double cy)
        {
            return (bx - ax) * (cy - ay) - (by - ay) * (cx - ax);
        }

        private static double RingArea(List<Vertex> v, List<int> ring)
        {
            double area = 0;
            for (int i = 0; i < ring.Count; i++)
            {
                Vertex p = v[ring[i]], q = v[ring[(i + 1) % ring.Count]];
                area += p.X * q.Y - q.X * p.Y;
            }
            return area / 2;
        }

        public Mesh Run(Polygon polygon)
        {
            var rings = new List<List<int>>();
            var holes = new List<bool>();
            var areas = new List<double>();
            var index = new Dictionary<(double, double), int>();
            for (int c = 0; c < polygon.Contours.Count; c++)
            {
                var ring = new List<int>();
                foreach (var v in polygon.Contours[c].Points)
                {
                    if (!index.TryGetValue((v.X, v.Y), out var id))
                    {
                        id = _vertices.Count;
                        index.Add((v.X, v.Y), id);
                        _vertices.Add(v);
                    }
                    if (ring.Count == 0 || ring[ring.Count - 1] != id)
                        ring.Add(id);
                }
                while (ring.Count > 1 && ring[0] == ring[ring.Count - 1])
                    ring.RemoveAt(ring.Count - 1);
                var area = ring.Count < 3 ? 0 : RingArea(_vertices, ring);
                if (area == 0)
                    continue;
                if (area < 0)
                    ring.Reverse();
                rings.Add(ring);
                holes.Add(polygon.IsHole[c]);
                areas.Add(Math.Abs(area));
                for (int i = 0; i < ring.Count; i++)
                    _segments.Add(SegmentKey(ring[i], ring[(i + 1) % ring.Count]));
            }

            // Each ring's parent is the smallest larger ring around it.
            var parent = new int[rings.Count];
            for (int i = 0; i < rings.Count; i++)
            {
                parent[i] = -1;
                for (int j = 0; j < rings.Count; j++)
                {
                    if (j != i && areas[j] > areas[i] && (parent[i] < 0 || areas[j] < areas[parent[i]]) && Inside(rings[i], rings[j]))
                        parent[i] = j;
                }
            }

            for (int r = 0; r < rings.Count; r++)
            {
                if (holes[r])
                    continue;
                var ring = new List<int>(rings[r]);
                var children = new List<List<int>>();
                for (int i = 0; i < rings.Count; i++)
                {
                    if (parent[i] == r)
                    {
                        var child = new List<int>(rings[i]);
                        child.Reverse();
                        children.Add(child);
                    }
                }
                children.Sort((p, q) => MaxX(q).CompareTo(MaxX(p)));
                foreach (var child in children)
                    Bridge(ring, child);
                EarClip(ring);
            }

            foreach (var tri in _triangles)
                for (int k = 0; k < 3; k++)
                    _flips.Push(Key(tri[k], tri[(k + 1) % 3]));
            Legalize();

            // Every triangle made or changed so far is queued (Assign queues it).
            if (_maxArea > 0)
            {
                while (_refine.Count > 0)
                {
                    var t = _refine.Dequeue();
                    if (Area(t) > _maxArea)
                        Split(t);
                }
            }

            var triangles = new List<Triangle>(_triangles.Count);
            for (int i = 0; i < _vertices.Count; i++)
                _vertices[i].ID = i;
            foreach (var tri in _triangles)
                triangles.Add(new Triangle(_vertices[tri[0]], _vertices[tri[1]], _vertices[tri[2]]));
            return new Mesh(_vertices, triangles);
        }

        private double MaxX(List<int> ring)
        {
            double max = double.NegativeInfinity;
            foreach (var v in ring)
                max = Math.Max(max, _vertices[v].X);
            return max;
        }

        /// <summary>Whether ring a lies inside ring b, tested at a vertex of a that is not one of b.</summary>
        private bool Inside(List<int> a, List<int> b)
        {
            var own = new HashSet<int>(b);
            foreach (var v in a)
            {
                if (own.Contains(v))
                    continue;
                double x = _vertices[v].X, y = _vertices[v].Y;
                bool inside = false;
                for (int i = 0, j = b.Count - 1; i < b.Count; j = i++)
                {
                    Vertex p = _vertices[b[i]], q = _vertices[b[j]];
                    if ((p.Y > y) != (q.Y > y) && x < (q.X - p.X) * (y - p.Y) / (q.Y - p.Y) + p.X)
                        inside = !inside;
                }
                return inside;
            }
            return false;
        }

        /// <summary>Whether point v lies inside the ring's angle at position k (ring counter-clockwise).</summary>
        private bool LocallyInside(List<int> ring, int k, int v)
        {
            int a = ring[(k + ring.Count - 1) % ring.Count], b = ring[k], c = ring[(k + 1) % ring.Count];
            if (Orient(a, b, c) >= 0)
                return Orient(a, b, v) > 0 && Orient(b, c, v) > 0;
            return Orient(a, b, v) > 0 || Orient(b, c, v) > 0;
        }

        /// <summary>
        /// Joins a clockwise hole into the counter-clockwise ring through a cut from the hole's rightmost
        /// vertex to a ring vertex it sees (ray to +x, then the vertex nearest the ray inside the triangle).
        /// </summary>
        private void Bridge(List<int> ring, List<int> hole)
        {
            int hm = 0;
            for (int i = 1; i < hole.Count; i++)
                if (_vertices[hole[i]].X > _vertices[hole[hm]].X)
                    hm = i;
            int m = hole[hm];
            double mx = _vertices[m].X, my = _vertices[m].Y;

            double bestX = double.PositiveInfinity;
            int pos = -1;
            bool hitVertex = false;
            for (int i = 0; i < ring.Count; i++)
            {
                Vertex p = _vertices[ring[i]], q = _vertices[ring[(i + 1) % ring.Count]];
                if (p.Y == my && p.X >= mx && (p.X < bestX || p.X == bestX && !hitVertex))
                {
                    bestX = p.X;
                    pos = i;
                    hitVertex = true;
                }
                else if ((p.Y < my && q.Y > my || p.Y > my && q.Y < my))
                {
                    var x = p.X + (my - p.Y) * (q.X - p.X) / (q.Y - p.Y);
                    if (x >= mx && x < bestX)
                    {
                        bestX = x;
                        pos = p.X > q.X ? i : (i + 1) % ring.Count;
                        hitVertex = false;
                    }
                }
            }
            if (pos < 0)
                return;

            if (!hitVertex)
            {
                // A ring vertex inside the triangle (hole vertex, ray hit, candidate) hides the candidate:
                // take the one with the smallest angle to the ray instead.
                int candidate = ring[pos];
                double px = _vertices[candidate].X, py = _vertices[candidate].Y;
                double tanMin = double.PositiveInfinity;
                for (int k = 0; k < ring.Count; k++)
                {
                    int v = ring[k];
                    double rx = _vertices[v].X, ry = _vertices[v].Y;
                    if (v == candidate || rx <= mx)
                        continue;
                    double d1 = Orient(mx, my, bestX, my, rx, ry), d2 = Orient(bestX, my, px, py, rx, ry), d3 = Orient(px, py, mx, my, rx, ry);
                    bool inTriangle = !((d1 < 0 || d2 < 0 || d3 < 0) && (d1 > 0 || d2 > 0 || d3 > 0));
                    var tan = Math.Abs(ry - my) / (rx - mx);
                    if (inTriangle && LocallyInside(ring, k, m) && (tan < tanMin || tan == tanMin && rx > _vertices[ring[pos]].X))
                    {
                        tanMin = tan;
                        pos = k;
                    }
                }
            }
            // A vertex already on the ring twice (an earlier cut): use the copy whose angle holds the hole.
            for (int k = 0; k < ring.Count; k++)
            {
                if (ring[k] == ring[pos] && LocallyInside(ring, k, m))
                {
                    pos = k;
                    break;
                }
            }

            var insert = new List<int>();
            for (int i = 0; i <= hole.Count; i++)
                insert.Add(hole[(hm + i) % hole.Count]);
            if (ring[pos] == m)
                insert.RemoveAt(0);
            else
                insert.Add(ring[pos]);
            ring.InsertRange(pos + 1, insert);
        }

        private void EarClip(List<int> ring)
        {
            int n = ring.Count;
            var prev = new int[n];
            var next = new int[n];
            for (int i = 0; i < n; i++)
            {
                prev[i] = (i + n - 1) % n;
                next[i] = (i + 1) % n;
            }
            int remaining = n, cur = 0, stall = 0;
            while (remaining > 3)
            {
                int p = prev[cur], q = next[cur];
                if (stall <= remaining && !IsEar(ring, next, p, cur, q))
                {
                    cur = q;
                    stall++;
                    continue;
                }
                if (stall > remaining)
                {
                    // No ear (degenerate input): clip the most convex corner.
                    int best = cur;
                    for (int i = next[cur]; i != cur; i = next[i])
                        if (Orient(ring[prev[i]], ring[i], ring[next[i]]) > Orient(ring[prev[best]], ring[best], ring[next[best]]))
                            best = i;
                    cur = best;
                    p = prev[cur];
                    q = next[cur];
                }
                AddTriangle(ring[p], ring[cur], ring[q]);
                next[p] = q;
                prev[q] = p;
                remaining--;
                cur = q;
                stall = 0;
            }
            AddTriangle(ring[prev[cur]], ring[cur], ring[next[cur]]);
        }

        private bool IsEar(List<int> ring, int[] next, int p, int c, int q)
        {
            int a = ring[p], b = ring[c], d = ring[q];
            if (Orient(a, b, d) <= 0)
                return false;
            for (int k = next[q]; k != p; k = next[k])
            {
                int v = ring[k];
                if (v != a && v != b && v != d && Orient(a, b, v) >= 0 && Orient(b, d, v) >= 0 && Orient(d, a, v) >= 0)
                    return false;
            }
            return true;
        }

        private double Area(int t)
        {
            var tri = _triangles[t];
            return Orient(tri[0], tri[1], tri[2]) / 2;
        }

        private void AddTriangle(int a, int b, int c)
        {
            var o = Orient(a, b, c);
            var scale = Math.Max(Math.Abs(_vertices[a].X - _vertices[c].X), Math.Abs(_vertices[a].Y - _vertices[c].Y));
            if (o <= 1e-12 * scale * scale)
                return;
            _triangles.Add(null);
            Assign(_triangles.Count - 1, a, b, c);
        }

        private void Assign(int t, int a, int b, int c)
        {
            _triangles[t] = new[] { a, b, c };
            _edgeOwner[Key(a, b)] = t;
            _edgeOwner[Key(b, c)] = t;
            _edgeOwner[Key(c, a)] = t;
            _refine.Enqueue(t);
            _touched.Add(t);
        }

        private void Release(int t)
        {
            var tri = _triangles[t];
            for (int k = 0; k < 3; k++)
            {
                var key = Key(tri[k], tri[(k + 1) % 3]);
                if (_edgeOwner.TryGetValue(key, out var owner) && owner == t)
                    _edgeOwner.Remove(key);
            }
        }

        private static int Third(int[] tri, int a, int b)
        {
            for (int k = 0; k < 3; k++)
                if (tri[k] != a && tri[k] != b)
                    return tri[k];
            return -1;
        }

        private bool InCircle(int a, int b, int c, int d)
        {
            Vertex pd = _vertices[d];
            double adx = _vertices[a].X - pd.X, ady = _vertices[a].Y - pd.Y;
            double bdx = _vertices[b].X - pd.X, bdy = _vertices[b].Y - pd.Y;
            double cdx = _vertices[c].X - pd.X, cdy = _vertices[c].Y - pd.Y;
            double la = adx * adx + ady * ady, lb = bdx * bdx + bdy * bdy, lc = cdx * cdx + cdy * cdy;
            var det = la * (bdx * cdy - cdx * bdy) + lb * (cdx * ady - adx * cdy) + lc * (adx * bdy - bdx * ady);
            return det > 1e-12 * (la + lb + lc) * (la + lb + lc);
        }

        /// <summary>Flips queued edges that are not segments until every edge is locally Delaunay.</summary>
        private void Legalize()
        {
            while (_flips.Count > 0)
            {
                var e = _flips.Pop();
                int a = (int)(e >> 32), b = (int)e;
                if (_segments.Contains(SegmentKey(a, b)) || !_edgeOwner.TryGetValue(Key(a, b), out var t1) || !_edgeOwner.TryGetValue(Key(b, a), out var t2))
                    continue;
                int c = Third(_triangles[t1], a, b), d = Third(_triangles[t2], b, a);
                if (!InCircle(a, b, c, d) || Orient(a, d, c) <= 0 || Orient(d, b, c) <= 0)
                    continue;
                Release(t1);
                Release(t2);
                Assign(t1, a, d, c);
                Assign(t2, d, b, c);
                _flips.Push(Key(a, d));
                _flips.Push(Key(d, b));
                _flips.Push(Key(b, c));
                _flips.Push(Key(c, a));
            }
        }

        /// <summary>
        /// Splits the triangle's longest edge at its midpoint (both sides), or inserts its centroid when that
        /// edge is a segment that may not be split. Then segments seen from a vertex at more than 90 degrees
        /// are split too, so no sliver stays along the boundary (only segments longer than the square root
        /// of the maximum area: this ends the splitting cascade at sharp corners).
        /// </summary>
        private void Split(int t)
        {
            var tri = _triangles[t];
            int k = 0;
            double longest = -1;
            for (int i = 0; i < 3; i++)
            {
                var length = SquaredLength(tri[i], tri[(i + 1) % 3]);
                if (length > longest)
                {
                    longest = length;
                    k = i;
                }
            }
            int a = tri[k], b = tri[(k + 1) % 3], c = tri[(k + 2) % 3];
            _touched.Clear();
            if (!_segments.Contains(SegmentKey(a, b)) || MaySplit(a, b))
            {
                SplitEdge(a, b);
            }
            else
            {
                var g = AddVertex((_vertices[a].X + _vertices[b].X + _vertices[c].X) / 3, (_vertices[a].Y + _vertices[b].Y + _vertices[c].Y) / 3);
                Release(t);
                Assign(t, a, b, g);
                AddTriangle(b, c, g);
                AddTriangle(c, a, g);
                _flips.Push(Key(a, b));
                _flips.Push(Key(b, c));
                _flips.Push(Key(c, a));
                Legalize();
            }

            var pending = new Stack<long>();
            while (true)
            {
                foreach (var touched in _touched)
                    for (int i = 0; i < 3; i++)
                        if (_segments.Contains(SegmentKey(_triangles[touched][i], _triangles[touched][(i + 1) % 3])))
                            pending.Push(Key(_triangles[touched][i], _triangles[touched][(i + 1) % 3]));
                long e;
                do
                {
                    if (pending.Count == 0)
                        return;
                    e = pending.Pop();
                } while (!Encroached((int)(e >> 32), (int)e));
                _touched.Clear();
                SplitEdge((int)(e >> 32), (int)e);
            }
        }

        private double SquaredLength(int a, int b)
        {
            double dx = _vertices[a].X - _vertices[b].X, dy = _vertices[a].Y - _vertices[b].Y;
            return dx * dx + dy * dy;
        }

        private int AddVertex(double x, double y)
        {
            _vertices.Add(new Vertex(x, y, 0));
            return _vertices.Count - 1;
        }

        private bool MaySplit(int a, int b)
        {
            return _segmentSplitting <= 0 || _segmentSplitting == 1 && _edgeOwner.ContainsKey(Key(a, b)) && _edgeOwner.ContainsKey(Key(b, a));
        }

        /// <summary>Whether a-b is a segment that may be split, longer than the square root of the maximum area, seen from a vertex beside it at more than 90 degrees.</summary>
        private bool Encroached(int a, int b)
        {
            if (!_segments.Contains(SegmentKey(a, b)) || !MaySplit(a, b) || SquaredLength(a, b) <= _maxArea)
                return false;
            foreach (var (p, q) in new[] { (a, b), (b, a) })
            {
                if (!_edgeOwner.TryGetValue(Key(p, q), out var t))
                    continue;
                Vertex pr = _vertices[Third(_triangles[t], p, q)], pp = _vertices[p], pq = _vertices[q];
                if ((pp.X - pr.X) * (pq.X - pr.X) + (pp.Y - pr.Y) * (pq.Y - pr.Y) < 0)
                    return true;
            }
            return false;
        }

        /// <summary>Splits edge a-b at its midpoint in the triangles on both sides.</summary>
        private void SplitEdge(int a, int b)
        {
            var m = AddVertex((_vertices[a].X + _vertices[b].X) / 2, (_vertices[a].Y + _vertices[b].Y) / 2);
            if (_segments.Remove(SegmentKey(a, b)))
            {
                _segments.Add(SegmentKey(a, m));
                _segments.Add(SegmentKey(m, b));
            }
            foreach (var (p, q) in new[] { (a, b), (b, a) })
            {
                if (!_edgeOwner.TryGetValue(Key(p, q), out var t))
                    continue;
                var r = Third(_triangles[t], p, q);
                Release(t);
                Assign(t, p, m, r);
                AddTriangle(m, q, r);
                _flips.Push(Key(q, r));
                _flips.Push(Key(r, p));
            }
            Legalize();
        }
    }
}
