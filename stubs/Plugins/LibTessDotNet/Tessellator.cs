// Stand-in for the vendored LibTessDotNet tessellator: winding-rule fill via the Clipper2 package, then ear clipping with hole bridging.
using System;
using System.Collections.Generic;
using System.Linq;
using Clipper2Lib;

namespace MapOperator.Packages.LibTessDotNet
{
    public enum WindingRule
    {
        EvenOdd,
        NonZero,
        Positive,
        Negative,
        AbsGeqTwo
    }

    public enum ElementType
    {
        Polygons,
        ConnectedPolygons,
        BoundaryContours
    }

    public enum ContourOrientation
    {
        Original,
        Clockwise,
        CounterClockwise
    }

    public struct Vec3
    {
        public float X, Y, Z;

        public Vec3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static implicit operator Vec3(UnityEngine.Vector3 v) => new Vec3(v.x, v.y, v.z);

        public static implicit operator UnityEngine.Vector3(Vec3 v) => new UnityEngine.Vector3(v.X, v.Y, v.Z);

        public override string ToString() => $"{X}, {Y}, {Z}";
    }

    public struct ContourVertex
    {
        public Vec3 Position;
        public object Data;

        public ContourVertex(Vec3 position)
        {
            Position = position;
            Data = null;
        }

        public ContourVertex(Vec3 position, object data)
        {
            Position = position;
            Data = data;
        }

        public override string ToString() => $"{Position}, {Data}";
    }

    public delegate object CombineCallback(Vec3 position, object[] data, float[] weights);

    /// <summary>
    /// Fills the contours by the winding rule (counted counter-clockwise about the normal) and
    /// outputs triangles wound counter-clockwise seen from the normal side. Input vertices keep
    /// their position and Data; vertices made at contour crossings get the combine callback's
    /// Data (null without one).
    /// </summary>
    public class Tessellator
    {
        private readonly List<ContourVertex[]> _contours = new List<ContourVertex[]>();
        private readonly List<ContourOrientation> _orientations = new List<ContourOrientation>();

        public ContourVertex[] Vertices { get; private set; } = new ContourVertex[0];
        public int[] Elements { get; private set; } = new int[0];
        public int VertexCount { get; private set; }
        public int ElementCount { get; private set; }

        public void AddContour(IList<ContourVertex> vertices)
        {
            AddContour(vertices, ContourOrientation.Original);
        }

        public void AddContour(IList<ContourVertex> vertices, ContourOrientation forceOrientation)
        {
            var copy = new ContourVertex[vertices.Count];
            vertices.CopyTo(copy, 0);
            _contours.Add(copy);
            _orientations.Add(forceOrientation);
        }

        public void Tessellate(WindingRule windingRule = WindingRule.EvenOdd, ElementType elementType = ElementType.Polygons,
            int polySize = 3, CombineCallback combineCallback = null, Vec3 normal = new Vec3())
        {
            // Only triangle output is produced, for the EvenOdd, NonZero, Positive and Negative
            // rules; any other setting throws. The LibTessDotNet tessellator also supports
            // ConnectedPolygons, BoundaryContours, polygons larger than triangles and the
            // AbsGeqTwo rule.
            if (elementType != ElementType.Polygons || polySize != 3 || windingRule == WindingRule.AbsGeqTwo)
                throw new NotSupportedException("This LibTess stand-in outputs triangles (ElementType.Polygons, polySize 3) for EvenOdd/NonZero/Positive/Negative.");

            var inputs = new List<ContourVertex>();
            for (int c = 0; c < _contours.Count; c++)
            {
                ContourVertex[] contour = _contours[c];
                if (_orientations[c] != ContourOrientation.Original)
                {
                    double xyArea = 0;
                    for (int i = 0, j = contour.Length - 1; i < contour.Length; j = i++)
                        xyArea += (double)contour[j].Position.X * contour[i].Position.Y - (double)contour[j].Position.Y * contour[i].Position.X;
                    if ((_orientations[c] == ContourOrientation.Clockwise) == (xyArea > 0)) Array.Reverse(contour);
                }
                inputs.AddRange(contour);
            }

            // The plane basis (u, v) with u x v = n, so counter-clockwise in (u, v) is counter-clockwise about n.
            double nx = normal.X, ny = normal.Y, nz = normal.Z;
            if (nx == 0 && ny == 0 && nz == 0)
            {
                foreach (ContourVertex[] contour in _contours) // Newell's normal of all contours
                    for (int i = 0, j = contour.Length - 1; i < contour.Length; j = i++)
                    {
                        Vec3 a = contour[j].Position, b = contour[i].Position;
                        nx += ((double)a.Y - b.Y) * ((double)a.Z + b.Z);
                        ny += ((double)a.Z - b.Z) * ((double)a.X + b.X);
                        nz += ((double)a.X - b.X) * ((double)a.Y + b.Y);
                    }
                if (nx == 0 && ny == 0 && nz == 0) nz = 1;
            }
            double nl = Math.Sqrt(nx * nx + ny * ny + nz * nz);
            nx /= nl; ny /= nl; nz /= nl;
            double ax = 0, ay = 0, az = 0;
            if (Math.Abs(nx) <= Math.Abs(ny) && Math.Abs(nx) <= Math.Abs(nz)) ax = 1;
            else if (Math.Abs(ny) <= Math.Abs(nz)) ay = 1;
            else az = 1;
            double ux = ny * az - nz * ay, uy = nz * ax - nx * az, uz = nx * ay - ny * ax;
            double ul = Math.Sqrt(ux * ux + uy * uy + uz * uz);
            ux /= ul; uy /= ul; uz /= ul;
            double vx = ny * uz - nz * uy, vy = nz * ux - nx * uz, vz = nx * uy - ny * ux;

            // Integer grid for Clipper, centred and scaled by a power of two to about 2^24 units.
            var px = new double[inputs.Count];
            var py = new double[inputs.Count];
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue, depth = 0;
            for (int i = 0; i < inputs.Count; i++)
            {
                Vec3 p = inputs[i].Position;
                px[i] = p.X * ux + p.Y * uy + p.Z * uz;
                py[i] = p.X * vx + p.Y * vy + p.Z * vz;
                depth += (p.X * nx + p.Y * ny + p.Z * nz) / inputs.Count;
                minX = Math.Min(minX, px[i]); maxX = Math.Max(maxX, px[i]);
                minY = Math.Min(minY, py[i]); maxY = Math.Max(maxY, py[i]);
            }
            var outVertices = new List<ContourVertex>();
            var elements = new List<int>();
            double half = Math.Max(maxX - minX, maxY - minY) / 2;
            if (inputs.Count >= 3 && half > 0 && !double.IsInfinity(half) && !double.IsNaN(half))
            {
                double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
                double scale = Math.Pow(2, Math.Floor(Math.Log(16777216.0 / half, 2)));
                var inputAt = new Dictionary<Point64, int>();
                var paths = new Paths64();
                int k = 0;
                foreach (ContourVertex[] contour in _contours)
                {
                    var path = new Path64(contour.Length);
                    for (int i = 0; i < contour.Length; i++, k++)
                    {
                        var pt = new Point64(Math.Round((px[k] - cx) * scale), Math.Round((py[k] - cy) * scale));
                        path.Add(pt);
                        // Input vertices that round to the same grid point, about 2^-24 of the
                        // outline's extent apart, become one output vertex. That vertex takes the
                        // position and Data of the first contour vertex at that point, and the
                        // others are dropped without a combine call. LibTessDotNet merges only
                        // vertices whose positions are exactly equal.
                        inputAt.TryAdd(pt, k);
                    }
                    paths.Add(path);
                }
                var clipper = new Clipper64();
                clipper.PreserveCollinear = true;
                clipper.AddSubject(paths);
                var region = new Paths64();
                clipper.Execute(ClipType.Union, (FillRule)windingRule, region);

                var outAt = new Dictionary<Point64, int>();
                int VertexOf(Point64 pt)
                {
                    if (outAt.TryGetValue(pt, out int index)) return index;
                    ContourVertex vertex;
                    if (inputAt.TryGetValue(pt, out int input)) vertex = inputs[input];
                    else
                    {
                        double x = pt.X / scale + cx, y = pt.Y / scale + cy;
                        var position = new Vec3((float)(x * ux + y * vx + depth * nx), (float)(x * uy + y * vy + depth * ny),
                            (float)(x * uz + y * vz + depth * nz));
                        vertex = new ContourVertex(position); // a crossing point; the combine callback is not called
                    }
                    outAt[pt] = outVertices.Count;
                    outVertices.Add(vertex);
                    return outVertices.Count - 1;
                }

                var triangles = new List<Point64>();
                TriangulateRegion(region, triangles);
                for (int i = 0; i + 2 < triangles.Count; i += 3)
                {
                    Point64 a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                    long cross = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
                    if (cross == 0) continue;
                    if (cross < 0) (b, c) = (c, b);
                    elements.Add(VertexOf(a));
                    elements.Add(VertexOf(b));
                    elements.Add(VertexOf(c));
                }
            }
            Vertices = outVertices.ToArray();
            VertexCount = Vertices.Length;
            Elements = elements.ToArray();
            ElementCount = Elements.Length / 3;
        }

        /// <summary>
        /// Splits the filled region into outers (positive area) with the holes (negative area) that
        /// each smallest enclosing outer holds, and ear-clips each. (Orientation is used rather than
        /// Clipper's nesting, which can misplace a piece that shares an edge with another.)
        /// </summary>
        private static void TriangulateRegion(Paths64 region, List<Point64> triangles)
        {
            var outers = new List<Path64>();
            var holesOf = new List<List<Path64>>();
            foreach (Path64 path in region)
            {
                if (Clipper.Area(path) <= 0) continue;
                outers.Add(path);
                holesOf.Add(new List<Path64>());
            }
            foreach (Path64 hole in region)
            {
                if (Clipper.Area(hole) >= 0) continue;
                int best = -1;
                for (int o = 0; o < outers.Count; o++)
                {
                    if (best >= 0 && Clipper.Area(outers[o]) >= Clipper.Area(outers[best])) continue;
                    int votes = 0; // by majority: a touching vertex may round to either side
                    foreach (Point64 pt in hole)
                    {
                        PointInPolygonResult inside = Clipper.PointInPolygon(pt, outers[o]);
                        votes += inside == PointInPolygonResult.IsInside ? 1 : inside == PointInPolygonResult.IsOutside ? -1 : 0;
                    }
                    if (votes == 0) // a tie: the vertices' mean decides
                    {
                        double mx = 0, my = 0;
                        foreach (Point64 pt in hole)
                        {
                            mx += (double)pt.X / hole.Count;
                            my += (double)pt.Y / hole.Count;
                        }
                        votes = Clipper.PointInPolygon(new Point64(mx, my), outers[o]) == PointInPolygonResult.IsInside ? 1 : 0;
                    }
                    if (votes > 0) best = o;
                }
                if (best >= 0) holesOf[best].Add(hole);
            }
            for (int o = 0; o < outers.Count; o++) EarClipper.Triangulate(outers[o], holesOf[o], triangles);
        }

        /// <summary>Ear clipping of a simple polygon with holes (after mapbox's earcut), on exact integer coordinates.</summary>
        private static class EarClipper
        {
            private sealed class Node
            {
                public Point64 P;
                public long X, Y;
                public int I; // the source vertex; the two ends of a bridge share it
                public Node Prev, Next;
                public bool Steiner;
                public bool Touch; // where rings touch: kept even when collinear
            }

            public static void Triangulate(Path64 outer, List<Path64> holes, List<Point64> triangles)
            {
                var rings = new List<Path64> { outer };
                rings.AddRange(holes);
                rings = SnapToVertices(rings);
                outer = rings[0];
                holes = rings.GetRange(1, holes.Count);
                var seen = new HashSet<Point64>();
                var touches = new HashSet<Point64>();
                foreach (Path64 ring in rings)
                    foreach (Point64 pt in ring)
                        if (!seen.Add(pt)) touches.Add(pt);
                int index = 0;
                Node outerNode = LinkedList(outer, true, ref index, touches);
                if (outerNode == null || outerNode.Next == outerNode.Prev) return;
                if (holes.Count > 0)
                {
                    var queue = new List<Node>();
                    foreach (Path64 hole in holes)
                    {
                        Node list = LinkedList(hole, false, ref index, touches);
                        if (list == null) continue;
                        if (list == list.Next) list.Steiner = true;
                        queue.Add(GetLeftmost(list));
                    }
                    // Holes whose leftmost points meet are taken counter-clockwise, so each bridges at that point.
                    queue.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y != b.Y ? a.Y.CompareTo(b.Y)
                        : ((double)(a.Next.Y - a.Y) / (a.Next.X - a.X)).CompareTo((double)(b.Next.Y - b.Y) / (b.Next.X - b.X)));
                    foreach (Node hole in queue) outerNode = EliminateHole(hole, outerNode);
                }
                EarcutLinked(outerNode, triangles, 0);
            }

            /// <summary>
            /// Rounding crossings to the grid can leave a vertex up to a unit on the wrong side of
            /// another edge; routing each edge through the vertices that close to it makes the rings
            /// touch there instead of cross (snap rounding to hot pixels).
            /// </summary>
            private static List<Path64> SnapToVertices(List<Path64> rings)
            {
                var vertices = new List<Point64>(new HashSet<Point64>(rings.SelectMany(r => r)));
                vertices.Sort((a, b) => a.X != b.X ? a.X.CompareTo(b.X) : a.Y.CompareTo(b.Y));
                for (int iteration = 0; iteration < 4; iteration++)
                {
                    bool changed = false;
                    var result = new List<Path64>(rings.Count);
                    var hits = new List<(double t, Point64 v)>();
                    foreach (Path64 ring in rings)
                    {
                        var snapped = new Path64(ring.Count);
                        for (int i = 0; i < ring.Count; i++)
                        {
                            Point64 p = ring[i], q = ring[(i + 1) % ring.Count];
                            snapped.Add(p);
                            double dx = q.X - p.X, dy = q.Y - p.Y, length2 = dx * dx + dy * dy;
                            if (length2 == 0) continue;
                            long x0 = Math.Min(p.X, q.X) - 1, x1 = Math.Max(p.X, q.X) + 1;
                            long y0 = Math.Min(p.Y, q.Y) - 1, y1 = Math.Max(p.Y, q.Y) + 1;
                            int lo = 0, hi = vertices.Count;
                            while (lo < hi)
                            {
                                int mid = (lo + hi) / 2;
                                if (vertices[mid].X < x0) lo = mid + 1;
                                else hi = mid;
                            }
                            hits.Clear();
                            for (int k = lo; k < vertices.Count && vertices[k].X <= x1; k++)
                            {
                                Point64 v = vertices[k];
                                if (v.Y < y0 || v.Y > y1 || v == p || v == q) continue;
                                double t = ((v.X - p.X) * dx + (v.Y - p.Y) * dy) / length2;
                                double cross = (v.X - p.X) * dy - (v.Y - p.Y) * dx;
                                if (t > 0 && t < 1 && cross * cross <= 4 * length2) hits.Add((t, v)); // within two units
                            }
                            if (hits.Count == 0) continue;
                            hits.Sort((a, b) => a.t.CompareTo(b.t));
                            foreach ((double _, Point64 v) in hits) snapped.Add(v);
                            changed = true;
                        }
                        result.Add(snapped);
                    }
                    rings = result;
                    if (!changed) break;
                }
                return rings;
            }

            private static Node LinkedList(Path64 path, bool counterClockwise, ref int index, HashSet<Point64> touches)
            {
                if (path.Count == 0) return null;
                bool forward = Clipper.Area(path) > 0 == counterClockwise;
                Node last = null;
                for (int k = 0; k < path.Count; k++)
                {
                    last = InsertNode(path[forward ? k : path.Count - 1 - k], index++, last);
                    last.Touch = touches.Contains(last.P);
                }
                if (last != null && Equals(last, last.Next))
                {
                    RemoveNode(last);
                    last = last.Next;
                }
                return last;
            }

            private static void EarcutLinked(Node ear, List<Point64> triangles, int pass)
            {
                if (ear == null) return;
                Node stop = ear;
                while (ear.Prev != ear.Next)
                {
                    Node prev = ear.Prev, next = ear.Next;
                    if (IsEar(ear))
                    {
                        triangles.Add(prev.P);
                        triangles.Add(ear.P);
                        triangles.Add(next.P);
                        RemoveNode(ear);
                        ear = next.Next;
                        stop = next.Next;
                        continue;
                    }
                    ear = next;
                    if (ear == stop)
                    {
                        if (pass == 0) EarcutLinked(FilterPoints(ear, null), triangles, 1);
                        else if (pass == 1) EarcutLinked(CureLocalIntersections(FilterPoints(ear, null), triangles), triangles, 2);
                        else SplitEarcut(ear, triangles);
                        break;
                    }
                }
            }

            private static bool IsEar(Node ear)
            {
                Node a = ear.Prev, b = ear, c = ear.Next;
                if (Area(a, b, c) >= 0) return false; // reflex
                long x0 = Math.Min(a.X, Math.Min(b.X, c.X)), y0 = Math.Min(a.Y, Math.Min(b.Y, c.Y));
                long x1 = Math.Max(a.X, Math.Max(b.X, c.X)), y1 = Math.Max(a.Y, Math.Max(b.Y, c.Y));
                for (Node p = c.Next; p != a; p = p.Next)
                {
                    if (p.X >= x0 && p.X <= x1 && p.Y >= y0 && p.Y <= y1 && !Equals(p, a) &&
                        PointInTriangle(a.X, a.Y, b.X, b.Y, c.X, c.Y, p.X, p.Y) && Area(p.Prev, p, p.Next) >= 0)
                        return false;
                }
                return true;
            }

            private static Node CureLocalIntersections(Node start, List<Point64> triangles)
            {
                Node p = start;
                do
                {
                    Node a = p.Prev, b = p.Next.Next;
                    if (!Equals(a, b) && Intersects(a, p, p.Next, b) && LocallyInside(a, b) && LocallyInside(b, a))
                    {
                        triangles.Add(a.P);
                        triangles.Add(p.P);
                        triangles.Add(b.P);
                        RemoveNode(p);
                        RemoveNode(p.Next);
                        p = start = b;
                    }
                    p = p.Next;
                } while (p != start);
                return FilterPoints(p, null);
            }

            private static void SplitEarcut(Node start, List<Point64> triangles)
            {
                Node a = start;
                do
                {
                    for (Node b = a.Next.Next; b != a.Prev; b = b.Next)
                    {
                        if (a.I != b.I && IsValidDiagonal(a, b))
                        {
                            Node c = SplitPolygon(a, b);
                            a = FilterPoints(a, a.Next);
                            c = FilterPoints(c, c.Next);
                            EarcutLinked(a, triangles, 0);
                            EarcutLinked(c, triangles, 0);
                            return;
                        }
                    }
                    a = a.Next;
                } while (a != start);
            }

            private static Node EliminateHole(Node hole, Node outerNode)
            {
                Node bridge = FindHoleBridge(hole, outerNode);
                if (bridge == null) return outerNode;
                Node bridgeReverse = SplitPolygon(bridge, hole);
                FilterPoints(bridgeReverse, bridgeReverse.Next);
                return FilterPoints(bridge, bridge.Next);
            }

            /// <summary>A vertex of the outer ring visible from the hole's leftmost point.</summary>
            private static Node FindHoleBridge(Node hole, Node outerNode)
            {
                Node p = outerNode, m = null;
                long hx = hole.X, hy = hole.Y;
                double qx = double.NegativeInfinity;
                if (Equals(hole, p)) return p; // the hole touches the outer ring at a vertex
                do
                {
                    if (Equals(hole, p.Next)) return p.Next;
                    if (hy <= p.Y && hy >= p.Next.Y && p.Next.Y != p.Y)
                    {
                        double x = p.X + (double)(hy - p.Y) * (p.Next.X - p.X) / (p.Next.Y - p.Y);
                        if (x <= hx && x > qx)
                        {
                            qx = x;
                            m = p.X < p.Next.X ? p : p.Next;
                            if (x == hx) return m; // the hole touches the outer segment
                        }
                    }
                    p = p.Next;
                } while (p != outerNode);
                if (m == null) return null;

                Node stop = m;
                long mx = m.X, my = m.Y;
                double tanMin = double.PositiveInfinity;
                p = m;
                do
                {
                    if (hx >= p.X && p.X >= mx && hx != p.X &&
                        PointInTriangle(hy < my ? hx : qx, hy, mx, my, hy < my ? qx : hx, hy, p.X, p.Y))
                    {
                        double tan = Math.Abs(hy - p.Y) / (double)(hx - p.X);
                        if (LocallyInside(p, hole) &&
                            (tan < tanMin || (tan == tanMin && (p.X > m.X || (p.X == m.X && SectorContainsSector(m, p))))))
                        {
                            m = p;
                            tanMin = tan;
                        }
                    }
                    p = p.Next;
                } while (p != stop);
                return m;
            }

            private static bool SectorContainsSector(Node m, Node p) => Area(m.Prev, m, p.Prev) < 0 && Area(p.Next, m, m.Next) < 0;

            private static Node GetLeftmost(Node start)
            {
                Node p = start, leftmost = start;
                do
                {
                    if (p.X < leftmost.X || (p.X == leftmost.X && p.Y < leftmost.Y)) leftmost = p;
                    p = p.Next;
                } while (p != start);
                return leftmost;
            }

            private static Node FilterPoints(Node start, Node end)
            {
                if (start == null) return null;
                end ??= start;
                Node p = start;
                bool again;
                do
                {
                    again = false;
                    if (!p.Steiner && (Equals(p, p.Next) || Area(p.Prev, p, p.Next) == 0 && (!p.Touch ||
                        (double)(p.X - p.Prev.X) * (p.Next.X - p.X) + (double)(p.Y - p.Prev.Y) * (p.Next.Y - p.Y) <= 0)))
                    {
                        RemoveNode(p);
                        p = end = p.Prev;
                        if (p == p.Next) break;
                        again = true;
                    }
                    else p = p.Next;
                } while (again || p != end);
                return end;
            }

            private static bool IsValidDiagonal(Node a, Node b)
            {
                return a.Next.I != b.I && a.Prev.I != b.I && !IntersectsPolygon(a, b) &&
                       (LocallyInside(a, b) && LocallyInside(b, a) && MiddleInside(a, b) &&
                        (Area(a.Prev, a, b.Prev) != 0 || Area(a, b.Prev, b) != 0) ||
                        Equals(a, b) && Area(a.Prev, a, a.Next) > 0 && Area(b.Prev, b, b.Next) > 0);
            }

            // Twice the signed area, negated: negative for a counter-clockwise (convex) turn.
            private static double Area(Node p, Node q, Node r) =>
                (double)(q.Y - p.Y) * (r.X - q.X) - (double)(q.X - p.X) * (r.Y - q.Y);

            private static bool PointInTriangle(double ax, double ay, double bx, double by, double cx, double cy, double px, double py) =>
                (cx - px) * (ay - py) >= (ax - px) * (cy - py) &&
                (ax - px) * (by - py) >= (bx - px) * (ay - py) &&
                (bx - px) * (cy - py) >= (cx - px) * (by - py);

            private static bool Equals(Node a, Node b) => a.X == b.X && a.Y == b.Y;

            private static bool Intersects(Node p1, Node q1, Node p2, Node q2)
            {
                int o1 = Math.Sign(Area(p1, q1, p2)), o2 = Math.Sign(Area(p1, q1, q2));
                int o3 = Math.Sign(Area(p2, q2, p1)), o4 = Math.Sign(Area(p2, q2, q1));
                if (o1 != o2 && o3 != o4) return true;
                return o1 == 0 && OnSegment(p1, p2, q1) || o2 == 0 && OnSegment(p1, q2, q1) ||
                       o3 == 0 && OnSegment(p2, p1, q2) || o4 == 0 && OnSegment(p2, q1, q2);
            }

            private static bool OnSegment(Node p, Node q, Node r) =>
                q.X <= Math.Max(p.X, r.X) && q.X >= Math.Min(p.X, r.X) && q.Y <= Math.Max(p.Y, r.Y) && q.Y >= Math.Min(p.Y, r.Y);

            private static bool IntersectsPolygon(Node a, Node b)
            {
                Node p = a;
                do
                {
                    if (p.I != a.I && p.Next.I != a.I && p.I != b.I && p.Next.I != b.I && Intersects(p, p.Next, a, b))
                        return true;
                    p = p.Next;
                } while (p != a);
                return false;
            }

            private static bool LocallyInside(Node a, Node b) =>
                Area(a.Prev, a, a.Next) < 0
                    ? Area(a, b, a.Next) >= 0 && Area(a, a.Prev, b) >= 0
                    : Area(a, b, a.Prev) < 0 || Area(a, a.Next, b) < 0;

            private static bool MiddleInside(Node a, Node b)
            {
                Node p = a;
                bool inside = false;
                double mx = (a.X + b.X) / 2.0, my = (a.Y + b.Y) / 2.0;
                do
                {
                    if (p.Y > my != p.Next.Y > my && p.Next.Y != p.Y &&
                        mx < (double)(p.Next.X - p.X) * (my - p.Y) / (p.Next.Y - p.Y) + p.X)
                        inside = !inside;
                    p = p.Next;
                } while (p != a);
                return inside;
            }

            /// <summary>Links a to b with a two-way bridge, splitting the ring in two; returns b's copy.</summary>
            private static Node SplitPolygon(Node a, Node b)
            {
                var a2 = new Node { P = a.P, X = a.X, Y = a.Y, I = a.I, Touch = a.Touch };
                var b2 = new Node { P = b.P, X = b.X, Y = b.Y, I = b.I, Touch = b.Touch };
                Node an = a.Next, bp = b.Prev;
                a.Next = b; b.Prev = a;
                a2.Next = an; an.Prev = a2;
                b2.Next = a2; a2.Prev = b2;
                bp.Next = b2; b2.Prev = bp;
                return b2;
            }

            private static Node InsertNode(Point64 pt, int index, Node last)
            {
                var p = new Node { P = pt, X = pt.X, Y = pt.Y, I = index };
                if (last == null)
                {
                    p.Prev = p;
                    p.Next = p;
                }
                else
                {
                    p.Next = last.Next;
                    p.Prev = last;
                    last.Next.Prev = p;
                    last.Next = p;
                }
                return p;
            }

            private static void RemoveNode(Node p)
            {
                p.Next.Prev = p.Prev;
                p.Prev.Next = p.Next;
            }
        }
    }
}
