/*
 * Converts a Clipper PolyTree into Polygon objects: each top-level child becomes one polygon, and
 * AsPolygon recurses so a node's children become its holes and their children those holes' own
 * holes.
 */
using MapOperator.Packages.ClipperLib;
using MapOperator.Runtime.Utils.Geometry;

namespace MapOperator.Runtime.Utils.Clipper
{
    public static class ClipperExtensions
    {
        public static Polygon[] ToPolygons(this PolyTree polyTree)
        {
            // An empty tree returns null rather than an empty array.
            if (polyTree.Total == 0) return null;

            var polygons = new Polygon[polyTree.ChildCount];
            for (var i = 0; i < polyTree.ChildCount; i++)
            {
                polygons[i] = polyTree.Childs[i].AsPolygon();
            }

            return polygons;
        }

        public static Polygon AsPolygon(this PolyNode polyNode)
        {
            Polygon[] holes = null;

            if (polyNode.ChildCount > 0)
            {
                holes = new Polygon[polyNode.ChildCount];
                for (var i = 0; i < polyNode.ChildCount; i++)
                {
                    holes[i] = polyNode.Childs[i].AsPolygon();
                }
            }

            // holes stays null for a node without children.
            return new Polygon(polyNode.Contour.ToVector2Path(), holes);
        }
    }
}
