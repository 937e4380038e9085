/*
 * A marker Unity PropertyAttribute with no data or settings of its own.
 */
using UnityEngine;

namespace MapOperator.Runtime.Utils.Attributes
{
    public class LayerAttribute : PropertyAttribute
    {
        public LayerAttribute()
        {
        }
    }
}
