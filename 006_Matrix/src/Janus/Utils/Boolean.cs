/*
 * Parses "true" or "false" in any letter case, and returns null for null or any other text, such
 * as "yes" or " true".
 */
namespace Janus.Utils
{
    using System;
    using System.Text.RegularExpressions;

    internal class Boolean
    {
        public static bool? ParseOrNull(string value)
        {
            Regex patternMatch = new Regex("^(false|true)$");
            if (value != null && patternMatch.Matches(value.ToLower()).Count == 1)
            {
                try
                {
                    return new bool?(System.Boolean.Parse(value));
                }
                catch
                {
                }
            }
            return null;
        }
    }
}
