/*
 * A marker with no data for fields, properties and classes; MeansImplicitUse stops code analysis
 * calling marked members unused.
 */
using System;
using JetBrains.Annotations;

namespace MapOperator.Runtime.Utils.Attributes
{
    [MeansImplicitUse]
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class InjectSpecificTypeAttribute : Attribute
    {
        public InjectSpecificTypeAttribute()
        {
        }
    }
}
