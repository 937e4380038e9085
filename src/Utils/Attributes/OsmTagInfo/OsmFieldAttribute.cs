/*
 * Abstract field attribute, allowed several times per field and inherited, whose subclasses supply
 * warning text.
 */
using UnityEngine;

namespace MapOperator.Runtime.Utils.Attributes.OsmTagInfo
{
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true, Inherited = true)]
    public abstract class OsmFieldAttribute : PropertyAttribute
    {
        public abstract string GetWarning();
    }
}
