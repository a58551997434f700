/*
 * Width, height and horizontal and vertical offsets of a region, as signed integers.
 */
namespace VALMETRO.NET.SDK
{
    public struct tDSROISize
    {
        public int iWidth;
        public int iHeight;
        public int iHOffset;
        public int iVOffset;
    }
}
