/*
 * Pairs an RGB matrix index with a 32-character inline description.
 */
using System.Runtime.InteropServices;

namespace VALMETRO.NET.SDK
{
    public struct tDSRgbMatrixType
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string acDescription;
    }
}
