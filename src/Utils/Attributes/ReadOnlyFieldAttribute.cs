/*
 * Marker attribute with no members and no data of its own.
 */
using UnityEngine;

namespace MapOperator.Runtime.Utils.Attributes
{
    public class ReadOnlyFieldAttribute : PropertyAttribute
    {
    }
}
