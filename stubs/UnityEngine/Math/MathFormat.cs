// Helper of the math stand-ins: the engine's "(a, b, c)" text of vectors, invariant culture.
using System;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    internal static class MathFormat
    {
        public static string Join(string format, string defaultFormat, IFormatProvider provider, params float[] values)
        {
            string f = string.IsNullOrEmpty(format) ? defaultFormat : format;
            IFormatProvider p = provider ?? CultureInfo.InvariantCulture.NumberFormat;
            return string.Join(", ", values.Select(v => v.ToString(f, p)));
        }
    }
}
