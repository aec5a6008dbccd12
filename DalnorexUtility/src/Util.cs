/*
 * Parses floating-point text using the invariant culture, puts a default in place on failure, and
 * reports whether parsing succeeded.
 */
using System.Globalization;

namespace Dalnorex.Utility
{
    public static class Util
    {
        public static bool TryParseDefault(string s, out double result, double defaultValue)
        {
            // With the invariant culture, "1.5" parses the same on every machine, while "1,5",
            // null or empty text fails and leaves defaultValue in result.
            if(!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out result))
            {
                result = defaultValue;
                return false;
            }
            return true;
        }

        public static bool TryParseDefault(string s, out float result, float defaultValue)
        {
            if(!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out result))
            {
                result = defaultValue;
                return false;
            }
            return true;
        }

    }
}
