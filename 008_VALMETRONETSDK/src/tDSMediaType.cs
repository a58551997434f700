/*
 * Pairs an index and a 32-character description with an integer media type code.
 */
using System.Runtime.InteropServices;

namespace VALMETRO.NET.SDK
{
    public struct tDSMediaType
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string acDescription;

        public int iMediaType;
    }
}
