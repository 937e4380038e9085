/*
 * Holds prefabs for road lines and crossings, an altitude defaulting to 0.01, and distances from
 * intersections of 3 meters for lines and 10 for crossings.
 */
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Configs
{
    public class RoadsDetailsConfig : GeneratorConfig
    {
        public LineRenderer LinePrefab;
        public GameObject CrossingPrefab;

        public float altitude = 0.01f;
        public Meter lineDistanceFromIntersection = 3;
        public Meter crossingDistanceFromIntersection = 10;
    }
}
