/*
 * Normalises MAC address strings and checks that they hold exactly twelve hex digits.
 */
using System;
using System.Text.RegularExpressions;

namespace Janus.Licensing
{
    internal class Validation
    {
        /// <summary>
        /// RegEx for MAC address
        /// </summary>
        private static readonly Regex HEX_MATCH = new Regex(@"^[0-9a-fA-F]+$");

        /// <summary>
        /// Validates a mac address
        /// </summary>
        /// <param name="macAddress"></param>
        /// <returns></returns>
        public static bool ValidateMacAddress(String macAddress)
        {
            // Null fails. Otherwise the normalised text must be exactly 12 hex digits:
            // "aa:bb:cc:dd:ee:ff" and "AA-BB-CC-DD-EE-FF" both become "AABBCCDDEEFF" and pass,
            // while dots or inner spaces stay in and fail.
            bool isValid = macAddress != null;
            if (isValid)
            {
                String tsAddress = NormalizeMacAddress(macAddress);
                isValid = tsAddress.Length == 12 && HEX_MATCH.IsMatch(tsAddress);
            }
            return isValid;
        }

        /// <summary>
        /// Only outer whitespace, ':' and '-' are removed, and the input must not be null.
        /// </summary>
        public static string NormalizeMacAddress(String macAddress)
        {
            String strippedMacAddress = macAddress.Trim().ToUpper();
            strippedMacAddress = strippedMacAddress.Replace(":", "");
            strippedMacAddress = strippedMacAddress.Replace("-", "");
            return strippedMacAddress;
        }
    }
}
