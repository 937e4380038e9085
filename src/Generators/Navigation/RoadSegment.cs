/*
 * Pairs a road with a 2D segment and exposes the segment's bounding rectangle, cached at
 * construction, as both AABB and the Envelope used by RBush spatial lookups.
 */
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Utils.Collections;
using MapOperator.Runtime.Utils.Geometry;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    public class RoadSegment : IBoundingBoxUser, ISpatialData
    {
        private readonly Rect _aabb;

        public RoadSegment(RoadData road, Segment2 segment)
        {
            RoadData = road;
            Segment = segment;

            _aabb = Segment.AABB;
        }

        public RoadData RoadData { get; }

        public Segment2 Segment { get; }

        public Rect AABB => _aabb;

        public Rect Envelope => _aabb;
    }
}
