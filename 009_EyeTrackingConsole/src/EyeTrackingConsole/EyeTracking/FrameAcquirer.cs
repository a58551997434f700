/*
 * Reads frames from the eye-tracker device in a loop on its own thread and republishes them as
 * events. Start sets the acquiring flag and launches the loop; Stop clears it and ends the thread.
 * Each frame read without error is raised through FrameReady. The same event arguments also go to
 * PupilsDataReady when at least the configured interval has passed since that event last fired,
 * which gives a throttled stream. Handlers run on the acquisition thread, so a slow handler delays
 * the next read.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using QuickLink2DotNet;

namespace EyeTrackingConsole.EyeTracking
{
    public class FrameEventArgs : EventArgs
    {
        public QLFrameData Frame { get; set; }
        public int NumFrames { get; set; }

        public FrameEventArgs(QLFrameData frameBuffer, int numFrames)
        {
            Frame = frameBuffer;
            NumFrames = numFrames;
        }
    }

    public class FrameAcquirer
    {
        [DllImport("QuickLink2", CharSet = CharSet.Ansi, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern QLError QLDeviceGroup_GetFrame(int deviceGroupID, int waitTime, ref int numFrames, [In, Out] QLFrameData[] frameBuffer);

        private readonly int _deviceGroupID;
        private Thread _acquisitionThread;
        private bool _acquiring;
        private readonly int _pupilsDataFrameRate; // Number of calls to PupilsDataReady per second
        private readonly int _pupilsDataInterval; // Interval in milliseconds
        private DateTime _lastPupilsDataTime;

        public delegate void FrameReadyEventHandler(object sender, FrameEventArgs e);
        public event FrameReadyEventHandler FrameReady;
        public event FrameReadyEventHandler PupilsDataReady;
        

        public FrameAcquirer(int deviceGroupID, int pupilsDataFrameRate = 30)
        {
            _deviceGroupID = deviceGroupID;
            _pupilsDataFrameRate = pupilsDataFrameRate;
            // Integer division: the default rate of 30 gives 33 ms, and a rate of 0 throws
            // DivideByZeroException.
            _pupilsDataInterval = 1000 / _pupilsDataFrameRate;
            _lastPupilsDataTime = DateTime.Now;
         
        }
        public void Start()
        {
            _acquiring = true;
            _acquisitionThread = new Thread(AcquireFrames);
            _acquisitionThread.Start();
        }

        public void Stop()
        {
            _acquiring = false;
            _acquisitionThread.Abort();          
            _acquisitionThread.Interrupt();
        }

        private void AcquireFrames()
        {
            var count = 0;
            while (_acquiring)
            {
                QLFrameData frameData = new QLFrameData();
                QLError result = QuickLink2API.QLDevice_GetFrame(_deviceGroupID, 10000, ref frameData);
                if (result == QLError.QL_ERROR_NONE)
                {
                    FrameEventArgs eventArgs = new FrameEventArgs(frameData, count);
                    OnFrameReady(eventArgs);


                    // The timestamp is reset after the handler returns, so handler time adds to
                    // the spacing; with 33 ms and frames every 10 ms, pupil data fires on about
                    // every fourth frame.
                    double elapsedTime = (DateTime.Now - _lastPupilsDataTime).TotalMilliseconds;
                    if (elapsedTime >= _pupilsDataInterval)
                    {
                        OnPupilsData(eventArgs);
                        _lastPupilsDataTime = DateTime.Now;
                    }
                    
                }
                else
                {
                    Console.WriteLine(string.Format("Error acquiring frame: {0}", result));
                }
                // Counts every attempt, failed reads included, so NumFrames is not a count of
                // delivered frames: after two failed reads the first delivered frame reports 2.
                count++;
            }
        }

        protected virtual void OnFrameReady(FrameEventArgs e)
        {
            FrameReady?.Invoke(this, e);
            

        }

        protected virtual void OnPupilsData(FrameEventArgs e)
        {
            PupilsDataReady?.Invoke(this, e);
        }
    }
}
