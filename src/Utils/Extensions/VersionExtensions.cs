using System;

namespace MapOperator.Runtime.Utils.Extensions
{
    public static class VersionExtensions
    {
        /// <summary>
        /// True for a version with no non-zero component, e.g. new Version() or 0.0.0.
        /// </summary>
        public static bool IsEmpty(this Version version)
        {
            return version.Major <= 0 && version.Minor <= 0 && version.Build <= 0 && version.Revision <= 0;
        }
    }
}
