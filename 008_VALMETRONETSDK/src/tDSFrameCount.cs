/*
 * Three signed counters for captured, total and lost frames.
 */
namespace VALMETRO.NET.SDK
{
    public struct tDSFrameCount
    {
        public int iCap;
        public int iTotal;
        public int iLost;
    }
}
