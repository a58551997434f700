// Stand-in for the EyeTech QuickLink2 SDK (QuickLink2DotNet): a tracker device that delivers a numbered frame every 1000/60 ms.
using System;
using System.Threading;

namespace QuickLink2DotNet
{
    public enum QLError
    {
        QL_ERROR_NONE,
        QL_ERROR_TIMEOUT_ELAPSED
    }

    public struct QLFrameData
    {
        public int FrameNumber;
        public double TimeStamp;
    }

    public static class QuickLink2API
    {
        static readonly DateTime started = DateTime.Now;
        static int frameNumber;

        /// <summary>Waits up to waitTime ms for the device's next frame and fills frameData.</summary>
        public static QLError QLDevice_GetFrame(int deviceID, int waitTime, ref QLFrameData frameData)
        {
            Thread.Sleep(Math.Min(waitTime, 1000 / 60));
            if (waitTime < 1000 / 60) return QLError.QL_ERROR_TIMEOUT_ELAPSED;
            frameData.FrameNumber = Interlocked.Increment(ref frameNumber);
            frameData.TimeStamp = (DateTime.Now - started).TotalMilliseconds;
            return QLError.QL_ERROR_NONE;
        }
    }
}
