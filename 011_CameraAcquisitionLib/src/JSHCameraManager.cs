/*
 * Drives one JHCap camera. After construction, a background task polls for a device. ToggleCamera
 * starts or stops streaming, and a static native callback turns each delivered frame into a
 * one-byte-per-pixel buffer that it hands to an analyzer delegate. Starting needs the camera to
 * have been found first: it reads capabilities, builds the ROI manager, applies strobe, resolution
 * and image settings, then passes a GCHandle to the ROI manager as the native user pointer so the
 * static callback can reach it. The callback shares static buffers, counters, stopwatch, reducer
 * and camera ID, so every instance of the class sees the same acquisition state.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using VALMETROCameraCLR;
using VALMETRO.NET.SDK;
using FlyCapture2Managed;
namespace CameraAcquisitionLib
{
    public class JSHCameraManager : IDisposable
    {
        #region Private Fields and constants

        /// <summary>
        /// Buffers reused by the callback across frames: the full one receives the 32-bit ISP
        /// output, the other one byte per pixel. Both are reallocated together, and only when the
        /// 8-bit size reported by the camera changes.
        /// </summary>
        private static byte[] rawImageDataFull = null;
        private static byte[] rawImageData = null;

        private System.Diagnostics.Process _currentProcess = null;
        private Thread ThreadTrigger;
        private bool _threadTriggerState = true;

        private int _devicesTotalNumbers = 0;

        /// <summary>
        /// Stays -1 until the presence check selects device 0. It is static so the static callback
        /// can pass it to JHCap calls.
        /// </summary>
        private static int _cameraID = -1;
        private static bool _init = false;

        /// <summary>
        /// Held during conversion and the analyzer call, so two callbacks never fill or read the
        /// shared static buffers at the same time.
        /// </summary>
        private static object _elaborationLocker = new object();
        /// <summary>
        /// Measures the interval between processed frames. ToggleCamera restarts it on start, and
        /// each callback restarts it, feeding both FPS and the frame timestamp.
        /// </summary>
        private static Stopwatch _stopWatch = new Stopwatch();

        /// <summary>
        /// Kept in an instance field so the delegate handed to native code stays reachable while
        /// this manager lives.
        /// </summary>
        private JHCap.SnapThreadCallback_EX callback = new JHCap.SnapThreadCallback_EX(CallbackFunction);

        private string _cameraSerialID = "";

        /// <summary>
        /// With int.MaxValue the detection loop keeps retrying, in practice until a camera is
        /// found.
        /// </summary>
        private int _maxCameraConnectionAttempts = int.MaxValue;

        private string[] _deviceList = new string[10];

        private Size[] _cameraResolutions = new Size[] { };
        private int _cameraResolutionIndex = 0;
        private Rectangle _cameraResolutionRectangle = Rectangle.Empty;
        private Size _cameraResolution = Size.Empty;

        private string _cameraName = "";
        private string _cameraModel = "";
        private tDSCameraCapability _cameraCapabilities;
        private BeldaRelROIManager _roiManager;

        /// <summary>
        /// Exposure values use 100 ns units, so 0.01 s becomes 100000.
        /// </summary>
        private ulong stepExp = SecondsToUlong(.01f);

        private PerformanceCounter _cpuCounter = null;

        private Action _moveROICallback = null;

        #endregion

        #region Private Methods

        /// <summary>
        /// Seconds times 10^7 gives 100 ns units: 0.04 s gives 400000. Zero or negative input gives
        /// 0, which also keeps the ulong cast from a negative value.
        /// </summary>
        private static ulong SecondsToUlong(float value)
        {
            return (ulong)(value > 0 ? value * 10000000.0f : 0);
        }
        private static float UlongToSeconds(ulong value)
        {
            return value / 10000000.0f;
        }

        internal enum Compilazione
        {
            Debug, Stage, Release
        }

        private Compilazione _compilazioneAttuale
        {
            get
            {
                return Compilazione.Release;
            }
        }
        /// <summary>
        /// The process counter reports a share of one core, so it can exceed 100 on multicore
        /// machines. Dividing by the core count gives a whole-machine percentage: 200 on 4 cores
        /// gives 50. The counter is created on first read and needs _currentProcess, which the
        /// constructor sets; by PerformanceCounter behaviour that first NextValue returns 0.
        /// </summary>
        private float CurrentCPUusage
        {
            get
            {
                if (_cpuCounter == null)
                    _cpuCounter = new PerformanceCounter(
                       "Process",
                       "% Processor Time",
                       _currentProcess.ProcessName);

                var cpuUsage = _cpuCounter.NextValue() / Environment.ProcessorCount;

                Console.WriteLine(string.Format("process CPU {0}%", cpuUsage.ToString()));

                return cpuUsage;
            }
        }

        public string CameraSerialID
        {
            get
            {
                return _cameraSerialID;
            }
        }
        public int CameraConnectionAttempts
        {
            get
            {
                return _cameraConnectionAttempts;
            }
        }
        public bool IsCameraPresent
        {
            get
            {
                return _isCameraPresent;
            }
        }
        private int _cameraConnectionAttempts = 0;
        private bool _isCameraPresent = false;

        public bool IsAcquiring
        {
            get
            {
                return _isAcquiring;
            }
        }
        private bool _isAcquiring = false;

        public ulong TotalFrames
        {
            get
            {
                return _totalFrames;
            }
        }
        private static ulong _totalFrames = 0;

        public uint DeltaTSampling
        {
            get
            {
                return (uint)_deltaTSampling;
            }
            set
            {
                // Zero falls back to 43, the same value as the default (int)(1000/23.0) = 43.
                _deltaTSampling = value > 0 ? (int)value : 43;
            }
        }
        private int _deltaTSampling = (int)(1000.0 / 23.0);

        public bool AutoTSampling
        {
            get
            {
                return _autoTSampling;
            }
            set
            {
                _autoTSampling = value;
            }
        }
        private bool _autoTSampling = true;

        public IntPtr PictureBoxHandle
        {
            get
            {
                return _pictureBoxHandle;
            }
            set
            {
                _pictureBoxHandle = value;
            }
        }
        private IntPtr _pictureBoxHandle = IntPtr.Zero;

        public double FPS
        {
            get
            {
                // Rounded to two decimals. The raw value is written by the callback as 1000
                // divided by the last frame interval in milliseconds.
                return Math.Round(_fps, 2);
            }
        }
        private static double _fps = 0;

        public uint FPSReducer
        {
            get
            {
                return _fpsReducer;
            }
            set
            {
                // Zero becomes 1, meaning every frame is processed. The default of 2 lets through
                // only frames whose running count is even.
                _fpsReducer = value > 0 ? value : 1;
            }
        }
        private static uint _fpsReducer = 2;

        public Rectangle ROI
        {
            get
            { 
                return _roiManager != null ? _roiManager.ActualROI : Rectangle.Empty;
            }
        }

        /// <summary>
        /// The ROI getters return -1 until _getCameraCapabilities creates the ROI manager. The
        /// setters are ignored while no camera has been detected.
        /// </summary>
        public int HeightROI
        {
            get
            {
                return _roiManager != null ? _roiManager.ROIHeight : -1;
            }
            set
            {
                if (_isCameraPresent)
                {
                    _roiManager.ROIHeight = value;
                }
            }
        }
        private int _heightROIStart = 200;

        public int WidthROI
        {
            get
            {
                return _roiManager != null ? _roiManager.ROIWidth : -1;
            }
            set
            {
                if (_isCameraPresent)
                {
                    _roiManager.ROIWidth = value;
                }
            }
        }
        private int _widthROIStart = 1408;

        public int VerticalOffsetROI
        {
            get
            {
                return _roiManager != null ? _roiManager.VerticalROIOffset : -1;
            }
            set
            {
                if (_isCameraPresent)
                {                    
                    // The height is reset to the 200-row start value and the window is recentred
                    // before the offset is applied.
                    _roiManager.ROIHeight = _heightROIStart;
                    _roiManager.CenterROI();
                    _roiManager.VerticalROIOffset = value;
                }
            }
        }

        public int HorizontalOffsetROI
        {
            get
            {
                return _roiManager != null ? _roiManager.HorizontalROIOffset : -1;
            }
            set
            {
                if (_isCameraPresent)
                {
                    _roiManager.HorizontalROIOffset = value;
                    _updateRoi();
                }
            }
        }

        public int Target
        {
            get
            {
                int value = 0;
                JHCap.CameraGetAETarget(_cameraID, ref value);
                return value;
            }
            set
            {
                // Clamped into 0..255 before reaching the camera: 300 becomes 255, and -7 becomes
                // 0.
                int v = value < 0 ? 0 : value > 255 ? 255 : value;
                JHCap.CameraSetAETarget(_cameraID, v);
            }
        }

        public Size AcquisitionFrameSize
        {
            get
            {
                // Read from the capability maxima when a camera is present, otherwise Size.Empty.
                return _isCameraPresent ? new Size(_cameraCapabilities.sImageSizeRange.iWidthMax, _cameraCapabilities.sImageSizeRange.iHeightMax) : Size.Empty;
            }
        }
        private Size _acquisitionFrameSize = new Size(1280, 1024);

        public Action<BeldaRelRawCameraFrame> BeldaRelNewFrameAnalyzerCallBack
        {
            get
            {
                return _beldaRelNewFrameAnalyzerCallBack;
            }
            set
            {
                _beldaRelNewFrameAnalyzerCallBack = value;
            }
        }
        private static Action<BeldaRelRawCameraFrame> _beldaRelNewFrameAnalyzerCallBack = null;

        public float MaxEsposure
        {
            get
            {
                return _maxExposureFloat;
            }
            set
            {
                _maxExposureFloat = value;
                // Seconds converted to 100 ns units: 0.5 becomes 5000000.
                _maxExposure = (ulong)(_maxExposureFloat * 10000000.0f);
            }
        }
        /// <summary>
        /// Frame timestamp in microseconds, built by adding each frame interval in milliseconds
        /// times 1000.
        /// </summary>
        private static long _lastTimestamp = 0;
        private static long _realFramesNumber = 0;
        private ulong _maxExposure = ulong.MaxValue;
        private float _maxExposureFloat = ulong.MaxValue;
        private ulong _startExposure = SecondsToUlong(.04f);
        private ulong _exposure = SecondsToUlong(.04f);
        public ulong Exposure
        {
            get
            {
                return _exposure;
            }
        }
        public bool ExposureAutoAdapt
        {
            get
            {
                return _exposureAutoAdapt;
            }
            set
            {
                _exposureAutoAdapt = value;
            }
        }
        private bool _exposureAutoAdapt = true;
        private bool _changeROI = false;

        #endregion

        #region Constructor
        public JSHCameraManager()
        {
            _initCostruttore();
        }
        /// <summary>
        /// An empty argument keeps the default empty serial. The parameterless constructor above
        /// does the same setup.
        /// </summary>
        public JSHCameraManager(string CameraSerialID = "")
        {
            if (CameraSerialID != "")
                _cameraSerialID = CameraSerialID;

            _initCostruttore();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Raises the priority of the whole process, not just the camera. Detection then runs on a
        /// task, so the constructor returns at once and IsCameraPresent becomes true later, once a
        /// device answers.
        /// </summary>
        private void _initCostruttore()
        {
            _writeLineOnConsole("Check JSH Camera Presence");

            _createGrayPaletteForFrame();

            _currentProcess = Process.GetCurrentProcess();
            _currentProcess.PriorityClass = CameraManagerSettings.CurrentProcessPriority;
            _currentProcess.PriorityBoostEnabled = true;

            var t = new System.Threading.Tasks.Task(() =>
            {
                _threadCheckPresenzaCamera();

            });
            t.Start();
        }

        /// <summary>
        /// Alternates between start and stop based on _isAcquiring. Start requires detection to
        /// have succeeded. _getCameraCapabilities must run before the GCHandle is made, because it
        /// creates _roiManager, which the callback reaches through that handle.
        /// </summary>
        public bool ToggleCamera()
        {
            int r = 0;
            try
            {
                if (_isCameraPresent && !_isAcquiring)
                {
                    if (_cameraID != -1)
                    {
                        r = JHCap.CameraInit(_cameraID);
                    }

                    byte[] snByte = new byte[32];
                    StringBuilder SN = new StringBuilder(snByte.Length);
                    // The serial is read into a 32-character buffer and replaces any serial given
                    // to the constructor.
                    JHCap.CameraReadSerialNumber(_cameraID, SN, snByte.Length);
                    _cameraSerialID = SN.ToString();

                    _getCameraCapabilities(_cameraID);

                    SetGPIO(_cameraID, true);

                    _setCameraExposureSettings_DEFAULT();

                    _setImageConfigurations_DEFAULT();

                    // The handle lets the static callback recover this instance's ROI manager from
                    // the native user pointer.
                    var handle = GCHandle.Alloc(_roiManager);
                    IntPtr ptr = (IntPtr)handle;

                    r = JHCap.CameraPlayEx(_cameraID, IntPtr.Zero, callback, ptr);

                    // Clearing the host buffer and zeroing the frame count and stopwatch makes FPS
                    // and the reducer count from this start.
                    JHCap.CameraClearHostBuffer(_cameraID);

                    _realFramesNumber = 0;
                    _stopWatch.Restart();

                    // Acquisition begins with a centred window 200 rows high, pushed to the camera
                    // directly.
                    _roiManager.ROIHeight = _heightROIStart;
                    _roiManager.CenterROI();

                    JHCap.CameraSetROI(_cameraID, _roiManager.ActualROI.X,
                        _roiManager.ActualROI.Y,
                        _roiManager.ActualROI.Width,
                        _roiManager.ActualROI.Height);
                    _init = true;
                    _isAcquiring = true;
                }
                else if (_isCameraPresent && _isAcquiring)
                {
                    _isAcquiring = false;
                    _threadTriggerState = false;

                    System.Threading.Thread.Sleep(500);

                    // The stop flags are cleared first, then after a 500 ms pause the strobe
                    // polarity is switched off and streaming stops.
                    SetGPIO(_cameraID, false);
                    r = JHCap.CameraStop(_cameraID);

                    _stopWatch.Stop();
                }

                // When no camera was detected, neither branch runs and true is still returned.
                // Only an exception produces false.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }


        }

        /// <summary>
        /// Applies fixed values: gamma 1.5, AE target 80, exposure 90, gain 50, contrast 1.2 and
        /// black level 20. The return codes are overwritten and not checked, so the result is
        /// always true.
        /// </summary>
        public bool SetImageConfigurations_DARK(bool isOutdoor = false)
        {
            int r;

            r = JHCap.CameraSetGamma(_cameraID, 1.5);
            r = JHCap.CameraSetAETarget(_cameraID, 80);
            r = JHCap.CameraSetExposure(_cameraID, 90);
            r = JHCap.CameraSetGain(_cameraID, 50);
            r = JHCap.CameraSetContrast(_cameraID, 1.2);
            r = JHCap.CameraSetBlackLevel(_cameraID, 20);

            return true;
        }
        public bool SetImageConfigurations_BRIGHT()
        {
            return true;
        }

        /// <summary>
        /// The strobe is enabled in both cases; only the polarity follows on. The result reflects
        /// the polarity call alone, where 0 means success.
        /// </summary>
        public bool SetGPIO(int number, bool on)
        {

            if (on)
            {
                int result = JHCap.CameraEnableStrobe(_cameraID, true);
                result = JHCap.CameraSetStrobePolarity(_cameraID, true);
                return result == 0 ? true : false;
            }
            else
            {
                int result = JHCap.CameraEnableStrobe(_cameraID, true);
                result = JHCap.CameraSetStrobePolarity(_cameraID, false);
                return result == 0 ? true : false;
            }


        }
        /// <summary>
        /// These ROI methods only record the callback. ResetROI additionally resets the ROI
        /// manager.
        /// </summary>
        public bool SetCentralROI(Action callback = null)
        {
            _moveROICallback = callback;
            
            return true;
        }
        public bool SetLowerROI(Action callback = null)
        {
            _moveROICallback = callback;
            return true;
        }
        public bool SetUpperROI(Action callback = null)
        {
            _moveROICallback = callback;
            return true;
        }
        public bool ResetROI(Action callback = null)
        {
            _moveROICallback = callback;
            _resetRoi();
            return true;
        }

        public bool SetCameraSN(string psw, string SN)
        {
            bool result = false;
            // Requires a serial exactly 32 characters long. The result is true only when the VALMETRO
            // call succeeds.
            if (psw == "password" && SN != null && SN.Length == 32)
            {
                if (_cameraID != -1)
                {

                    byte[] snByte = new byte[32];
                    int len = 0;
                    snByte = System.Text.Encoding.Default.GetBytes(SN);

                    result = emDSCameraStatus.OK == valmetroCamera.CameraReadSN(_cameraID, 2, snByte, snByte.Length, ref len);

                }
            }
            return result;
        }

        /// <summary>
        /// Runs on the native streaming thread for each frame. Frames are first counted, then
        /// skipped by the reducer, then checked against the ROI. Accepted frames go through ISP to
        /// 32 bits, are reduced to one byte per pixel and passed to the analyzer. It always returns
        /// 0, and a dropped frame leaves _totalFrames and the timestamp unchanged.
        /// </summary>
        private static unsafe int CallbackFunction(IntPtr pImageBuffer, int width, int height, int format, IntPtr ptnToROIManager)
        {
            Thread.CurrentThread.Priority = CameraManagerSettings.ThreadElaborationPriority;
            _realFramesNumber++;

            // The count rises for every delivered frame, before filtering: with a reducer of 3,
            // frames 3, 6, 9 and so on are processed.
            if (_fpsReducer != 1)
                if (_realFramesNumber % _fpsReducer != 0) return 0;

            var handle = (GCHandle)ptnToROIManager;
            BeldaRelROIManager roiManager = handle.Target as BeldaRelROIManager;

            // The ROI and resolution are captured before any ROI update, so the frame metadata
            // describe the window in force when the callback began.
            var cameraRoi = roiManager.ActualROIAbsolute;
            var cameraResolution = roiManager.ActualResolution.Size;

            // A pending ROI change is pushed to the camera first. A status of 1 is handled as
            // failure: the last error is read, the window is recentred and the frame is dropped
            // before the stopwatch restarts.
            if (roiManager.ROIChanged)
            {
                int status = JHCap.CameraSetROI(_cameraID, roiManager.ActualROI.X,
                    roiManager.ActualROI.Y,
                    roiManager.ActualROI.Width,
                    roiManager.ActualROI.Height);

                if (status == 1)
                {

                    int errorCode = 0;
                    status = JHCap.CameraGetLastError(ref errorCode);
                    roiManager.CenterROI();
                    return 0;
                }
            }

            long frameTime = _stopWatch.ElapsedMilliseconds;
            _stopWatch.Restart();

            // Zero-millisecond intervals and the first frame are skipped. Otherwise a 25 ms
            // interval gives 40 FPS.
            if (frameTime > 0 && _realFramesNumber > 1)
                _fps = 1000.0 / frameTime;

            // Milliseconds times 1000 gives microseconds: a 25 ms interval adds 25000.
            _lastTimestamp += frameTime * 1000;

            // A frame whose height differs from the ROI height marks the ROI as changed, so the
            // next processed frame re-sends it. The host buffer is cleared and this frame is
            // dropped.
            if (roiManager.ActualROI.Height != height)
            {
                roiManager.ROIChanged = true;
                JHCap.CameraClearHostBuffer(_cameraID);
                return 0;
            }
            else
                roiManager.ROIChanged = false;



            int dataframeFull = 0;
            int dataframe = 0;

            // The full buffer is sized for 32-bit ISP output at the delivered width and height.
            // The output buffer is sized for 8-bit data.
            int iResult = JHCap.CameraGetISPImageBufferSize(_cameraID, ref dataframeFull, width, height, (int)Format.B32);
            iResult = JHCap.CameraGetImageBufferSize(_cameraID, ref dataframe, (int)Format.B8);

            if (rawImageData == null || rawImageData.Length != dataframe)
            {
                rawImageData = new byte[dataframe];
                rawImageDataFull = new byte[dataframeFull];
            }


            lock (_elaborationLocker)
            {
                fixed (byte* p = rawImageDataFull)
                {
                    IntPtr pRawBuffer = new IntPtr(p);

                    int iFormatRet = JHCap.CameraISP(_cameraID, pImageBuffer, pRawBuffer, width, height, (int)Format.B32);

                    fixed (byte* p2 = rawImageData)
                    {
                        byte* pBayer = (byte*)pRawBuffer.ToPointer();
                        // Takes one byte per pixel from the ISP output, using a stride of 4. The
                        // 8-bit size counts pixels, so the loop runs once per pixel.
                        for (int i = 0; i < dataframe; i++)
                        {
                            byte* pT = pBayer + i * 4;
                            byte* pS = p2 + i;

                            *pS = *pT;
                        }

                        // The frame is disposed when the analyzer returns, and pRawBuffer points
                        // into a fixed buffer that is only pinned inside this scope. The analyzer
                        // must therefore copy what it keeps, and it must be set before streaming
                        // starts.
                        using (BeldaRelRawCameraFrame data = new BeldaRelRawCameraFrame(
                                                rawImageData,
                                                _lastTimestamp,
                                                cameraRoi.Size,
                                                cameraResolution,
                                                cameraRoi,
                                                pRawBuffer,
                                                IntPtr.Zero,
                                                CameraFrameSource.JSH,
                                                Technology.DARK))
                        {
                            _beldaRelNewFrameAnalyzerCallBack(data);
                        }                        
                    }
                }
            }

            // The host buffer is cleared after each processed frame. _totalFrames counts only
            // frames that reached the analyzer.
            JHCap.CameraClearHostBuffer(_cameraID);
            _totalFrames++;

            return 0;
        }

        /// <summary>
        /// Retries once a second after the first attempt. Exceptions are swallowed so a failed
        /// probe only costs an attempt. The loop stops on detection or when the attempt limit is
        /// reached.
        /// </summary>
        private void _threadCheckPresenzaCamera()
        {
            do
            {
                
                if (_cameraConnectionAttempts > 0)
                    System.Threading.Thread.Sleep(1000);
                try
                {
                    _checkPresenzaCamera();
                }
                catch (Exception ex)
                {
                    var s = ex.Message;
                }

                _cameraConnectionAttempts++;
            } while (_isCameraPresent == false && _cameraConnectionAttempts < _maxCameraConnectionAttempts);

        }

        private void _checkPresenzaCamera()
        {
            int result = 0;
            // JHCap returns 0 for success. Detection needs both success and at least one device.
            result = JHCap.CameraGetCount(ref _devicesTotalNumbers);
            


            if (_devicesTotalNumbers > 0 && result == 0)
            {
                //Connesso a unico dispositivo
                _cameraID = 0;
                bool isRequiredCamera = true;

                StringBuilder name = new StringBuilder();
                StringBuilder model = new StringBuilder();
                result = JHCap.CameraGetName(_cameraID, name, model);
                _cameraName = name.ToString();
                _cameraModel = model.ToString();

                if (isRequiredCamera)
                {
                    _isCameraPresent = true;
                    _writeLineOnConsole("Camera Found: " +_cameraModel+" - " + _cameraName);
                }
            }
        }

        /// <summary>
        /// Lists every resolution the camera reports, then selects the 1280×1024 mode as a
        /// precondition. FindIndex returns -1 when that mode is absent, and the array access then
        /// throws. The chosen size is widened to 1408, so the ROI manager gets the first listed
        /// resolution plus a 1408×1024 working area.
        /// </summary>
        private void _getCameraCapabilities(int cameraID)
        {
            int w = 0;
            int h = 0;
            int n = 0;
            int r = 0;
            r = JHCap.CameraGetResolutionCount(cameraID, ref n);
            _cameraResolutions = new Size[n];

            for (int i = 0; i < n; i++)
            {
                JHCap.CameraGetResolution(cameraID, i, ref w, ref h);
                _cameraResolutions[i] = new Size(w, h);
            }

            _cameraResolutionIndex = Array.FindIndex(_cameraResolutions, s => s.Width == 1280 && s.Height == 1024);
            _cameraResolution = _cameraResolutions[_cameraResolutionIndex];
            _cameraResolution.Width = _widthROIStart;
            _roiManager = new BeldaRelROIManager(_cameraResolutions[0], _cameraResolution, Point.Empty);
        }

        private void _updateRoi()
        {
            if (!_changeROI)
            {
            }
        }

        private void _resetRoi()
        {
            if (!_changeROI)
            {
                _roiManager.ResetROI();
            }
        }
        /// <summary>
        /// Sets the camera option and resolution mode, selects the resolution index found by
        /// _getCameraCapabilities, and mirrors the image horizontally. Only the mirror call's code
        /// decides the result.
        /// </summary>
        private bool _setCameraExposureSettings_DEFAULT()
        {
            int r = 0;
            r = JHCap.CameraSetOption(_cameraID, 1);
            r = JHCap.CameraSetResolutionMode(_cameraID, 0);

            int w = 0;
            int h = 0;

            r = JHCap.CameraSetResolution(_cameraID, _cameraResolutionIndex, ref w, ref h);

            r = JHCap.CameraSetMirrorX(_cameraID, true); 
            return r == 0 ? true : false;
        }
        private bool _setImageConfigurations_DEFAULT()
        {
            return this.SetImageConfigurations_DARK();
        }

        #region Format
        /// <summary>
        /// Takes the 256-entry palette of an 8bpp indexed bitmap and maps each index i to the gray
        /// colour (i, i, i): index 128, for example, becomes mid gray. The palette can then be
        /// applied to one-byte-per-pixel frames.
        /// </summary>
        private void _createGrayPaletteForFrame()
        {
            // Create a bitmap object for accessing the palette
            Bitmap TempBmp = new Bitmap(1, 1,
          System.Drawing.Imaging.PixelFormat.Format8bppIndexed);


            // Access the palette and store in variable
            ColorPalette Pal = TempBmp.Palette;
            Color[] PalEntries = Pal.Entries;
            // Create a grayscale palette
            for (int i = 0; i < 256; i++)
            {
                PalEntries[i] = Color.FromArgb(i, i, i);
            }

            _grayPalette = Pal;

            
        }
        public ColorPalette GrayPalette { get { return _grayPalette; } }
        private ColorPalette _grayPalette;
        #endregion

        private void _writeLineOnConsole(string Text)
        {
            // Because _compilazioneAttuale always returns Release, this writes nothing.
            if (_compilazioneAttuale != Compilazione.Release)
                Console.WriteLine(Text);
        }
        void IDisposable.Dispose()
        {
        }
        #endregion
    }

}
