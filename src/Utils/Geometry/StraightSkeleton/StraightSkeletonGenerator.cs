using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry.StraightSkeleton
{
    /// <summary>
    /// Straight skeleton of a simple polygon without holes by wavefront propagation: every edge
    /// moves inward at unit speed and the polygon's vertices slide along the bisectors. The
    /// propagation steps from event to event: an edge shrinking to nothing (edge event) or a
    /// reflex vertex running into an opposite edge (split event, which cuts the wavefront in two).
    /// A wavefront piece that has shrunk to a point, a line or two vertices ends the run, its
    /// remaining edges becoming ridges. Works in double precision on coordinates relative to the
    /// polygon's corner.
    /// </summary>
    public class StraightSkeletonGenerator
    {
        private struct Vec
        {
            public readonly double X, Y;

            public Vec(double x, double y)
            {
                X = x;
                Y = y;
            }

            public static Vec operator +(Vec a, Vec b) => new Vec(a.X + b.X, a.Y + b.Y);
            public static Vec operator -(Vec a, Vec b) => new Vec(a.X - b.X, a.Y - b.Y);
            public static Vec operator *(Vec a, double d) => new Vec(a.X * d, a.Y * d);
            public static double Dot(Vec a, Vec b) => a.X * b.X + a.Y * b.Y;
            public static double Cross(Vec a, Vec b) => a.X * b.Y - a.Y * b.X;
            public double Length => System.Math.Sqrt(X * X + Y * Y);
        }

        /// <summary>An outline edge: its direction and inward normal on the counter-clockwise outline.</summary>
        private struct EdgeLine
        {
            public Vec Direction;
            public Vec Normal;
        }

        /// <summary>A wavefront vertex between two outline edges, started at a skeleton node.</summary>
        private class Vertex
        {
            public Vec Position;
            public Vec Velocity;
            public int EdgePrev;
            public int EdgeNext;
            public int StartNode;
        }

        /// <summary>A skeleton arc between two nodes, bounding the faces of one or two edges.</summary>
        private struct Arc
        {
            public int From, To, Edge1, Edge2;
        }

        private readonly List<Vec> _nodes = new List<Vec>();
        private readonly List<int> _parent = new List<int>();
        private readonly List<Arc> _arcs = new List<Arc>();
        private EdgeLine[] _edges;
        private double _eps;
        private int _budget;

        /// <summary>
        /// Skeleton of the outline (either orientation; repeated nodes and spikes are dropped first,
        /// so faces follow the remaining nodes), or null when the outline is degenerate or the
        /// propagation fails.
        /// </summary>
        public StraightSkeleton Generate(List<Vector2> nodes)
        {
            _nodes.Clear();
            _parent.Clear();
            _arcs.Clear();
            if (nodes == null || nodes.Count < 3) return null;

            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (var p in nodes)
            {
                minX = System.Math.Min(minX, p.x);
                minY = System.Math.Min(minY, p.y);
                maxX = System.Math.Max(maxX, p.x);
                maxY = System.Math.Max(maxY, p.y);
            }
            double scale = System.Math.Max(maxX - minX, maxY - minY);
            if (!(scale > 0) || double.IsInfinity(scale)) return null;
            _eps = scale * 1e-5;

            var points = new List<Vec>();
            foreach (var p in nodes) points.Add(new Vec(p.x - minX, p.y - minY));
            Clean(points);
            int n = points.Count;
            if (n < 3) return null;

            double area2 = 0;
            for (int i = 0; i < n; i++) area2 += Vec.Cross(points[i], points[(i + 1) % n]);
            if (System.Math.Abs(area2) < _eps * scale) return null;
            bool counterClockwise = area2 > 0;

            foreach (var p in points) AddNode(p);

            // Edge i joins node i and node i + 1; the wavefront runs counter-clockwise, so a
            // clockwise outline is walked backwards.
            _edges = new EdgeLine[n];
            for (int i = 0; i < n; i++)
            {
                var from = counterClockwise ? points[i] : points[(i + 1) % n];
                var to = counterClockwise ? points[(i + 1) % n] : points[i];
                var d = to - from;
                d = d * (1.0 / d.Length);
                _edges[i] = new EdgeLine { Direction = d, Normal = new Vec(-d.Y, d.X) };
            }

            var wavefront = new List<Vertex>(n);
            for (int k = 0; k < n; k++)
            {
                int node = counterClockwise ? k : n - 1 - k;
                int prevEdge = counterClockwise ? (node - 1 + n) % n : node;
                int nextEdge = counterClockwise ? node : (node - 1 + n) % n;
                wavefront.Add(NewVertex(points[node], node, prevEdge, nextEdge));
            }

            _budget = 50 * n + 200;
            var pending = new Stack<List<Vertex>>();
            pending.Push(wavefront);
            while (pending.Count > 0)
            {
                if (!Propagate(pending.Pop(), pending)) return null;
            }

            var faces = new List<List<Vector2>>(n);
            for (int e = 0; e < n; e++)
            {
                var face = BuildFace(e, n, minX, minY);
                if (face == null) return null;
                faces.Add(face);
            }
            return new StraightSkeleton(faces);
        }

        /// <summary>
        /// Drops repeated nodes and spikes (a node where the outline turns straight back). A node
        /// on a straight line stays: it moves straight inward, splitting its line's face in two.
        /// </summary>
        private void Clean(List<Vec> points)
        {
            bool changed = true;
            while (changed && points.Count >= 3)
            {
                changed = false;
                for (int i = 0; i < points.Count && points.Count >= 3; i++)
                {
                    var prev = points[(i - 1 + points.Count) % points.Count];
                    var cur = points[i];
                    var next = points[(i + 1) % points.Count];
                    var a = cur - prev;
                    var b = next - cur;
                    if (a.Length < _eps || b.Length < _eps ||
                        (System.Math.Abs(Vec.Cross(a, b)) < 1e-9 * a.Length * b.Length && Vec.Dot(a, b) < 0))
                    {
                        points.RemoveAt(i);
                        changed = true;
                        i--;
                    }
                }
            }
        }

        /// <summary>Runs one wavefront piece to its end; new pieces from splits go to pending.</summary>
        private bool Propagate(List<Vertex> wavefront, Stack<List<Vertex>> pending)
        {
            while (true)
            {
                if (--_budget < 0) return false;
                MergeCoincident(wavefront);

                if (wavefront.Count < 3 || System.Math.Abs(SignedArea(wavefront)) < _eps * Perimeter(wavefront))
                {
                    Finish(wavefront);
                    return true;
                }

                int count = wavefront.Count;
                double best = double.MaxValue;
                int splitVertex = -1, splitEdge = -1, collapsing = -1;

                // Edge events: the edge between i and i + 1 shrinks to nothing.
                for (int i = 0; i < count; i++)
                {
                    var p = wavefront[i];
                    var q = wavefront[(i + 1) % count];
                    var dir = _edges[p.EdgeNext].Direction;
                    double rate = Vec.Dot(q.Velocity - p.Velocity, dir);
                    if (rate >= -1e-12) continue;
                    double dt = System.Math.Max(0, -Vec.Dot(q.Position - p.Position, dir) / rate);
                    if (dt < best)
                    {
                        best = dt;
                        collapsing = i;
                    }
                }

                // Split events: a reflex vertex reaches the inside of a non-adjacent edge.
                for (int i = 0; i < count; i++)
                {
                    var v = wavefront[i];
                    if (Vec.Cross(_edges[v.EdgePrev].Direction, _edges[v.EdgeNext].Direction) > -1e-9) continue;
                    for (int j = 0; j < count; j++)
                    {
                        var x = wavefront[j];
                        var y = wavefront[(j + 1) % count];
                        if (x == v || y == v) continue;
                        int edge = x.EdgeNext;
                        if (edge == v.EdgePrev || edge == v.EdgeNext) continue;
                        var normal = _edges[edge].Normal;
                        double distance = Vec.Dot(v.Position - x.Position, normal);
                        double approach = 1 - Vec.Dot(v.Velocity, normal);
                        if (distance < -_eps || approach <= 1e-12) continue;
                        double dt = System.Math.Max(0, distance / approach);
                        if (dt >= best) continue;

                        var dir = _edges[edge].Direction;
                        var hit = v.Position + v.Velocity * dt;
                        var start = x.Position + x.Velocity * dt;
                        var end = y.Position + y.Velocity * dt;
                        double along = Vec.Dot(hit - start, dir);
                        if (along < -_eps || along > Vec.Dot(end - start, dir) + _eps) continue;
                        best = dt;
                        splitVertex = i;
                        splitEdge = j;
                        collapsing = -1;
                    }
                }

                if (best == double.MaxValue) return false;
                foreach (var v in wavefront) v.Position = v.Position + v.Velocity * best;
                if (splitVertex >= 0)
                {
                    Split(wavefront, splitVertex, splitEdge, pending);
                    return true;
                }

                // The collapsed edge's ends are merged even if rounding left them apart.
                Merge(wavefront, collapsing);
            }
        }

        /// <summary>
        /// Vertex v has hit the wavefront edge from x (index edgeIndex) to y: v ends at a new node
        /// and the wavefront splits into v→y…(before v) and v→(after v)…x.
        /// </summary>
        private void Split(List<Vertex> wavefront, int vertexIndex, int edgeIndex, Stack<List<Vertex>> pending)
        {
            int count = wavefront.Count;
            var v = wavefront[vertexIndex];
            var x = wavefront[edgeIndex];
            int edge = x.EdgeNext;
            int node = EndVertex(v);

            var first = new List<Vertex> { NewVertex(v.Position, node, v.EdgePrev, edge) };
            for (int k = (edgeIndex + 1) % count; k != vertexIndex; k = (k + 1) % count) first.Add(wavefront[k]);

            var second = new List<Vertex> { NewVertex(v.Position, node, edge, v.EdgeNext) };
            for (int k = (vertexIndex + 1) % count; k != (edgeIndex + 1) % count; k = (k + 1) % count) second.Add(wavefront[k]);

            pending.Push(first);
            pending.Push(second);
        }

        /// <summary>Merges neighbouring vertices that have met (their edge has collapsed).</summary>
        private void MergeCoincident(List<Vertex> wavefront)
        {
            bool merged = true;
            while (merged && wavefront.Count >= 2)
            {
                merged = false;
                for (int i = 0; i < wavefront.Count; i++)
                {
                    var p = wavefront[i];
                    var q = wavefront[(i + 1) % wavefront.Count];
                    if ((q.Position - p.Position).Length >= _eps) continue;
                    Merge(wavefront, i);
                    merged = true;
                    break;
                }
            }
        }

        /// <summary>Replaces vertex i and the next one by one vertex at their midpoint.</summary>
        private void Merge(List<Vertex> wavefront, int i)
        {
            int j = (i + 1) % wavefront.Count;
            var p = wavefront[i];
            var q = wavefront[j];
            var at = (p.Position + q.Position) * 0.5;
            int node = Close(_nodes[Find(p.StartNode)], at) ? p.StartNode
                : Close(_nodes[Find(q.StartNode)], at) ? q.StartNode : AddNode(at);
            AddArc(p.StartNode, node, p.EdgePrev, p.EdgeNext);
            AddArc(q.StartNode, node, q.EdgePrev, q.EdgeNext);
            var m = NewVertex(at, node, p.EdgePrev, q.EdgeNext);
            if (wavefront.Count == 2)
            {
                wavefront.Clear();
                wavefront.Add(m);
                return;
            }
            wavefront[i] = m;
            wavefront.RemoveAt(j);
        }

        /// <summary>Ends every vertex where it stands; the remaining wavefront edges become ridges.</summary>
        private void Finish(List<Vertex> wavefront)
        {
            var ends = new int[wavefront.Count];
            for (int i = 0; i < wavefront.Count; i++) ends[i] = EndVertex(wavefront[i]);
            if (wavefront.Count < 2) return;
            for (int i = 0; i < wavefront.Count; i++)
                AddArc(ends[i], ends[(i + 1) % wavefront.Count], wavefront[i].EdgeNext, -1);
        }

        private int EndVertex(Vertex v)
        {
            int node = Close(_nodes[Find(v.StartNode)], v.Position) ? v.StartNode : AddNode(v.Position);
            AddArc(v.StartNode, node, v.EdgePrev, v.EdgeNext);
            return node;
        }

        private Vertex NewVertex(Vec position, int node, int edgePrev, int edgeNext)
        {
            // The vertex stays on both edges' moving lines: velocity · normal = 1 for each.
            var n1 = _edges[edgePrev].Normal;
            var n2 = _edges[edgeNext].Normal;
            double det = Vec.Cross(n1, n2);
            Vec velocity;
            if (System.Math.Abs(det) < 1e-9)
                velocity = Vec.Dot(n1, n2) > 0 ? n1 : new Vec(0, 0);
            else
                velocity = new Vec((n2.Y - n1.Y) / det, (n1.X - n2.X) / det);
            return new Vertex { Position = position, Velocity = velocity, EdgePrev = edgePrev, EdgeNext = edgeNext, StartNode = node };
        }

        private int AddNode(Vec position)
        {
            _nodes.Add(position);
            _parent.Add(_parent.Count);
            return _nodes.Count - 1;
        }

        private void AddArc(int from, int to, int edge1, int edge2)
        {
            int a = Find(from), b = Find(to);
            if (a == b) return;
            if (Close(_nodes[a], _nodes[b]))
            {
                _parent[b] = a;
                return;
            }
            _arcs.Add(new Arc { From = from, To = to, Edge1 = edge1, Edge2 = edge2 });
        }

        private int Find(int node)
        {
            while (_parent[node] != node)
            {
                _parent[node] = _parent[_parent[node]];
                node = _parent[node];
            }
            return node;
        }

        private bool Close(Vec a, Vec b) => (a - b).Length < _eps;

        /// <summary>
        /// Face of edge e: its two nodes, then the arcs bounding the face walked from node e + 1
        /// back to node e.
        /// </summary>
        private List<Vector2> BuildFace(int e, int n, double offsetX, double offsetY)
        {
            var arcs = new List<Arc>();
            foreach (var arc in _arcs)
                if (arc.Edge1 == e || arc.Edge2 == e) arcs.Add(arc);

            int target = Find(e);
            int current = Find((e + 1) % n);
            var face = new List<Vector2> { ToVector2(_nodes[e], offsetX, offsetY), ToVector2(_nodes[(e + 1) % n], offsetX, offsetY) };
            var used = new bool[arcs.Count];
            while (current != target)
            {
                int next = -1;
                for (int i = 0; i < arcs.Count && next < 0; i++)
                {
                    if (used[i]) continue;
                    int a = Find(arcs[i].From), b = Find(arcs[i].To);
                    if (a == current) next = b;
                    else if (b == current) next = a;
                    if (next >= 0) used[i] = true;
                }
                if (next < 0) return null;
                current = next;
                if (current != target) face.Add(ToVector2(_nodes[current], offsetX, offsetY));
            }
            return face;
        }

        private static Vector2 ToVector2(Vec v, double offsetX, double offsetY) => new Vector2((float)(v.X + offsetX), (float)(v.Y + offsetY));

        private static double SignedArea(List<Vertex> wavefront)
        {
            double sum = 0;
            var origin = wavefront[0].Position;
            for (int i = 1; i < wavefront.Count - 1; i++)
                sum += Vec.Cross(wavefront[i].Position - origin, wavefront[i + 1].Position - origin);
            return sum * 0.5;
        }

        private static double Perimeter(List<Vertex> wavefront)
        {
            double sum = 0;
            for (int i = 0; i < wavefront.Count; i++)
                sum += (wavefront[(i + 1) % wavefront.Count].Position - wavefront[i].Position).Length;
            return sum;
        }
    }
}
