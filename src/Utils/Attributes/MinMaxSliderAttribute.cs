/*
 * Field attribute carrying MIN and MAX bounds, set once in the constructor, for an inspector
 * drawer to read.
 */
using UnityEngine;

namespace MapOperator.Runtime.Utils.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class MinMaxSliderAttribute : PropertyAttribute
    {
        public readonly float MIN;

        public readonly float MAX;

        public MinMaxSliderAttribute(float min, float max)
        {
            MIN = min;
            MAX = max;
        }
    }
}
