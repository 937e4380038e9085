using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry
{
    /// <summary>
    /// Bounds for the spatial indexes (QuadTree's IBoundingBoxUser, RTree's ISpatialData) and the
    /// call forms other files use.
    /// </summary>
    public partial class Polygon
    {
        /// <summary>Axis-aligned bounds of the outer nodes, cached until Refresh.</summary>
        public Rect AABB => GetBounds();

        public Rect Envelope => GetBounds();

        /// <summary>Where the point lies, holes included (a point inside a hole is outside).</summary>
        public PointContainsInfo ContainsPointInfo(Vector2 point) => (PointContainsInfo)ContainsPointInfo(point, true);

        /// <summary>Area shared with the other polygon, holes of both taken out.</summary>
        public float IntersectionSize(Polygon polygon) => IntersectionSize(polygon, true);

        /// <summary>
        /// The outline's edges; with reverse each edge runs backwards and the order is reversed,
        /// so the edges go round the other way.
        /// </summary>
        public List<Segment2> GetEdges(bool reverse, bool includeHoles = false)
        {
            var edges = GetEdges(includeHoles);
            if (!reverse) return edges;
            edges.Reverse();
            for (int i = 0; i < edges.Count; i++) edges[i] = new Segment2(edges[i].b, edges[i].a);
            return edges;
        }
    }
}
