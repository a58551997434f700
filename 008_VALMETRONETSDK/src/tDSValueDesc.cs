/*
 * Describes one value option: an index, a 32-character name, and an integer default.
 */
using System.Runtime.InteropServices;

namespace VALMETRO.NET.SDK
{
    public struct tDSValueDesc
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string acValueName;

        public int iDefault;
    }
}
