/*
 * A Unity PropertyAttribute, at most one per field, holding a minimum and maximum that the
 * constructor wraps from floats into Meter values, readonly afterwards.
 */
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class MeterRangeAttribute : PropertyAttribute
    {
        public readonly Meter MIN;
        public readonly Meter MAX;

        public MeterRangeAttribute(float min, float max)
        {
            MIN = new Meter(min);
            MAX = new Meter(max);
        }
    }
}
