using System.Collections.Generic;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Geometry.StraightSkeleton
{
    /// <summary>
    /// The straight skeleton of a simple polygon as its faces: one face per outline edge, the
    /// area the edge sweeps as it moves inward. Each face starts with the edge's two nodes in the
    /// outline's order, followed by the skeleton nodes back to the first one.
    /// </summary>
    public class StraightSkeleton
    {
        public StraightSkeleton(List<List<Vector2>> polygons)
        {
            Polygons = polygons;
        }

        public List<List<Vector2>> Polygons { get; }
    }
}
