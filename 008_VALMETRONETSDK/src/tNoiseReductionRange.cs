/*
 * Holds a signed integer minimum, maximum and default for noise reduction.
 */
namespace VALMETRO.NET.SDK
{
    public struct tNoiseReductionRange
    {
        public int iMin;
        public int iMax;
        public int iDefault;
    }
}
