// Stand-in for the vendored Clipper 1 library (MapOperator.Packages.ClipperLib): its API over the Clipper2 package.
using System;
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace MapOperator.Packages.ClipperLib
{
    public enum JoinType
    {
        jtSquare,
        jtRound,
        jtMiter
    }

    public enum EndType
    {
        etClosedPolygon,
        etClosedLine,
        etOpenButt,
        etOpenSquare,
        etOpenRound
    }

    // The code calls these with short names (PolyType.Clip, ClipType.Intersection); Clipper 1's names stay as aliases.
    public enum PolyType
    {
        Subject,
        Clip,
        ptSubject = Subject,
        ptClip = Clip
    }

    public enum ClipType
    {
        Intersection,
        Union,
        Difference,
        Xor,
        ctIntersection = Intersection,
        ctUnion = Union,
        ctDifference = Difference,
        ctXor = Xor
    }

    public enum PolyFillType
    {
        pftEvenOdd,
        pftNonZero,
        pftPositive,
        pftNegative
    }

    public struct IntPoint
    {
        public long X;
        public long Y;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
        }

        public IntPoint(double x, double y)
        {
            X = (long)x;
            Y = (long)y;
        }

        public IntPoint(IntPoint pt)
        {
            X = pt.X;
            Y = pt.Y;
        }

        public static bool operator ==(IntPoint a, IntPoint b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(IntPoint a, IntPoint b) => !(a == b);
        public override bool Equals(object obj) => obj is IntPoint p && p == this;
        public override int GetHashCode() => System.HashCode.Combine(X, Y);
        public override string ToString() => $"{X},{Y}";
    }

    public class PolyNode
    {
        internal readonly List<PolyNode> m_Childs = new List<PolyNode>();

        public PolyNode Parent { get; internal set; }
        public List<IntPoint> Contour { get; } = new List<IntPoint>();
        public List<PolyNode> Childs => m_Childs;
        public int ChildCount => m_Childs.Count;
        public bool IsOpen { get; internal set; }

        public bool IsHole
        {
            get
            {
                bool result = true;
                for (PolyNode node = Parent; node != null; node = node.Parent) result = !result;
                return result;
            }
        }

        internal void AddChildren(C2.PolyPath64 source, List<PolyNode> all)
        {
            for (int i = 0; i < source.Count; i++)
            {
                var child = new PolyNode { Parent = this };
                child.Contour.AddRange(ClipperConvert.ToIntPoints(source[i].Polygon));
                if (C2.Clipper.Area(source[i].Polygon) < 0 != child.IsHole) child.Contour.Reverse(); // outers positive, holes negative
                m_Childs.Add(child);
                all.Add(child);
                child.AddChildren(source[i], all);
            }
        }
    }

    /// <summary>The root of an outer → hole → island nesting; Total counts every node below it.</summary>
    public class PolyTree : PolyNode
    {
        internal readonly List<PolyNode> m_AllPolys = new List<PolyNode>();

        public int Total => m_AllPolys.Count;

        public void Clear()
        {
            m_AllPolys.Clear();
            m_Childs.Clear();
        }

        internal void Load(C2.PolyTree64 source, C2.Paths64 open = null)
        {
            Clear();
            AddChildren(source, m_AllPolys);
            if (open == null) return;
            foreach (C2.Path64 path in open)
            {
                var node = new PolyNode { Parent = this, IsOpen = true };
                node.Contour.AddRange(ClipperConvert.ToIntPoints(path));
                m_Childs.Add(node);
                m_AllPolys.Add(node);
            }
        }
    }

    /// <summary>Offsets closed polygons and open lines; results are unioned (positive orientation for outers).</summary>
    public class ClipperOffset
    {
        private readonly C2.ClipperOffset _offset;

        public ClipperOffset(double miterLimit = 2.0, double arcTolerance = 0.25)
        {
            _offset = new C2.ClipperOffset(miterLimit, arcTolerance);
        }

        public double ArcTolerance
        {
            get => _offset.ArcTolerance;
            set => _offset.ArcTolerance = value;
        }

        public double MiterLimit
        {
            get => _offset.MiterLimit;
            set => _offset.MiterLimit = value;
        }

        public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
        {
            _offset.AddPath(ClipperConvert.ToPath64(path), ClipperConvert.Join(joinType), ClipperConvert.End(endType));
        }

        public void AddPaths(List<List<IntPoint>> paths, JoinType joinType, EndType endType)
        {
            _offset.AddPaths(ClipperConvert.ToPaths64(paths), ClipperConvert.Join(joinType), ClipperConvert.End(endType));
        }

        public void Execute(ref List<List<IntPoint>> solution, double delta)
        {
            var result = new C2.Paths64();
            _offset.Execute(delta, result);
            // Clipper2 keeps the input's orientation; Clipper 1 gives outers a positive one.
            C2.Path64 largest = null;
            foreach (C2.Path64 path in result)
                if (largest == null || Math.Abs(C2.Clipper.Area(path)) > Math.Abs(C2.Clipper.Area(largest))) largest = path;
            if (largest != null && C2.Clipper.Area(largest) < 0) result = C2.Clipper.ReversePaths(result);
            solution.Clear();
            foreach (C2.Path64 path in result) solution.Add(ClipperConvert.ToIntPoints(path));
        }

        public void Execute(ref PolyTree solution, double delta)
        {
            var result = new C2.PolyTree64();
            _offset.Execute(delta, result);
            solution.Load(result);
        }

        public void Clear()
        {
            _offset.Clear();
        }
    }

    /// <summary>
    /// Boolean operations on subject and clip paths. Clipper2 has one fill rule for both sets, so the
    /// subject's fill type is used.
    /// </summary>
    public class Clipper
    {
        private readonly C2.Clipper64 _clipper = new C2.Clipper64();

        public bool ReverseSolution
        {
            get => _clipper.ReverseSolution;
            set => _clipper.ReverseSolution = value;
        }

        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            // A null path, or one with too few points, gives false here before any conversion.
            // Clipper 1 first drops repeated points and only then counts, so a path padded with
            // duplicates can be refused there but accepted here. Clipper 1 also throws when a
            // coordinate is outside its allowed range, and no such check is made here.
            if (path == null || path.Count < (closed ? 3 : 2)) return false;
            C2.Path64 p = ClipperConvert.ToPath64(path);
            // An open path is added as an open subject whatever its polyType. Clipper 1 throws
            // when an open path is added as a clip.
            if (!closed) _clipper.AddOpenSubject(p);
            else if (polyType == PolyType.Clip) _clipper.AddClip(p);
            else _clipper.AddSubject(p);
            return true;
        }

        public bool AddPaths(List<List<IntPoint>> paths, PolyType polyType, bool closed)
        {
            bool result = false;
            foreach (List<IntPoint> path in paths) result |= AddPath(path, polyType, closed);
            return result;
        }

        public bool Execute(ClipType clipType, List<List<IntPoint>> solution,
            PolyFillType subjFillType = PolyFillType.pftEvenOdd, PolyFillType clipFillType = PolyFillType.pftEvenOdd)
        {
            var closed = new C2.Paths64();
            // When open subjects were added, this overload returns only the closed results and
            // raises no error. Clipper 1 throws in that case and asks for a PolyTree to hold open
            // results.
            bool ok = _clipper.Execute(ClipperConvert.Clip(clipType), (C2.FillRule)subjFillType, closed);
            solution.Clear();
            foreach (C2.Path64 path in closed) solution.Add(ClipperConvert.ToIntPoints(path));
            return ok;
        }

        public bool Execute(ClipType clipType, PolyTree polytree,
            PolyFillType subjFillType = PolyFillType.pftEvenOdd, PolyFillType clipFillType = PolyFillType.pftEvenOdd)
        {
            var tree = new C2.PolyTree64();
            var open = new C2.Paths64();
            bool ok = _clipper.Execute(ClipperConvert.Clip(clipType), (C2.FillRule)subjFillType, tree, open);
            polytree.Load(tree, open);
            return ok;
        }

        public void Clear()
        {
            _clipper.Clear();
        }
    }

    internal static class ClipperConvert
    {
        public static C2.Path64 ToPath64(List<IntPoint> path)
        {
            var result = new C2.Path64(path.Count);
            foreach (IntPoint p in path) result.Add(new C2.Point64(p.X, p.Y));
            return result;
        }

        public static C2.Paths64 ToPaths64(List<List<IntPoint>> paths)
        {
            var result = new C2.Paths64(paths.Count);
            foreach (List<IntPoint> path in paths) result.Add(ToPath64(path));
            return result;
        }

        public static List<IntPoint> ToIntPoints(C2.Path64 path)
        {
            var result = new List<IntPoint>(path.Count);
            foreach (C2.Point64 p in path) result.Add(new IntPoint(p.X, p.Y));
            return result;
        }

        public static C2.JoinType Join(JoinType joinType) => joinType switch
        {
            JoinType.jtSquare => C2.JoinType.Square,
            JoinType.jtRound => C2.JoinType.Round,
            _ => C2.JoinType.Miter
        };

        public static C2.EndType End(EndType endType) => endType switch
        {
            EndType.etClosedLine => C2.EndType.Joined,
            EndType.etOpenButt => C2.EndType.Butt,
            EndType.etOpenSquare => C2.EndType.Square,
            EndType.etOpenRound => C2.EndType.Round,
            _ => C2.EndType.Polygon
        };

        public static C2.ClipType Clip(ClipType clipType) => clipType switch
        {
            ClipType.Intersection => C2.ClipType.Intersection,
            ClipType.Union => C2.ClipType.Union,
            ClipType.Difference => C2.ClipType.Difference,
            _ => C2.ClipType.Xor
        };
    }
}
