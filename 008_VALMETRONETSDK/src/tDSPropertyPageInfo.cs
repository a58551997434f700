/*
 * Pairs a page flag with a description held in a 32-character inline buffer.
 */
using System.Runtime.InteropServices;

namespace VALMETRO.NET.SDK
{
    public struct tDSPropertyPageInfo
    {
        public bool bPage;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string acDescription;
    }
}
