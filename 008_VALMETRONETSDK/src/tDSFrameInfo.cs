/*
 * Per-frame description: media type, byte count, size, offsets, flip and trigger flags, a frame
 * ID, and a timestamp and exposure time, each with its own validity flag.
 */
namespace VALMETRO.NET.SDK
{
    public struct tDSFrameInfo
    {
        public uint uiMediaType;
        public uint uBytes;
        public uint uiHeight;
        public uint uiWidth;
        public uint uHOff;
        public uint uVOff;
        public bool bHFlip;
        public bool bVFlip;
        public bool bTriggered;
        public bool bTimeStampValid;
        public bool bExpTimeValid;
        public uint uFrameID;
        public ulong uiTimeStamp;
        public ulong uiExpTime;
    }
}
