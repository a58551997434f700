/*
 * Describes one switch option: an index, a 32-character name, and a flag marking the default.
 */
using System.Runtime.InteropServices;

namespace VALMETRO.NET.SDK
{
    public struct tDSSwitchDesc
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string acSwitchName;

        public bool bDefault;
    }
}
