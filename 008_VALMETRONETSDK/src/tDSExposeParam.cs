/*
 * Exposure settings: an auto flag, an auto target, analog gain and exposure time.
 */
namespace VALMETRO.NET.SDK
{
    public struct tDSExposeParam
    {
        public bool bAutoEnable;
        public ulong iAutoExposeTarget;
        public float fAnalogGain;
        public ulong iExposeTime;
    }
}
