/*
 * Marks a method, property or field with an IsOptional flag, false by default; MeansImplicitUse
 * stops code analysis calling marked members unused.
 */
using System;
using JetBrains.Annotations;

namespace MapOperator.Runtime.Utils.Attributes
{
    [MeansImplicitUse]
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class GeneratorInjectAttribute : Attribute
    {
        public GeneratorInjectAttribute(bool isOptional = false)
        {
            IsOptional = isOptional;
        }

        public bool IsOptional { get; private set; }
    }
}
