/*
 * Drives a single FlyCapture2 camera from detection to per-frame delivery. A background task
 * started by the constructor polls the bus until a non-GigE camera is connected. ToggleCamera then
 * configures strobes, image properties and a centred ROI, starts capture and spawns a grab thread.
 * That thread retrieves each frame, converts it to 8-bit mono and mirrors it horizontally in a
 * shared pinned buffer. It wraps the result in a BeldaRelRawCameraFrame for the registered
 * callback. ROI changes stop and restart capture, and the _setROIWorking flag pauses the grab loop
 * meanwhile.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using FlyCapture2Managed;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace CameraAcquisitionLib
{
    public class PGRCameraManager : IDisposable
    {
        /// <summary>
        /// Number of 128-second wraps seen so far in the camera timestamp; it only grows, so
        /// converted times keep increasing across wraps.
        /// </summary>
        private double totalCicles = 0;
        /// <summary>
        /// Previous frame's unwrapped timestamp in seconds; starts at -1 so the first frame never
        /// counts as a wrap.
        /// </summary>
        private double lastTimestampSeconds = -1;
        private const double deltaSecondsCicle = 128;
        /// <summary>
        /// Converts seconds to ticks of 10,000,000 per second, clamping non-positive input to 0;
        /// for example 1.5f gives 15,000,000.
        /// </summary>
        private static ulong SecondsToUlong(float value) => value > 0 ? (ulong) (value * 10000000) : 0;
        /// <summary>
        /// Inverse of SecondsToUlong: 25,000,000 ticks gives 2.5 seconds.
        /// </summary>
        private static float UlongToSeconds(ulong value) => value / 10000000f;

        /// <summary>
        /// Must be called exactly once per frame, in frame order, because it updates the wrap
        /// counter and the last-seen value as a side effect.
        /// </summary>
        private double imageTimeStampToSeconds(FlyCapture2Managed.TimeStamp timestamp)
        {
            // The count and offset form a fraction of a second added to whole seconds; for example
            // cycleSeconds 5, cycleCount 4000, cycleOffset 0 gives 5 + 4000 / 8000 = 5.5 s.
            double timestampSeconds = timestamp.cycleSeconds + ((timestamp.cycleCount + timestamp.cycleOffset / 3072d) / 8000d);
            // A drop means the counter wrapped: last 127.9 and now 0.05 raises totalCicles to 1,
            // so the method returns 0.05 + 128 = 128.05.
            if(timestampSeconds < lastTimestampSeconds) totalCicles++;
            lastTimestampSeconds = timestampSeconds;
            return timestampSeconds + totalCicles * deltaSecondsCicle;
        }

        internal enum Compilazione
        {
            Debug,
            Stage,
            Release
        }

        #region Variables

        #region Private and Internal variables

        /// <summary>
        /// Always returns Release, so _writeLineOnConsole prints nothing.
        /// </summary>
        private Compilazione _compilazioneAttuale
        {
            get
            {
                return Compilazione.Release;
            }
        }

        /// <summary>
        /// Lazily creates a per-process CPU counter. It divides the reading by the core count so
        /// the result is a share of the whole machine: 200% on 8 cores reports 25. A new
        /// PerformanceCounter's first NextValue returns 0.
        /// </summary>
        private float CurrentCPUusage
        {
            get
            {
                if (_cpuCounter == null)
                    _cpuCounter = new PerformanceCounter("Process", "% Processor Time", _currentProcess.ProcessName);

                float usage = _cpuCounter.NextValue() / Environment.ProcessorCount;
                Console.WriteLine(string.Format("process CPU {0}%", usage.ToString()));
                return usage;
            }
        }

        /// <summary>
        /// Serialises the asynchronous vertical-offset updates queued by the VerticalOffsetROI
        /// setter.
        /// </summary>
        object lockObj = new object();
        /// <summary>
        /// Static, so it is shared by every instance. The grab thread fills it with RetrieveBuffer
        /// and converts it into m_processedImage.
        /// </summary>
        static ManagedImage m_rawImage;
        ManagedImage m_processedImage;

        /// <summary>
        /// Bitmap rebuilt on every frame over the pinned rawImageData memory, used to mirror the
        /// frame in place.
        /// </summary>
        static Bitmap _imageRotation;
        CameraInfo m_camera_info;

        Process _currentProcess = null;

        int _cameraID = -1;
        bool valid = false;
        /// <summary>
        /// Sensor limits and step sizes for Mode0. They are loaded by ToggleCamera and read by the
        /// ROI setters and the centring code, so those values are zero before the first start.
        /// </summary>
        FlyCapture2Managed.Format7Info cameraFmt7Info;
        int _devicesTotalNumbers = 0;
        /// <summary>
        /// Effectively unbounded, so the detection task keeps retrying once per second until a
        /// camera appears.
        /// </summary>
        int _maxCameraConnectionAttempts = int.MaxValue;
        bool _init = false;
        FlyCapture2Managed.ManagedCameraBase m_camera = null;

        /// <summary>
        /// Loop condition of the grab thread. ToggleCamera clearing it ends GrabLoop after the
        /// current iteration.
        /// </summary>
        bool m_grabImages;
        Thread m_grabThread;

        FlyCapture2Managed.TimeStamp timestampPGRLast;
        /// <summary>
        /// Address of the pinned rawImageData array, kept alongside it and refreshed whenever the
        /// array is reallocated.
        /// </summary>
        IntPtr pointerTargetGlobal;

        PerformanceCounter _cpuCounter = null;

        Action _moveROICallback = null;

        System.Drawing.Imaging.ColorPalette _grayPalette;

        Rectangle _actual_ROI;

        int _cameraConnectionAttempts = 0;
        bool _isCameraPresent = false;
        bool _isAcquiring = false;
        ulong _totalFrames = 0;
        /// <summary>
        /// Stored default sampling interval. The DeltaTSampling setter also falls back to this
        /// value 43 when given 0.
        /// </summary>
        int _deltaTSampling = 43;
        bool _autoTSampling = true;
        IntPtr _pictureBoxHandle = IntPtr.Zero;
        Technology _technology = Technology.DARK;
        double _fps = 0;
        bool _isFullSizeFrame = false;
        /// <summary>
        /// Requested ROI size and offsets. They are applied to the camera by _updateRoi,
        /// SetCentralROI and ToggleCamera; _actual_ROI holds what frames actually report.
        /// </summary>
        int _heightROI = 300;
        int _widthROI = 1200;
        int _verticalOffsetROI = 0;
        int _horizontalOffsetROI = 0;
        Size _acquisitionFrameSize = new Size(1920, 1080);
        BoadType _boardToUse = BoadType.EyeTLike;
        Action<BeldaRelRawCameraFrame> _beldaRelNewFrameAnalyzerCallBack = null;

        #endregion Private and Internal variables

        #region Public variables

        /// <summary>
        /// Returns null until detection has connected a camera.
        /// </summary>
        public string CameraSerialID => _isCameraPresent == true ? m_camera_info.serialNumber.ToString() : null;
        public int CameraConnectionAttempts => _cameraConnectionAttempts;
        public bool IsCameraPresent => _isCameraPresent;
        public bool IsAcquiring => _isAcquiring;
        public ulong TotalFrames => _totalFrames;

        public uint DeltaTSampling
        {
            get => (uint)_deltaTSampling;
            // Zero is treated as invalid and replaced by 43.
            set => _deltaTSampling = (value > 0 ? (int)value : 43);
        }

        public bool AutoTSampling
        {
            get => _autoTSampling;
            set => _autoTSampling = value;
        }

        public IntPtr PictureBoxHandle
        {
            get => _pictureBoxHandle;
            set => _pictureBoxHandle = value;
        }

        public Technology FrameTechnology => _technology;
        /// <summary>
        /// Rounded to whole frames per second; it stays 0 until two consecutive frames with the
        /// same ROI arrive after ToggleCamera has finished starting.
        /// </summary>
        public double FPS => Math.Round(_fps, 0);

        public bool IsFullSizeFrame => _isFullSizeFrame;
        public Rectangle ROI => _actual_ROI;

        /// <summary>
        /// Ignored without a camera or when unchanged. Otherwise the new height is applied at once
        /// through _updateRoi, with the stored vertical offset and width.
        /// </summary>
        public int HeightROI
        {
            get => _heightROI;
            set
            {
                if (_isCameraPresent == false)
                    return;

                if (_heightROI == value)
                    return;

                _heightROI = value;
                _updateRoi();
            }
        }

        public int WidthROI
        {
            get => _widthROI;
            set
            {
                if (_isCameraPresent == false)
                    return;
                // Rejects widths that would extend past the sensor edge from the current X offset:
                // X 360 with maxWidth 1920 accepts at most 1560.
                if (_actual_ROI.X + value > cameraFmt7Info.maxWidth)
                    return;
                if (_widthROI == value)
                    return;

                _widthROI = value;
                _updateRoi();
            }
        }

        public int VerticalOffsetROI
        {
            get => _verticalOffsetROI;

            // Returns immediately. The clamped value is applied later on a pool task under
            // lockObj, so reading the property right after setting it may still return the old
            // offset.
            set
            {
                if (_isCameraPresent == false)
                    return;

                Task.Factory.StartNew(delegate
                {
                    lock (lockObj)
                    {
                    // Clamps to [0, maxHeight - height]; with maxHeight 1080 and height 300, a
                    // request of 900 becomes 780 and -5 becomes 0.
                    int maxOffset = (int)cameraFmt7Info.maxHeight - _heightROI;
                    int newValue = value < 0 ? 0 : value > maxOffset ? maxOffset : value;

                    long rest;
                    // Rounds down to the camera's vertical step: with a step of 4, 395 becomes
                    // 392.
                    if ((rest = newValue % cameraFmt7Info.imageVStepSize) != 0)
                        newValue -= (int)rest;

                    // An unchanged offset is still reapplied when the frame is full-size, so
                    // leaving a ResetROI frame always shrinks it back to the ROI height.
                    if (_verticalOffsetROI == newValue && _isFullSizeFrame == false)
                        return;

                    _verticalOffsetROI = newValue;
                    _isFullSizeFrame = false;
                    _updateRoi();
                    }
                });
            }
        }

        /// <summary>
        /// Size of the ROI reported by the most recent frame, not the requested width and height.
        /// </summary>
        public Size AcquisitionFrameSize => _isCameraPresent == true ? _actual_ROI.Size : Size.Empty;

        public bool GainAuto
        {
            get
            {
                if (_isCameraPresent == false || m_camera == null)
                    return false;

                var prop = m_camera.GetProperty(PropertyType.Gain);
                return prop.autoManualMode;
            }

            // Asking for the default mode (auto) writes the stored default gain property. Asking
            // for the other mode writes a fixed value one third of the way through the range:
            // limits [0, 900] give 300.
            set
            {
                if (_isCameraPresent == false || m_camera == null)
                    return;

                CameraProperty p;
                if (value == _defaultGain.autoManualMode)
                    p = _defaultGain;
                else
                {
                    var limits = GainLimits;
                    p = new CameraProperty(PropertyType.Gain)
                    {
                        autoManualMode = value,
                        valueA = limits[0] + (limits[1] - limits[0]) / 3
                    };
                }
                m_camera.SetProperty(p);
            }
        }

        public uint Gain
        {
            get
            {
                // uint.MaxValue signals that no camera is connected.
                if (_isCameraPresent == false || m_camera == null)
                    return uint.MaxValue;

                var prop = m_camera.GetProperty(PropertyType.Gain);
                return prop.valueA;
            }

            set
            {
                if (_isCameraPresent == false || m_camera == null)
                    return;

                // Manual values are ignored while the camera's gain is in auto mode.
                if (GainAuto)
                    return;

                var p = new CameraProperty(PropertyType.Gain)
                {
                    autoManualMode = false,
                    valueA = value
                };

                m_camera.SetProperty(p);
            }
        }

        public uint[] GainLimits
        {
            get
            {
                if (_isCameraPresent == false || m_camera == null)
                    return null;

                var prop = m_camera.GetPropertyInfo(PropertyType.Gain);
                return new uint[] { prop.min, prop.max };
            }
        }

        public bool ShutterAuto
        {
            get
            {
                if (_isCameraPresent == false || m_camera == null)
                    return false;

                var prop = m_camera.GetProperty(PropertyType.Shutter);
                return prop.autoManualMode;
            }

            // Asking for the default mode (manual) writes the stored default shutter. Otherwise it
            // writes the midpoint of the limits: [10, 1000] gives (1010 >> 1) = 505.
            set
            {
                if (_isCameraPresent == false || m_camera == null)
                    return;

                CameraProperty p;
                if (value == _defaultShutter.autoManualMode)
                    p = _defaultShutter;
                else
                {
                    var limits = ShutterLimits;
                    p = new CameraProperty(PropertyType.Shutter)
                    {
                        autoManualMode = value,
                        valueA = (limits[0] + limits[1]) >> 1,
                    };
                }
                m_camera.SetProperty(p);
            }
        }

        public uint Shutter
        {
            get
            {
                if (_isCameraPresent == false || m_camera == null)
                    return uint.MaxValue;

                var prop = m_camera.GetProperty(PropertyType.Shutter);
                return prop.valueA;
            }

            set
            {
                if (_isCameraPresent == false || m_camera == null)
                    return;
                // Applies only while gain is in its default mode. The value is written with the
                // opposite of the default gain's auto flag, so the shutter is set manually.
                if (GainAuto != _defaultGain.autoManualMode)
                    return;

                var p = new CameraProperty(PropertyType.Shutter)
                {
                    autoManualMode = !_defaultGain.autoManualMode,
                    valueA = value,
                    valueB = 0
                };
                m_camera.SetProperty(p);
            }
        }

        public uint[] ShutterLimits
        {
            get
            {
                if (_isCameraPresent == false || m_camera == null)
                    return null;

                var prop = m_camera.GetPropertyInfo(PropertyType.Shutter);
                return new uint[] { prop.min, prop.max };
            }
        }

        public uint[] ExposureLimits
        {
            get
            {
                if (_isCameraPresent == false || m_camera == null)
                    return null;

                var prop = m_camera.GetPropertyInfo(PropertyType.AutoExposure);
                return new uint[] { prop.min, prop.max };
            }
        }

        public enum BoadType
        {
            EyeTLike,
            First
        }

        public BoadType BoardToUse
        {
            get => _boardToUse;
            set => _boardToUse = value;
        }

        public Action<BeldaRelRawCameraFrame> BeldaRelNewFrameAnalyzerCallBack
        {
            get => _beldaRelNewFrameAnalyzerCallBack;
            set => _beldaRelNewFrameAnalyzerCallBack = value;
        }

        public System.Drawing.Imaging.ColorPalette GrayPalette => _grayPalette;

        #endregion Public variables

        #region Static Variables

        /// <summary>
        /// Static pinned copy of the processed frame, shared with the Bitmap and passed to the
        /// frame callback. It is reallocated only when the processed data size changes.
        /// </summary>
        static byte[] rawImageData = null;
        static GCHandle rawImageDataHandle;
        private const bool USE_DELEGATE_ACQUISITION = false;
        /// <summary>
        /// Default property values written by the _setImageConfigurations_* methods and by the
        /// GainAuto and ShutterAuto setters when the default mode is requested.
        /// </summary>
        static CameraProperty _defaultExposure = new CameraProperty(PropertyType.AutoExposure)
        {
            onOff = true,
            autoManualMode = true,
            valueA = 270
        };
        static CameraProperty _defaultGamma = new CameraProperty(PropertyType.Gamma)
        {
            onOff = false,
            valueA = 1444,
        };
        static CameraProperty _defaultShutter = new CameraProperty(PropertyType.Shutter)
        {
            autoManualMode = false,
            valueA = 171,
        };
        static CameraProperty _defaultGain = new CameraProperty(PropertyType.Gain)
        {
            autoManualMode = true,
            valueA = 358,
        };

        #endregion Static Variables

        #endregion Variables

        #region Init

        public PGRCameraManager()
        {
            _initCostruttore();
        }

        /// <summary>
        /// Connects nothing directly. It allocates image buffers and the gray palette and raises
        /// process priority, then starts the detection task, so IsCameraPresent becomes true
        /// asynchronously.
        /// </summary>
        void _initCostruttore()
        {
            m_rawImage = new ManagedImage();
            m_processedImage = new ManagedImage();

            _writeLineOnConsole("Check Camera Presence");

            _createGrayPaletteForFrame();

            _currentProcess = Process.GetCurrentProcess();
            _currentProcess.PriorityClass = CameraManagerSettings.CurrentProcessPriority;
            _currentProcess.PriorityBoostEnabled = true;

            var _checkCameraTask = new Task(_threadCheckPresenzaCamera);
            _checkCameraTask.Start();
        }

        /// <summary>
        /// Starts acquisition when a camera is present and idle, and stops it when acquiring; with
        /// no camera it does nothing and returns true. Any exception is logged and reported as
        /// false.
        /// </summary>
        public bool ToggleCamera()
        {
            try
            {
                if (_isCameraPresent == true && _isAcquiring == false)
                {
                    m_grabImages = true;

                    // Embedded timestamp and ROI position must be on: _callbackManageImage reads
                    // the timestamp, and _getROIFromImage reads the frame's offsets from the image
                    // metadata.
                    EmbeddedImageInfo imageInfo = m_camera.GetEmbeddedImageInfo();
                    imageInfo.timestamp.onOff = true;
                    imageInfo.ROIPosition.onOff = true;
                    m_camera.SetEmbeddedImageInfo(imageInfo);

                    _setGPIOStrobe(ref m_camera, _technology == Technology.DARK);
                    // Loaded before the ROI is computed below, which divides these sensor limits.
                    cameraFmt7Info = ((ManagedCamera)m_camera).GetFormat7Info(Mode.Mode0, ref valid);
                    if (_boardToUse == BoadType.EyeTLike)
                        _ = _setImageConfigurations_DEFAULT_EyeTLike(ref m_camera);
                    else if (_boardToUse == BoadType.First)
                        _ = _setImageConfigurations_DEFAULT_First(ref m_camera);

                    bool success;

                    // Capture and the grab thread start before the ROI is set, so the first frames
                    // can arrive at the previous camera geometry.
                    m_camera.StartCapture();
                    m_grabImages = true;
                    StartGrabLoop();

                    // Centres the ROI: maxHeight 1080 and height 300 give 540 - 150 = 390;
                    // maxWidth 1920 and width 1200 give 720 >> 1 = 360.
                    _verticalOffsetROI = ((int)cameraFmt7Info.maxHeight >> 1) - (_heightROI >> 1);
                    _horizontalOffsetROI = ((int)cameraFmt7Info.maxWidth - _widthROI) >> 1;
                    success = _setROIPosition(m_camera, new Rectangle(_horizontalOffsetROI, _verticalOffsetROI, _widthROI, _heightROI));

                    // Frame-rate and timestamp bookkeeping in _callbackManageImage only starts
                    // once this is set.
                    _init = true;
                    _isAcquiring = true;
                }
                else if (_isCameraPresent == true && _isAcquiring == true)
                {
                    m_grabImages = false;
                    _isAcquiring = false;

                    // Turns the lights off through the strobe setup before the capture stops; the
                    // pause gives the grab loop time to leave its current iteration.
                    _setGPIOStrobe(ref m_camera, true, false);
                    Thread.Sleep(500);
                    m_camera.StopCapture();
                }
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reapplies the board's default exposure, gamma, shutter and gain; it requires a connected
        /// camera.
        /// </summary>
        public bool SetImageConfigurations_DARK()
        {
            if (_boardToUse == BoadType.EyeTLike)
                _ = _setImageConfigurations_DEFAULT_EyeTLike(ref m_camera);
            else if (_boardToUse == BoadType.First)
                _ = _setImageConfigurations_DEFAULT_First(ref m_camera);

            return true;
        }

        /// <summary>
        /// Both boards take the same path and only rewrite the default shutter.
        /// </summary>
        public bool SetImageConfigurations_BRIGHT()
        {
            if (_boardToUse == BoadType.EyeTLike)
                _ = _setImageConfigurations_BRIGHT_EyeTLikeEFirst(ref m_camera);
            else if (_boardToUse == BoadType.First)
                _ = _setImageConfigurations_BRIGHT_EyeTLikeEFirst(ref m_camera);

            return true;
        }

        /// <summary>
        /// Has no effect unless acquiring, and then the requested technology is not stored either.
        /// </summary>
        public void SetTechnology(Technology technology = Technology.DARK)
        {
            if (IsAcquiring)
            {
                _technology = technology;

                // On the First board only strobe source 2 is changed, with polarity 0 for DARK and
                // 1 otherwise.
                if (BoardToUse == BoadType.First)
                {
                    m_camera.SetGPIOPinDirection(2, 1);

                    StrobeControl strobe = new StrobeControl()
                    {
                        delay = technology == Technology.DARK ? 0 : 0,
                        onOff = true,
                        duration = 0,
                        source = 2,
                        polarity = technology == Technology.DARK ? (uint)0 : 1
                    };
                    m_camera.SetStrobe(strobe);
                }
                else if (BoardToUse == BoadType.EyeTLike)
                {
                    var _managementCamera = (ManagedCamera)m_camera;
                    // DARK reruns the full EyeTLike GPIO setup. Other values switch strobes 0 and
                    // 3 off and drive pin 1 as an output with strobe 1 on.
                    if (technology == Technology.DARK)
                    {
                        _setGPIOEyeTechLike();
                    }
                    else
                    {
                        StrobeControl strobe0 = new StrobeControl()
                        {
                            delay = 0,
                            onOff = false,
                            duration = 0,
                            source = 0,
                            polarity = 1
                        };
                        m_camera.SetStrobe(strobe0);

                        StrobeControl strobe3 = new StrobeControl()
                        {
                            delay = 0,
                            onOff = false,
                            duration = 0,
                            source = 3,
                            polarity = 1
                        };
                        m_camera.SetStrobe(strobe3);

                        m_camera.SetGPIOPinDirection(1, 1);
                        StrobeControl strobe1 = new StrobeControl()
                        {
                            delay = 0,
                            onOff = true,
                            duration = 0,
                            source = 1,
                            polarity = 1
                        };
                        m_camera.SetStrobe(strobe1);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the centred ROI synchronously on the caller's thread, keeping the current X
        /// offset and width. The callback is only stored in _moveROICallback.
        /// </summary>
        public bool SetCentralROI(Action callback = null)
        {
            _moveROICallback = callback;
            var newROI = _actual_ROI;

            newROI.Y = (int)cameraFmt7Info.maxHeight / 2 - _heightROI / 2;
            // The Y offset is set to half the sensor height minus half the ROI height, e.g. 1080 / 2
            // - 300 / 2 = 390. The height is the configured ROI height.
            newROI.Height = _heightROI;
            // Stored so that later _updateRoi calls and VerticalOffsetROI comparisons start from
            // the centred offset.
            _verticalOffsetROI = newROI.Y;

            _isFullSizeFrame = false;
            _setROIPosition(m_camera, newROI);

            return true;
        }

        /// <summary>
        /// Both this and SetUpperROI reapply the stored offset, height and width through
        /// _updateRoi.
        /// </summary>
        public bool SetLowerROI(Action callback = null)
        {
            _moveROICallback = callback;
            _updateRoi();
            return true;
        }

        public bool SetUpperROI(Action callback = null)
        {
            _moveROICallback = callback;
            _updateRoi();
            return true;
        }

        /// <summary>
        /// Starts a full-height reset on a separate task and returns before it completes.
        /// </summary>
        public bool ResetROI(Action callback = null)
        {
            _moveROICallback = callback;
            _resetRoi();
            return true;
        }
        #endregion Init

        #region Core

        #region Grab Loop

        void StartGrabLoop()
        {
            m_grabThread = new Thread(GrabLoop);
            m_grabThread.IsBackground = true;
            m_grabThread.Start();
        }

        volatile bool _setROIWorking = false;
        /// <summary>
        /// Runs on a background thread until m_grabImages is cleared. While _setROIPosition is
        /// reconfiguring the camera it polls every 50 ms instead of retrieving buffers.
        /// </summary>
        void GrabLoop()
        {
            while (m_grabImages)
            {
                if (_setROIWorking == false)
                {
                    try
                    {
                        // Blocks until the next frame is available; errors, including ones raised
                        // while capture is stopped, are logged and the loop continues.
                        m_camera.RetrieveBuffer(m_rawImage);

                        _callbackManageImage();

                        // Forces a collection after every frame, which also collects the per-frame
                        // Bitmap created in _callbackManageImage.
                        GC.Collect();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error: " + ex.Message);
                    }
                }
                else
                {
                    Thread.Sleep(50);
                }
            }
        }
        #endregion Grab Loop

        /// <summary>
        /// Processes the frame just retrieved into m_rawImage: timestamp, mono conversion, ROI and
        /// frame-rate bookkeeping, a mirrored copy into the pinned buffer, then the callback.
        /// Buffers are released and counters advanced at the end.
        /// </summary>
        private unsafe void _callbackManageImage()
        {
            Thread.CurrentThread.Priority = CameraManagerSettings.ThreadElaborationPriority;

            var currentTimestamps = m_rawImage.timeStamp;
            // Called before conversion so every retrieved frame, including one whose conversion
            // fails, updates the wrap tracking.
            var currentimestampSeconds = imageTimeStampToSeconds(currentTimestamps);

            lock (m_processedImage)
            {
                lock (m_rawImage)
                {
                    try
                    {
                        m_rawImage.Convert(FlyCapture2Managed.PixelFormat.PixelFormatMono8, m_processedImage);
                    }
                    catch (Exception ex)
                    {
                        // A failed conversion restarts capture and drops the frame without
                        // releasing buffers or counting it.
                        m_camera.StopCapture();
                        Thread.Sleep(100);
                        m_camera.StartCapture();
                        Console.Write(ex.Message);
                        return;
                    }
                }
            }
            var rawActualROI = _getROIFromImage(m_processedImage);
            var camera_Size = new Size((int)cameraFmt7Info.maxWidth, (int)cameraFmt7Info.maxHeight);

            // FPS is computed only when the ROI matches the previous frame, so the interval never
            // spans a reconfiguration. Timestamps 10.000 and 10.025 give 1 / 0.025 = 40.
            bool isStatic = rawActualROI == _actual_ROI;
            _actual_ROI = rawActualROI;

            if(_init)
            {
                if (isStatic)
                {
                    _fps = 1d / (currentimestampSeconds - lastSeconds);
                }
                lastSeconds = currentimestampSeconds;
                timestampPGRLast = currentTimestamps;
                // Unwrapped frame time converted to whole milliseconds; 12.3456 s becomes 12345.
                _lastTimestamp = (ulong) (currentimestampSeconds * 1000);
            }

            var pointer = (IntPtr)m_processedImage.data;

            // Reallocates and re-pins the shared buffer only when the frame size changes, freeing
            // the previous pin first so the old array can be collected.
            if (rawImageData == null || rawImageData.Length != m_processedImage.dataSize)
            {
                if (rawImageDataHandle.IsAllocated)
                    rawImageDataHandle.Free();
                rawImageData = new byte[m_processedImage.dataSize];
                rawImageDataHandle = GCHandle.Alloc(rawImageData, GCHandleType.Pinned);
                pointerTargetGlobal = rawImageDataHandle.AddrOfPinnedObject();
            }


            if (rawImageData != null && rawImageData.Length > 0)
            {
                lock (rawImageData)
                {
                    Marshal.Copy(pointer, rawImageData, 0, rawImageData.Length);
                    // The Bitmap uses the pinned array directly as its pixel memory, so the raw
                    // copy above is what it displays. Its width and height come from the ROI
                    // reported by this frame.
                    _imageRotation = new Bitmap(_actual_ROI.Width, _actual_ROI.Height, (int)m_processedImage.stride, PixelFormat.Format8bppIndexed, pointerTargetGlobal);
                    try
                    {
                        // Mirrors left to right. The mirrored pixels are then copied back over
                        // rawImageData, so the callback receives the flipped image.
                        _imageRotation.RotateFlip(RotateFlipType.RotateNoneFlipX);
                        var imageData = _imageRotation.LockBits(new Rectangle(new Point(0, 0), _imageRotation.Size), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
                        Marshal.Copy(imageData.Scan0, rawImageData, 0, rawImageData.Length);
                        _imageRotation.UnlockBits(imageData);

                        // The frame object is disposed as soon as the callback returns, so a
                        // callback must copy anything it needs to keep.
                        using (BeldaRelRawCameraFrame beldaRelFrame = new BeldaRelRawCameraFrame(rawImageData,
                                _lastTimestamp,
                                _actual_ROI.Size,
                                camera_Size,
                                _actual_ROI,
                                pointerTargetGlobal + rawImageData.Length,
                                IntPtr.Zero,
                                CameraFrameSource.PGR,
                                FrameTechnology))
                        {
                            _beldaRelNewFrameAnalyzerCallBack?.Invoke(beldaRelFrame);
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }

            _releaseImagesBuffers();
            _totalFrames++;
            _realFramesNumber++;
        }

        /// <summary>
        /// Retries once per second after the first attempt. It stops when a camera is present or
        /// the attempt count reaches the limit, and logs failed attempts.
        /// </summary>
        void _threadCheckPresenzaCamera()
        {
            do
            {
                if (_cameraConnectionAttempts > 0)
                    Thread.Sleep(1000);
                try
                {
                    _checkPresenzaCamera();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
                _cameraConnectionAttempts++;
            } while (_isCameraPresent == false && _cameraConnectionAttempts < _maxCameraConnectionAttempts);
        }

        /// <summary>
        /// Only the camera at bus index 0 is considered. A GigE camera there is not connected, so
        /// detection keeps retrying.
        /// </summary>
        void _checkPresenzaCamera()
        {
            var busMgr = new ManagedBusManager();
            _devicesTotalNumbers = (int)busMgr.GetNumOfCameras();

            if (_devicesTotalNumbers > 0)
            {
                var camera_found = true;
                ManagedPGRGuid guid_camera_0 = busMgr.GetCameraFromIndex(0);
                m_camera = new ManagedCamera();
                var tipoInterfaccia = busMgr.GetInterfaceTypeFromGuid(guid_camera_0);
                if (tipoInterfaccia != InterfaceType.GigE)
                {
                    m_camera = new ManagedCamera();
                    m_camera.Connect(guid_camera_0);
                    m_camera_info = m_camera.GetCameraInfo();

                    m_camera.ResetStats();
                    // Loads the settings saved in the camera's memory channel 0 before any
                    // configuration from this class is applied.
                    m_camera.RestoreFromMemoryChannel(0);
                }
                else
                    camera_found = false;

                if (camera_found == false) return;
                _isCameraPresent = true;
                _writeLineOnConsole(string.Format("Camera Found: {0} - SN:{1}", m_camera_info.ToString(), m_camera_info.serialNumber));
            }
        }

        #region _func

        /// <summary>
        /// Dispatches to the board-specific trigger and strobe setup; the ref parameter is not
        /// reassigned.
        /// </summary>
        void _setGPIOStrobe(ref ManagedCameraBase m_camera, bool isDark = true, bool lightOn = true)
        {
            var _managementCamera = (ManagedCamera)m_camera;
            if (_boardToUse == BoadType.EyeTLike)
                _setGPIOEyeTechLike(isDark, lightOn);
            else if (_boardToUse == BoadType.First)
                _setGPIOFirst(_managementCamera, isDark, lightOn);
        }

        /// <summary>
        /// Sets the trigger mode and drives pins 0 to 3 as outputs. Strobes 0 and 3 are on only for
        /// lit DARK, strobe 1 only for lit non-DARK, and strobe 2 is always off; with lightOn false
        /// all four are off.
        /// </summary>
        void _setGPIOEyeTechLike(bool isDark = true, bool lightOn = true)
        {
            TriggerMode trigger = new TriggerMode()
            {
                mode = 3,
                onOff = true,
                parameter = 1,
                source = 5
            };
            m_camera.SetTriggerMode(trigger);

            m_camera.SetGPIOPinDirection(0, 1);
            m_camera.SetGPIOPinDirection(1, 1);
            m_camera.SetGPIOPinDirection(2, 1);
            m_camera.SetGPIOPinDirection(3, 1);

            StrobeControl strobe0 = new StrobeControl()
            {
                delay = 2,
                onOff = (lightOn && isDark),
                duration = 1,
                source = 0,
                polarity = 1
            };
            StrobeControl strobe1 = new StrobeControl()
            {
                delay = 0,
                onOff = (lightOn && !isDark),
                duration = 0,
                source = 1,
                polarity = 1
            };
            StrobeControl strobe2 = new StrobeControl()
            {
                delay = 0,
                onOff = false,
                duration = 0,
                source = 2,
                polarity = 0
            };
            StrobeControl strobe3 = new StrobeControl()
            {
                delay = 0,
                onOff = (lightOn && isDark),
                duration = 0,
                source = 3,
                polarity = 1
            };
            m_camera.SetStrobe(strobe0);
            m_camera.SetStrobe(strobe1);
            m_camera.SetStrobe(strobe2);
            m_camera.SetStrobe(strobe3);
        }

        /// <summary>
        /// Drives pins 0 to 3 as outputs. Strobe 0 is off, strobe 1 follows lightOn and strobe 2
        /// follows isDark, so the stop call from ToggleCamera (isDark true, lightOn false) leaves
        /// strobe 2 on.
        /// </summary>
        void _setGPIOFirst(ManagedCamera camera, bool isDark = true, bool lightOn = true)
        {
            TriggerMode trigger = new TriggerMode()
            {
                mode = 3,
                onOff = true,
                parameter = 1
            };
            camera.SetTriggerMode(trigger);

            camera.SetGPIOPinDirection(0, 1);
            camera.SetGPIOPinDirection(1, 1);
            camera.SetGPIOPinDirection(2, 1);
            camera.SetGPIOPinDirection(3, 1);

            StrobeControl strobe0 = new StrobeControl()
            {
                delay = 0,
                onOff = false,
                duration = 0,
                source = 0,
                polarity = 0
            };
            StrobeControl strobe1 = new StrobeControl()
            {
                delay = 0,
                onOff = (lightOn || false),
                duration = 0,
                source = 1,
                polarity = 1
            };
            StrobeControl strobe2 = new StrobeControl()
            {
                delay = 0,
                onOff = isDark,
                duration = 0,
                source = 2,
                polarity = 0
            };
            camera.SetStrobe(strobe0);
            camera.SetStrobe(strobe1);
            camera.SetStrobe(strobe2);
        }

        /// <summary>
        /// Holds the grab loop off and records the current mode, frame rate and Format7 settings.
        /// It stops capture, applies a Mode0 Mono8 Format7 ROI, restores the recorded configuration
        /// if that fails, and restarts capture only if it had been running. It returns false if any
        /// step failed, but keeps going after each failure.
        /// </summary>
        bool _setROIPosition(ManagedCameraBase m_camera, Rectangle ROI)
        {
            var success = true;
            _setROIWorking = true;
            VideoMode videoMode = VideoMode.NumberOfVideoModes;
            FrameRate frameRate = FrameRate.NumberOfFrameRates;
            Format7ImageSettings fullSizeSettings = new Format7ImageSettings();
            uint pPacketSize = 0;
            float pPercentage = 0;
            ManagedCamera _managementCamera = (ManagedCamera)m_camera;

            bool settingsValid = false;

            try
            {
                _managementCamera.GetVideoModeAndFrameRate(ref videoMode, ref frameRate);
            }
            catch (FC2Exception ex)
            {
                success = false;
                Console.WriteLine(ex.Message);
            }
            // Either value left at its sentinel means the current mode could not be read.
            if ((videoMode == VideoMode.NumberOfVideoModes) ||
                (frameRate == FrameRate.NumberOfFrameRates))
            {
                success = false;
            }

            if (videoMode == VideoMode.VideoModeFormat7)
            {
                try
                {
                    _managementCamera.GetFormat7Configuration(fullSizeSettings, ref pPacketSize, ref pPercentage);
                }
                catch (FC2Exception ex)
                {
                    success = false;
                    Console.WriteLine(ex.Message);
                }
            }

            var stopCaptureSuccess = true;
            try
            {
                _managementCamera.StopCapture();
            }
            catch (FC2Exception ex)
            {
                //Manage invalid call when stopping the capture when the camera is already stopped!
                Console.WriteLine(ex.Message);
                // IsochNotStarted means capture was already stopped, so it is not restarted at the
                // end; any other stop error marks the call as failed.
                if (ex.Type == ErrorType.IsochNotStarted)
                {
                    stopCaptureSuccess = false;
                    ex.Dispose();
                }
                else
                {
                    ex.Dispose();
                    success = false;
                }
            }

            try
            {
                Format7ImageSettings fmt7ImageSettings = new Format7ImageSettings()
                {
                    mode = Mode.Mode0,
                    pixelFormat = FlyCapture2Managed.PixelFormat.PixelFormatMono8,
                    offsetX = (uint)ROI.X,
                    offsetY = (uint)ROI.Y,
                    width = (uint)ROI.Width,
                    height = (uint)ROI.Height
                };
                // The recommended packet size from validation is what the new configuration is
                // written with.
                var formatInfo = _managementCamera.ValidateFormat7Settings(fmt7ImageSettings, ref settingsValid);
                _managementCamera.SetFormat7Configuration(fmt7ImageSettings, formatInfo.recommendedBytesPerPacket);
            }
            catch (FC2Exception ex)
            {
                Console.WriteLine(ex.Message);
                try
                {
                    if (videoMode == VideoMode.VideoModeFormat7)
                    {
                        _managementCamera.SetFormat7Configuration(fullSizeSettings, pPacketSize);
                    }
                    else
                    {
                        _managementCamera.SetVideoModeAndFrameRate(videoMode, frameRate);
                    }
                }
                catch (FC2Exception ex2)
                {
                    Console.WriteLine(ex2.Message);
                }
                success = false;
            }

            if (stopCaptureSuccess)
            {
                try
                {
                    m_camera.StartCapture();
                }
                catch (FC2Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    success = false;
                }
            }

            // Cleared on every path so the grab loop resumes even after a failed change.
            _setROIWorking = false;
            return success;
        }

        /// <summary>
        /// Does nothing while a ResetROI task is running. Otherwise it applies the stored offset,
        /// height and width synchronously, keeping the current X offset.
        /// </summary>
        void _updateRoi()
        {
            if (_taskChangeROI != null && _taskChangeROI.Status == TaskStatus.Running) return;

            var newROI = _actual_ROI;
            newROI.Y = _verticalOffsetROI;
            newROI.Height = _heightROI;
            newROI.Width = _widthROI;
            _isFullSizeFrame = false;
            _setROIPosition(m_camera, newROI);
        }

        Task _taskChangeROI;
        /// <summary>
        /// Ignores a new request while the previous reset task is still running. It sets the ROI to
        /// the full sensor height from row 0, keeping X and width, and marks the frame as
        /// full-size.
        /// </summary>
        void _resetRoi()
        {
            if (_taskChangeROI != null && _taskChangeROI.Status == TaskStatus.Running) return;

            _taskChangeROI = new Task(delegate
            {
                var newROI = _actual_ROI;
                newROI.Y = 0;
                newROI.Height = (int)cameraFmt7Info.maxHeight;
                _verticalOffsetROI = newROI.Y;
                _isFullSizeFrame = true;
                _setROIPosition(m_camera, newROI);
            });
            _taskChangeROI.Start();
        }

        bool _setImageConfigurations_DEFAULT_EyeTLike(ref ManagedCameraBase m_camera)
        {
            var _managementCamera = (ManagedCamera)m_camera;

            // Writes the default auto exposure, then two registers, each composed of a shifted
            // high field plus a low value. It then writes gamma, shutter and gain in that order.
            _managementCamera.SetProperty(_defaultExposure);

            uint writeValue = 0;
            writeValue += 1 << 20;
            writeValue += 400;
            m_camera.WriteRegister(0x1088, writeValue);

            writeValue = 0;
            writeValue += 10 << 16;
            writeValue += 400;
            m_camera.WriteRegister(0x10A0, writeValue);

            _managementCamera.SetProperty(_defaultGamma);

            _managementCamera.SetProperty(_defaultShutter);

            _managementCamera.SetProperty(_defaultGain);

            return true;
        }

        bool _setImageConfigurations_DEFAULT_First(ref ManagedCameraBase m_camera)
        {
            var _managementCamera = (ManagedCamera)m_camera;

            _managementCamera.SetProperty(_defaultExposure);

            uint writeValue = 0;
            // The high part of this register value is the lower exposure limit shifted left by 12,
            // so it reads the limits from the connected camera.
            writeValue += ExposureLimits[0] << 12;
            writeValue += 350;
            m_camera.WriteRegister(0x1088, writeValue);

            _managementCamera.SetProperty(_defaultGamma);

            _managementCamera.SetProperty(_defaultShutter);

            _managementCamera.SetProperty(_defaultGain);
            return true;
        }

        bool _setImageConfigurations_BRIGHT_EyeTLikeEFirst(ref ManagedCameraBase m_camera)
        {
            var _managementCamera = (ManagedCamera)m_camera;
            _managementCamera.SetProperty(_defaultShutter);
            return true;
        }

        /// <summary>
        /// Decodes the embedded ROI position with the machine's byte order. The first two bytes are
        /// the Y offset and the next two are the X offset, so on little-endian X 360 and Y 390
        /// arrive as 360 * 65536 + 390 = 23593350. Size comes from the image's columns and rows.
        /// </summary>
        Rectangle _getROIFromImage(ManagedImage image)
        {
            byte[] data = BitConverter.GetBytes(image.imageMetadata.embeddedROIPosition);
            int roiYOffset = BitConverter.ToUInt16(data, 0);
            int roiXOffset = BitConverter.ToUInt16(data, 2);
            return new Rectangle(roiXOffset, roiYOffset, (int)image.cols, (int)image.rows);
        }

        /// <summary>
        /// Releases both frame buffers after each processed frame.
        /// </summary>
        void _releaseImagesBuffers()
        {
            m_rawImage?.ReleaseBuffer();
            m_processedImage?.ReleaseBuffer();
        }

        /// <summary>
        /// Takes a palette from a throwaway 1x1 indexed bitmap and sets entry i to (i, i, i), so
        /// pixel value i displays as that gray level.
        /// </summary>
        void _createGrayPaletteForFrame()
        {
            Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            var palette = bmp.Palette;
            System.Drawing.Color[] entries = palette.Entries;

            for (int i = 0; i < 256; i++)
            {
                entries[i] = System.Drawing.Color.FromArgb(i, i, i);
            }

            _grayPalette = palette;
        }

        void _writeLineOnConsole(string Text)
        {
            if (_compilazioneAttuale != Compilazione.Release)
                Console.WriteLine(Text);
        }
        #endregion _func
        #endregion Core

        /// <summary>
        /// Disposes only the CPU counter; the camera, the grab thread and the pinned buffer are not
        /// touched here.
        /// </summary>
        void IDisposable.Dispose()
        {
            _cpuCounter?.Dispose();
        }
        /// <summary>
        /// Millisecond time of the last frame, passed to each BeldaRelRawCameraFrame; lastSeconds
        /// is the previous frame's time in seconds, used for the FPS interval.
        /// </summary>
        ulong _lastTimestamp = 0;
        double lastSeconds = 0;
        long _realFramesNumber = 0;
    }
}
