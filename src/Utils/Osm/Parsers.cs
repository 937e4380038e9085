using System.Globalization;

namespace MapOperator.Runtime.Utils.Osm
{
    /// <summary>
    /// Parsers for OSM tag values, which follow no locale.
    /// </summary>
    public static class Parsers
    {
        /// <summary>
        /// Reads a plain OSM number such as "5", "3.5", " 12 " or "-1". Also accepted: a decimal
        /// comma ("3,5"), a trailing metre unit ("12 m", "12m"), and a multi-value list, of which
        /// the first value counts ("3;4" gives 3). Other units ("40 ft"), ranges and words give
        /// false, so nothing is read in the wrong unit.
        /// </summary>
        public static bool TryParse(string text, out float value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;

            string number = text;
            int separator = number.IndexOf(';');
            if (separator >= 0) number = number.Substring(0, separator);

            number = number.Trim();
            if (number.EndsWith("m")) number = number.Substring(0, number.Length - 1).TrimEnd();
            if (number.IndexOf('.') < 0) number = number.Replace(',', '.');

            if (!float.TryParse(number, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out float parsed))
            {
                return false;
            }

            value = parsed;
            return true;
        }
    }
}
