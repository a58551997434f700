/*
 * Describes one selectable image size: an index, a 32-character description, bin, skip and zoom
 * flags, a resolution mode, width, height and offsets.
 */
using System.Runtime.InteropServices;

namespace VALMETRO.NET.SDK
{
    public struct tDSImageSize
    {
        public int iIndex;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string acDescription;

        public bool bIsBIN;
        public bool bIsSkip;
        public bool bIsZoom;
        public int iResolutionMode;
        public int iWidth;
        public int iHeight;
        public int iHOffset;
        public int iVOffset;
    }
}
