/*
 * Parses an optionally negative run of digits to long, and returns null for null, other text such
 * as "+5", or digits too large for long.
 */
namespace Janus.Utils
{
    using System.Text.RegularExpressions;

    internal class Long
    {
        public static long? ParseOrNull(string value)
        {
            Regex patternMatch = new Regex(@"^-?\d+$");
            if ((value != null) && (patternMatch.Matches(value).Count == 1))
            {
                try
                {
                    return new long?(long.Parse(value));
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
