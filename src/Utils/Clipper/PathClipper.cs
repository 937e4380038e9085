using System.Collections.Generic;
using MapOperator.Packages.ClipperLib;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;
using ClipperEngine = MapOperator.Packages.ClipperLib.Clipper;

namespace MapOperator.Runtime.Utils.Clipper
{
    /// <summary>
    /// Boolean operations (intersection, union, difference, xor) between subject and clip paths
    /// with the even-odd fill, so holes cut out whatever their orientation. Added paths stay until
    /// Clear.
    /// </summary>
    public class PathClipper
    {
        private readonly ClipperEngine _clipper = new ClipperEngine();

        public void Clear()
        {
            _clipper.Clear();
        }

        public bool AddPath(IEnumerable<Vector2> path, PolyType polyType, bool closed = true)
        {
            return _clipper.AddPath(path.ToIntPath(), polyType, closed);
        }

        public bool AddPaths(IEnumerable<IEnumerable<Vector2>> paths, PolyType polyType, bool closed = true)
        {
            return _clipper.AddPaths(paths.ToIntPaths(), polyType, closed);
        }

        /// <summary>Adds the outline and, with includeHoles, every hole as paths of the same kind.</summary>
        public bool AddPolygon(Polygon polygon, PolyType polyType, bool includeHoles)
        {
            bool added = AddPath(polygon.Nodes, polyType);
            if (includeHoles && polygon.HaveHoles)
                foreach (var hole in polygon.Holes)
                    AddPath(hole.Nodes, polyType);
            return added;
        }

        /// <summary>
        /// Runs the operation and appends one path per resulting area to output. An area with holes
        /// comes back as one path: each hole is joined to its outline by a zero-width cut, so the
        /// path's enclosed (shoelace) area is the area without the holes. Returns false when the
        /// operation fails.
        /// </summary>
        public bool Clip(ClipType clipType, ref List<List<Vector2>> output)
        {
            var tree = new PolyTree();
            if (!_clipper.Execute(clipType, tree, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd)) return false;
            output ??= new List<List<Vector2>>();
            AddOutlines(tree, output);
            return true;
        }

        /// <summary>Runs the operation and keeps the outline → hole nesting.</summary>
        public bool Clip(ClipType clipType, ref PolyTree output)
        {
            output ??= new PolyTree();
            return _clipper.Execute(clipType, output, PolyFillType.pftEvenOdd, PolyFillType.pftEvenOdd);
        }

        private static void AddOutlines(PolyNode node, List<List<Vector2>> output)
        {
            foreach (var outer in node.Childs)
            {
                if (outer.IsOpen) continue;
                var path = outer.Contour.ToVector2Path();
                foreach (var hole in outer.Childs)
                {
                    // Outer and hole run opposite ways (the ClipperLib convention), so walking the
                    // hole from the cut point subtracts its area. Islands inside the hole are
                    // outlines of their own.
                    var holePath = hole.Contour.ToVector2Path();
                    if (holePath.Count < 3) continue;
                    var joint = path[0];
                    path.InsertRange(1, holePath);
                    path.Insert(1 + holePath.Count, holePath[0]);
                    path.Insert(2 + holePath.Count, joint);
                    AddOutlines(hole, output);
                }
                if (path.Count >= 3) output.Add(path);
            }
        }
    }
}
