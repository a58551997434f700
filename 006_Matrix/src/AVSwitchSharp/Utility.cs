/*
 * Converts between a ushort and two little-endian bytes, slices byte arrays, and extracts digits
 * or trims characters from strings.
 */
using System;
using System.Text.RegularExpressions;

namespace AVSwitchSharp
{
    internal static class Utility
    {
        /// <summary>
        /// Low byte first: {0x34, 0x12} gives 0x1234 (4660). Any length other than 2 yields 0, the
        /// same result as {0x00, 0x00}.
        /// </summary>
        public static ushort FormattedBytesToUInt16(byte[] bytes)
        {
            if (bytes.Length != 2)
            {
                return 0;
            }
            return (ushort)(bytes[0] + (bytes[1] << 8));
        }

        /// <summary>
        /// Inverse of FormattedBytesToUInt16: 4660 becomes {0x34, 0x12}.
        /// </summary>
        public static byte[] UInt16ToFormattedString(ushort value)
        {
            return new byte[] { (byte)(value & 0xff), (byte)((value >> 8) & 0xff) };
        }
    
    public static byte[] ByteSubstring(byte[] buffer, int start)
        {
            return ByteSubstring(buffer, start, buffer.Length - start);
        }

        public static byte[] ByteSubstring(byte[] buffer, int start, int length)
        {
            byte[] bytes = new byte[length];
            Buffer.BlockCopy(buffer, start, bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// Returns the first run of digits, so "out12x34" gives "12"; with no digits, Match.Value
        /// is "".
        /// </summary>
        public static string GetNumberFromString(string input)
        {
          return Regex.Match(input, @"\d+").Value;
        }


        /// <summary>
        /// Strips any leading character found in trimChars, not the string as a whole:
        /// "abcab".TrimStart("ab") gives "cab". The inner call resolves to
        /// string.TrimStart(char[]), so it does not recurse.
        /// </summary>
        public static string TrimStart(this string target, string trimChars)
        {
            return target.TrimStart(trimChars.ToCharArray());
        }
    }
}
