/*
 * Wraps a ClipperOffset so Vector2 paths can be grown or shrunk: paths are added with a join and
 * end type, converted to Clipper's integer IntPoint paths, and an Offset call runs Execute on all
 * of them. The Vector2 output overload converts delta and results between the two coordinate
 * spaces, while the IntPoint and PolyTree overloads work in integer units throughout. The static
 * helpers build a new offsetter per call, offset with miter joins and closed-polygon ends, and
 * return Vector2 paths.
 */
using System.Collections.Generic;
using MapOperator.Packages.ClipperLib;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Clipper
{
    public class PathOffsetter
    {
        private readonly ClipperOffset _clipperOffset;

        /// <summary>
        /// The defaults, miter limit 2 and arc tolerance 0.25, go straight to ClipperOffset; the
        /// properties below read and write that same object.
        /// </summary>
        public PathOffsetter(double miterLimit = 2.0, double arcTolerance = 0.25)
        {
            _clipperOffset = new ClipperOffset(miterLimit, arcTolerance);
        }

        public double ArcTolerance
        {
            get => _clipperOffset.ArcTolerance;
            set => _clipperOffset.ArcTolerance = value;
        }

        public double MiterLimit
        {
            get => _clipperOffset.MiterLimit;
            set => _clipperOffset.MiterLimit = value;
        }

        public void AddPath(IList<Vector2> path, JoinType joinType = JoinType.jtMiter,
            EndType endType = EndType.etClosedPolygon)
        {
            _clipperOffset.AddPath(path.ToIntPath(), joinType, endType);
        }

        public void AddPath(Vector2[] path, JoinType joinType = JoinType.jtMiter,
            EndType endType = EndType.etClosedPolygon)
        {
            _clipperOffset.AddPath(path.ToIntPath(), joinType, endType);
        }

        public void AddPath(List<Vector2> path, JoinType joinType = JoinType.jtMiter,
            EndType endType = EndType.etClosedPolygon)
        {
            // Reverses the caller's list in place before converting, so the caller sees it
            // reversed afterwards. A List<Vector2> argument binds to this overload rather than the
            // IList one, so only callers holding a List get the reversal.
            path.Reverse();
            _clipperOffset.AddPath(path.ToIntPath(), joinType, endType);
        }

        public void AddPath(List<IntPoint> path, JoinType joinType = JoinType.jtMiter,
            EndType endType = EndType.etClosedPolygon)
        {
            _clipperOffset.AddPath(path, joinType, endType);
        }

        public void AddPaths(IEnumerable<IEnumerable<Vector2>> paths, JoinType joinType = JoinType.jtMiter,
            EndType endType = EndType.etClosedPolygon)
        {
            _clipperOffset.AddPaths(paths.ToIntPaths(), joinType, endType);
        }

        public void AddPaths(List<List<Vector2>> paths, JoinType joinType = JoinType.jtMiter,
            EndType endType = EndType.etClosedPolygon)
        {
            _clipperOffset.AddPaths(paths.ToIntPaths(), joinType, endType);
        }

        public void AddPaths(List<List<IntPoint>> paths, JoinType joinType = JoinType.jtMiter,
            EndType endType = EndType.etClosedPolygon)
        {
            _clipperOffset.AddPaths(paths, joinType, endType);
        }

        // delta : The delta parameter specifies how far the offsetting is to extend (for polygons) 
        //         or how far the line ends are to be squared (for open polylines). The units for this parameter 
        //         refers to the units in Paths the function is operating on.
        public void Offset(ref List<List<Vector2>> output, double delta)
        {
            // delta is scaled by ClipperConversions.Scale before Execute, and the results are
            // appended to output rather than replacing its contents; the other Offset overloads
            // pass delta unchanged.
            var paths = new List<List<IntPoint>>();
            _clipperOffset.Execute(ref paths, delta * ClipperConversions.Scale);
            output.AddRange(paths.ToVector2Paths());
        }

        public void Offset(ref List<List<IntPoint>> output, double delta)
        {
            _clipperOffset.Execute(ref output, delta);
        }

        /// <summary>
        /// The PolyTree keeps outer contours and holes nested, ready for
        /// ClipperExtensions.ToPolygons.
        /// </summary>
        public void Offset(ref PolyTree output, double delta)
        {
            _clipperOffset.Execute(ref output, delta);
        }

        public void Clear()
        {
            _clipperOffset.Clear();
        }

        /// <summary>
        /// points is typed IList, so AddPath binds to the IList overload and the caller's list is
        /// never reversed.
        /// </summary>
        public static List<List<Vector2>> Offset(IList<Vector2> points, float delta)
        {
            var outputPath = new List<List<Vector2>>();
            var pathOffsetter = new PathOffsetter();

            pathOffsetter.AddPath(points);

            pathOffsetter.Offset(ref outputPath, delta);

            return outputPath;
        }

        public static List<List<Vector2>> Offset(float delta, params IEnumerable<Vector2>[] points)
        {
            var outputPath = new List<List<Vector2>>();
            var pathOffsetter = new PathOffsetter();

            pathOffsetter.AddPaths(points);

            pathOffsetter.Offset(ref outputPath, delta);

            return outputPath;
        }
    }
}
