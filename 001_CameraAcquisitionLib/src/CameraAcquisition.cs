/*
 * Drives one camera through the Spinnaker SDK. CheckCamera finds a camera through a ManagedSystem
 * and sets IsCameraPresent. After that, each ToggleCamera call alternately starts and stops
 * acquisition. While acquiring, a background grab thread pulls each frame, converts it to 8-bit
 * mono, copies its pixels into a managed byte buffer and passes them to AnalyzerCallback inside a
 * CameraFrame. The ROI members only rewrite VirtualRoi, which travels with every frame; the sensor
 * window itself is set once by _setCameraSize. Dispose stops the loop, joins the thread and
 * releases the camera and the system.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using SpinnakerNET;
using SpinnakerNET.GenApi;
#endregion
namespace CameraAcquisitionLib
{
    public class SpinManager : IDisposable
    {
        #region Insert
        double totalCicles = 0;
        #endregion

        #region Enums
        internal enum Compilazione
        {
            Debug = 0,
            Stage = 1,
            Release = 2,
        }

        const double deltaSecondsCicle = 128;
        public enum BoadType
        {
            EyeTLike = 0,
            First = 1
        }

        /// <summary>
        /// Multiplies seconds by 10,000,000 and truncates the fraction, so 0.25 gives 2500000; zero
        /// or negative input gives 0.
        /// </summary>
        static ulong SecondsToUlong(float value) => value > 0 ? (ulong)(value * 10000000) : 0;
        /// <summary>
        /// Divides by 10,000,000 in float, so 2500000 gives 0.25.
        /// </summary>
        static float UlongToSeconds(ulong value) => value / 10000000f;
        #endregion ENUMS

        /// <summary>
        /// Static, so every instance shares it. ImageCallback reallocates it when its length
        /// differs from the converted frame, and _releaseImagesBuffers sets it to null after each
        /// frame, so a new array is made on the next frame.
        /// </summary>
        static byte[] rawImageData;
        const bool USE_DELEGATE_ACQUISITION = false;
        Process _currentProcess;
        int _devicesTotalNumbers;

        /// <summary>
        /// Reads null while no camera object exists; writing null stores false through
        /// GetValueOrDefault.
        /// </summary>
        public bool? AcquisitionFrameRateEnable
        {
            get => camera?.AcquisitionFrameRateEnable.Value;
            set => camera.AcquisitionFrameRateEnable.Value = value.GetValueOrDefault();
        }
        public double? AcquisitionFrameRate
        {
            get => camera?.AcquisitionFrameRate.Value;
            // If the enable flag isn't already true, it is switched on first and the rate is
            // written after it; a null value writes 0.
            set
            {
                if (AcquisitionFrameRateEnable == true) camera.AcquisitionFrameRate.Value = value.GetValueOrDefault();
                else
                {
                    AcquisitionFrameRateEnable = true;
                    camera.AcquisitionFrameRate.Value = value.GetValueOrDefault();

                }
            }
        }

        /// <summary>
        /// Reads the camera node directly, so it throws while camera is null.
        /// </summary>
        public double MaxAcquisitionFrameRate => camera.AcquisitionFrameRate.Max;
        Compilazione _compilazioneAttuale => Compilazione.Release;

        #region AUTO
        #endregion AUTO
        bool _init = false;
        IManagedCamera camera;
        /// <summary>
        /// Null until a camera has been found.
        /// </summary>
        public string CameraSerialID => IsCameraPresent ? camera.DeviceSerialNumber.ToString() : null;
        #region PROPERTIES
        /// <summary>
        /// Static and replaced by each GetNextImage call in GrabLoop; GrabLoop disposes it at the
        /// end of every pass.
        /// </summary>
        static IManagedImage rawImage = null;
        IManagedImage processedImage = null;
        ManagedImageProcessor imageProcessor = null;
        #region Proprietà autogenerate
        #endregion
        #endregion

        #region QUEUE
        #endregion QUEUE

        #region CAMERA STREAMING RELATED
        /// <summary>
        /// Loop flag that GrabLoop checks at every pass. Clearing it in ToggleCamera or Dispose
        /// ends the thread after its current pass.
        /// </summary>
        bool m_grabImages;
        Thread m_grabThread;
        bool valid = false;
        /// <summary>
        /// Registered ROI movement callback
        /// </summary>
        Action _moveROICallback = null;
        #endregion CAMERA STREAMING RELATED
        #region CAMERA
        int _cameraConnectionAttempts = 0;
        public int CameraConnectionAttempts => _cameraConnectionAttempts;
        int _cameraID = -1;
        /// <summary>
        /// With int.MaxValue, _threadCheckPresenzaCamera keeps retrying once a second until a
        /// camera is found.
        /// </summary>
        int _maxCameraConnectionAttempts = int.MaxValue;
        #endregion CAMERA
        #region CAMERA STATUS RELATED
        bool _isCameraPresent = false;
        /// <summary>
        /// Set true only by CheckCamera and _checkPresenzaCamera, and false only by Dispose. It
        /// gates ToggleCamera and the ROI and feature setters.
        /// </summary>
        public bool IsCameraPresent
        { get; private set; }

        bool _isAcquiring = false;
        public bool IsAcquiring => _isAcquiring;


        /// <summary>
        /// Incremented once for each frame that survives conversion, whether or not a callback is
        /// set.
        /// </summary>
        ulong _totalFrames = 0;
        public ulong TotalFrames => _totalFrames;
        long _realFramesNumber;


        #endregion CAMERA STATUS RELATED

        #region PROPERTIES

        #region DEFAULT CAMERA FEATURE VALUES
        public int DefaultExposure { get; set; } = 270;
        public int DefaultGamma { get; set; } = 1444;
        public int DefaultShutter { get; set; } = 171;
        public int DefaultGain { get; set; } = 500;
        #endregion DEFAULT CAMERA FEATURE VALUES
        #region APPROX ALGO LEVI
        #endregion APPROX ALGO LEVI
        #region IMAGE
        Technology _technology = 0;
        int _deltaTSampling = 43; // Default suggested for 23Hz
        /// <summary>
        /// A set value of 0 falls back to the default of 43.
        /// </summary>
        public uint DeltaTSampling { get { return (uint)_deltaTSampling; } set { _deltaTSampling = value > 0 ? (int)value : 43; } }
        bool _autoTSampling = true;
        public bool AutoTSampling { get { return _autoTSampling; } set { _autoTSampling = value; } }
        public int MaxWidth { get; set; } = 1280;
        public int MaxHeight { get; set; } = 720;
        double _fps = 0;
        nint _pictureBoxHandle = IntPtr.Zero;
        public nint PictureBoxHandle { get => _pictureBoxHandle; set => _pictureBoxHandle = value; }
        public Technology FrameTechnology => _technology;
        /// <summary>
        /// Rounded to a whole number; _fps is written only by ImageCallback.
        /// </summary>
        public double FPS => Math.Round(_fps, 0);
        bool _isFullSizeFrame;
        public bool IsFullSizeFrame { get => _isFullSizeFrame; private set => _isFullSizeFrame = value; }
        ulong _lastTimestamp;
        double lastSeconds;
        ulong timestampPGRLast;
        nint pointerTargetGlobal;
        object lockObj = new object();
        #endregion IMAGE

        #region WEBCAM LIKE API COMPATIBLE
        #endregion WEBCAM LIKE API COMPATIBLE

        #region ROI
        Rectangle _actual_ROI;
        public Rectangle ROI => _actual_ROI;
        int _heightROI = 300;
        /// <summary>
        /// The setter is ignored while no camera is present or when the value is unchanged. There
        /// is no range check; a new height is pushed into VirtualRoi through _updateRoi.
        /// </summary>
        public int HeightROI
        {
            get => _heightROI;
            set
            {
                if (IsCameraPresent && _heightROI != value)
                {
                    _heightROI = value;

                    _updateRoi();
                }
            }
        }
        int _widthROI;
        /// <summary>
        /// Accepted only when the current ROI X plus the new width fits in MaxWidth. With X 0 and
        /// MaxWidth 1280, widths up to 1280 pass and 1281 is ignored.
        /// </summary>
        public int WidthROI { get => _widthROI; set { if (IsCameraPresent && _actual_ROI.X + value <= MaxWidth) if (_widthROI != value) { _widthROI = value; _updateRoi(); } } }
        int _verticalOffsetROI;
        public int VerticalOffsetROI
        {
            get => _verticalOffsetROI;
            set
            {
                if (IsCameraPresent)
                {
                    // The work runs on a separate task, so the setter returns before the offset is
                    // applied. Example with MaxHeight 720 and height 300: maxOffset is 420, so 500
                    // becomes 420, 211 becomes 210 and -5 becomes 0.
                    Task daEseguire = new Task(() =>
                    {
                        int maxOffset = MaxHeight - _heightROI;
                        int validOffset = value < 0 ? 0 : value > maxOffset ? maxOffset : value;
                        // Check if value is divisible by 2
                        if (validOffset % 2 != 0) validOffset -= validOffset % 2;
                        // Also rewrites when IsFullSizeFrame is true, so repeating the same offset
                        // after a reset or centring still leaves full-size mode.
                        if (_verticalOffsetROI != validOffset || IsFullSizeFrame)
                        {
                            _verticalOffsetROI = validOffset;
                            IsFullSizeFrame = false;
                            _updateRoi();

                        }
                    });
                    daEseguire.Start();
                }
            }
        }
        #endregion ROI
        #region OFFSETS

        int _horizontalOffsetROI;

        private Size _acquisitionFrameSize = new Size(1920, 1080);
        /// <summary>
        /// Empty without a camera; otherwise it is the size of the ROI read from the last converted
        /// frame, not the VirtualRoi.
        /// </summary>
        public Size AcquisitionFrameSize
        {
            get
            {
                if (!IsCameraPresent) return Size.Empty;
                else {  return _actual_ROI.Size; }

            }
        }
        #endregion OFFSETS
        #region ADJUST CAMERA MANAGER FEATURE
        public bool GainAuto
        {
            // True only when the node string equals the Continuous enum name; false without a
            // camera.
            get => IsCameraPresent && camera != null? camera.GainAuto.Value == GainAutoEnums.Continuous.ToString() : false;
            set
            {
                if (IsCameraPresent && camera != null)
                {
                    try
                    {

                        // Write errors are printed to the console and the setting is left as it
                        // was.
                        camera.GainAuto.Value = value ? GainAutoEnums.Continuous.ToString() : GainAutoEnums.Off.ToString();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                }
            }
        }
        public double ExposureTime
        {
            // Reads the node directly, so it throws while camera is null.
            get { return camera.ExposureTime.Value;  }
            set

            {
                // The new time is written only while auto exposure is Off and the ExposureAuto
                // node is writable; otherwise the value is dropped without notice.
                if (camera.ExposureAuto.Value == ExposureAutoEnums.Off.ToString())
                {
                    if (camera.ExposureAuto.IsWritable)
                    {
                        camera.ExposureTime.Value = value;
                    }
                }
            }
        }
        public double Gain
        {
            get
            {
                // Returns uint.MaxValue as a marker when no camera is available.
                return IsCameraPresent && camera != null? camera.Gain.Value :  uint.MaxValue;
            }
            set
            {
            }
        }

        #endregion ADJUST CAMERA MANAGER FEATURE

        #region OBSERVER TO ANALYZER
        BoadType _boardToUse = BoadType.First;
        public BoadType BoardToUse { get => _boardToUse; set => _boardToUse = value; }

        #endregion OBSERVER TO ANALYZER

        #region SCIENTIFIC ACQUISITION CALLBACK
        /// <summary>
        /// Invoked on the grab thread once per frame. The CameraFrame is disposed as soon as the
        /// call returns, and any exception from the callback is swallowed.
        /// </summary>
        Action<CameraFrame> analyzerCallback;
        public Action<CameraFrame> AnalyzerCallback { get => analyzerCallback; set => analyzerCallback = value; }
        #endregion SCIENTIFIC ACQUISITION CALLBACK

        public double CameraFPS => camera.AcquisitionFrameRate.Value;
        System.Drawing.Imaging.ColorPalette _grayPalette;
        public System.Drawing.Imaging.ColorPalette GrayPalette => _grayPalette;

        #endregion PROPERTIES

        /// <summary>
        /// Stores the frame limits and prepares images, palette and process priority. No camera is
        /// searched here; CheckCamera must run before ToggleCamera has any effect.
        /// </summary>
        public SpinManager(int maxWidth = 1280, int maxHeight = 720)
        {
            MaxHeight = maxHeight;
            MaxWidth = maxWidth;
            _initCostruttore();
        }

        void _initCostruttore()
        {
            // processedImage must be non-null before the first frame, because ImageCallback locks
            // on it before replacing it.
            rawImage = new ManagedImage();
            processedImage = new ManagedImage();
            _writeLineOnConsole("Check Camera Presence");
            _createGrayPaletteForFrame();
            _currentProcess = Process.GetCurrentProcess();
            // Raises the whole process to the priority set in CameraManagerSettings.
            _currentProcess.PriorityClass = CameraManagerSettings.CurrentProcessPriority;
            _currentProcess.PriorityBoostEnabled = true;
        }
        /// <summary>
        /// Created once per instance and disposed at the end of Dispose.
        /// </summary>
        private readonly ManagedSystem _system = new ManagedSystem();


        /// <summary>
        /// Returns true whenever no exception escapes, including when no camera is present and
        /// nothing happens. It returns false only when a step throws.
        /// </summary>
        public bool ToggleCamera()
        {
            try
            {
                bool present = IsCameraPresent;
                if (present)
                {
                    if (!_isAcquiring)
                    {
                        if (!camera.IsInitialized()) camera.Init();
                        m_grabImages = true;
                        // The strobe lines are configured on a pool thread while setup continues
                        // here.
                        Task.Run(() => setGPIOStrobe());
                        _widthROI = MaxWidth;
                        _virtualRoi = new Rectangle(0, 0, MaxWidth, MaxHeight);
                        // This centred value is overwritten just below, so the first ROI always
                        // starts at Y = 0.
                        _verticalOffsetROI = MaxHeight / 2 - _heightROI / 2;
                        // Because width was just set to MaxWidth, this yields 0: (1280 - 1280) >>
                        // 1. The shift binds after the subtraction.
                        _horizontalOffsetROI = MaxWidth - _widthROI >> 1;
                        _verticalOffsetROI = 0;
                        _setROIPosition(camera, new Rectangle(_horizontalOffsetROI, _verticalOffsetROI, _widthROI, _heightROI));
                        // Fixes the sensor window to MaxWidth by MaxHeight, centred, before
                        // streaming begins.
                        _setCameraSize(MaxWidth, MaxHeight);
                        camera.BeginAcquisition();
                        // Created before the grab thread starts, because ImageCallback calls
                        // Convert on it for every frame.
                        imageProcessor = new ManagedImageProcessor();
                        m_grabImages = true;
                        StartGrabLoop();
                        // _init enables the per-frame timing in ImageCallback.
                        _init = true;
                        _isAcquiring = true;
                    }
                    else if (_isAcquiring)
                    {
                        // Clearing the flag ends the grab loop. The thread is not joined here; the
                        // 500 ms pause comes before EndAcquisition and DeInit.
                        m_grabImages = false;
                        _isAcquiring = false;
                        setGPIOStrobe(false);
                        Thread.Sleep(500);
                        camera.EndAcquisition();
                        camera.DeInit();
                    }
                }
                return true;
            }
            catch { return false; }
        }


        /// <summary>
        /// Stops streaming first if the camera is streaming or Width isn't writable. Offsets are
        /// zeroed before the size is written, then the window is centred. With WidthMax 1920 and
        /// 1280, OffsetX becomes 320; with HeightMax 1080 and 720, OffsetY becomes 180. On error,
        /// only a message is printed and the settings already written stay.
        /// </summary>
        void _setCameraSize(int maxWidth, int maxHeight) {
            try
            {
                if (camera.IsStreaming() || !camera.Width.IsWritable) camera.EndAcquisition();
                camera.OffsetX.Value = 0;
                camera.OffsetY.Value = 0;
                camera.Width.Value = maxWidth;
                camera.Height.Value = maxHeight;
                camera.OffsetX.Value = (camera.WidthMax.Value - maxWidth) / 2;
                camera.OffsetY.Value = (camera.HeightMax.Value - maxHeight) / 2;
            }
            catch (Exception e) { Console.WriteLine("Error Resolution"); }
        }

        /// <summary>
        /// Switches exposure and gain to continuous auto and fixes the frame rate to fps. It
        /// returns false if any write throws, leaving earlier writes in place.
        /// </summary>
        public bool SetImageConfigurations_DARK(int fps)
        {
            try
            {
                Thread.Sleep(100);
                camera.ExposureAuto.Value = ExposureAutoEnums.Continuous.ToString();
                camera.GainAuto.Value = ExposureAutoEnums.Continuous.ToString();
                camera.AcquisitionFrameRateEnable.Value = true;
                camera.AcquisitionFrameRate.Value = fps;
                return true;
            }
            catch (Exception) { return false; }

        }

        #region CICLO DI VITA
        #region ROI STATIC METHODS
        /// <summary>
        /// Starts from _actual_ROI, the ROI read from the last frame, so X and Width come from
        /// there. It marks the frame as full size and stores the result only in VirtualRoi.
        /// </summary>
        public bool SetCentralROI(Action callback = null)
        {
            _moveROICallback = callback;
            Rectangle ROI = _actual_ROI;
            ROI.Y = (MaxHeight / 2) - (_heightROI / 2);
            // The band keeps the height _heightROI and is centred vertically. For example, with 720
            // and 300 it starts at Y = 210.
            ROI.Height = _heightROI;
            _verticalOffsetROI = ROI.Y;
            _isFullSizeFrame = true;
            _setROIPosition(camera, ROI);
            return true;
        }
        /// <summary>
        /// Reapplies the current offset, height and width to VirtualRoi through _updateRoi; the
        /// callback is only stored.
        /// </summary>
        public bool SetLowerROI(Action callback = null)
        {
            _moveROICallback = callback;
            _updateRoi();
            return true;
        }
        /// <summary>
        /// Same steps as SetLowerROI: the current values are reapplied and the callback is stored.
        /// </summary>
        public bool SetUpperROI(Action callback = null)
        {
            _moveROICallback = callback;
            _updateRoi();
            return true;
        }
        /// <summary>
        /// The reset runs on a task, so the ROI may still be unchanged when this returns true.
        /// </summary>
        public bool ResetROI(Action callback = null)
        {
            _moveROICallback = callback;
            _resetRoi();
            return true;
        }
        #endregion ROI STATIC METHODS
        /// <summary>
        /// Marked as a background thread, so it does not keep the process alive on exit.
        /// </summary>
        void StartGrabLoop()
        {
            m_grabThread = new Thread(GrabLoop)
            {
                IsBackground = true
            };
            m_grabThread.Start();


        }
        /// <summary>
        /// Thread Flags
        /// </summary>
        bool streaming => camera.IsStreaming();

        Rectangle _virtualRoi;
        public Rectangle VirtualRoi { get => _virtualRoi; set => _virtualRoi = value; }
        volatile bool _setROIWorking = false;
        /// <summary>
        /// Each pass takes one of three paths. When streaming and no ROI change is flagged, it
        /// grabs and processes a frame. When not streaming, it restarts the camera through
        /// handlefail. When an ROI change is flagged, it clears the flag and skips one grab.
        /// Spinnaker errors are ignored; other errors add a 50 ms pause.
        /// </summary>
        void GrabLoop()
        {
            while (m_grabImages)
            {
                if (!_setROIWorking && streaming)
                {
                    try
                    {
                        rawImage = camera.GetNextImage();
                        ImageCallback();
                    }
                    catch (SpinnakerNET.SpinnakerException e)
                    {
                    }
                    catch (System.Exception e) 
                    {
                        Thread.Sleep(50);
                    }
                }
                else if (!streaming)
                {
                    try { handlefail(); }
                    catch (Exception e) { }
                }
                else
                {
                    _setROIWorking = false;
                }
                // Runs on every pass, including passes that fetched no new image.
                rawImage.Dispose();
            }
        }
        /// <summary>
        /// A full DeInit, Init and BeginAcquisition cycle with 10 ms pauses; any exception is
        /// swallowed by GrabLoop.
        /// </summary>
        void handlefail()
        {
            camera.DeInit();
            Thread.Sleep(10);
            camera.Init();
            Thread.Sleep(10);
            camera.BeginAcquisition();
        }
        /// <summary>
        /// Turns the current rawImage into a CameraFrame for the analyzer, keeping frame timing and
        /// counters up to date.
        /// </summary>
        private unsafe void ImageCallback()
        {
            Thread.CurrentThread.Priority = CameraManagerSettings.ThreadElaborationPriority;
            // Acquisition Time
            ulong timestampPGR = rawImage.TimeStamp;
            // Example: a timestamp of 25,000,000 gives 2.5 seconds.
            double secondsPGR = (double)timestampPGR / 10000000;
            // Let Os Sync So We avid multiple Access 
            lock (processedImage) { lock (rawImage) { try{ processedImage = imageProcessor.Convert(rawImage, PixelFormatEnums.Mono8);  }  catch(Exception e) {camera.EndAcquisition(); Thread.Sleep(100); camera.BeginAcquisition(); return; }  } }
            IManagedImage usableImage = processedImage;
            Rectangle actualROI = _getROIFromImage(usableImage);
            Size MAX_ROI = new Size(MaxWidth ,MaxHeight );
            // True when this frame's ROI equals the previous frame's; _actual_ROI is updated just
            // after the comparison.
            bool isFullSize = actualROI == _actual_ROI;
            _actual_ROI = actualROI;
         
            if (_init)
            {
              
                // Updated only when the ROI is unchanged, from the gap between this and the
                // previous frame timestamp, so a frame after an ROI change keeps the old _fps.
                if (isFullSize) { _fps = (1.0 / (secondsPGR - lastSeconds)) * 100.0; }  //Calcolo fps

                lastSeconds = secondsPGR;
                timestampPGRLast = timestampPGR;
                // Stored in milliseconds, so 2.5 seconds becomes 2500.
                _lastTimestamp = (ulong)(secondsPGR * 1000);
            }



            // Points into the converted image's native memory, which stays usable until
            // processedImage is disposed below.
            IntPtr processedImagePtr = new IntPtr((void*)usableImage.NativeData);
            if (rawImageData == null || rawImageData.Length != (int)usableImage.DataSize)
            {
                {
                    rawImageData = new byte[usableImage.DataSize];
                    // pointerTargetGlobal holds the address of the new array's first element and
                    // is passed on to CameraFrame.
                    pointerTargetGlobal = Marshal.UnsafeAddrOfPinnedArrayElement(rawImageData, 0);
                }

            }

            // A zero-length frame skips the copy and callback, but the counters below still
            // increase.
            if (rawImageData.Length != 0)
            {
                lock (rawImageData)
                {

                    Marshal.Copy(processedImagePtr, rawImageData, 0, rawImageData.Length);
                    Size RAW_ROI = rawImageData.Length == 1555456 ? new Size(MAX_ROI.Width, MAX_ROI.Height) : new Size(_actual_ROI.Width, _actual_ROI.Height);//Assumiamo che se la descrizione della immagine è la dimensione massima allora lo gestiamo come un full frame

                    try
                    {
                        // The pointer argument is the buffer's start address plus its length, that
                        // is, the address just past its last byte.
                        using (CameraFrame lastFrame = new CameraFrame(rawImageData, _lastTimestamp, RAW_ROI, MAX_ROI, VirtualRoi, pointerTargetGlobal + rawImageData.Length, IntPtr.Zero))
                        {
                            analyzerCallback?.Invoke(lastFrame);
                        }
                    }
                    catch { }
                }
            }
            // After the callback returns, the raw image is released, the byte buffer reference is
            // cleared and the converted image is disposed.
            _releaseImagesBuffers();
            processedImage.Dispose();
            _totalFrames++;
            _realFramesNumber++;
        }

        #region Imposta Tempo di esposizione
        #endregion

        /// <summary>
        /// The first attempt runs at once and each later one after one second, with exceptions
        /// ignored. It stops when a camera is present or the attempt limit is reached.
        /// </summary>
        void _threadCheckPresenzaCamera() { do { if (_cameraConnectionAttempts > 0) Thread.Sleep(1000); try { CheckCamera(); } catch (Exception) { } _cameraConnectionAttempts++; }while (!IsCameraPresent && _cameraConnectionAttempts < _maxCameraConnectionAttempts); }
        void _checkPresenzaCamera()
        {
            ManagedCameraList cameraList = _system.GetCameras();
            _devicesTotalNumbers = cameraList.Count;
            if (_devicesTotalNumbers <= 0) return;
            // Takes the first listed camera when none is held; CheckCamera takes the last, which
            // matters only when several are connected.
            if (camera == null) camera = cameraList[0];
            // A null serial number is taken as a sign that the camera still needs Init.
            if (camera.DeviceSerialNumber == null) camera.Init();
            IsCameraPresent = true;
            _writeLineOnConsole($"Camera Found: {camera.DeviceManufacturerInfo} - SN:{camera.DeviceSerialNumber}");
        }
        /// <summary>
        /// Line0 is made an output driven Off. Line2 is made an output driven by ExposureActive
        /// when lightsOn is true, else Off. Line3 is then selected and set to output Off. If
        /// LineSelector is still null after a 50 ms wait, only the last two writes run.
        /// </summary>
        public void setGPIOStrobe(bool lightsOn = true)
        {
            if (camera.LineSelector == null) Thread.Sleep(50);
            if (camera.LineSelector != null)
            {
                camera.LineSelector.Value = LineSelectorEnums.Line0.ToString();
                camera.LineMode.Value = LineModeEnums.Output.ToString();
                camera.LineSource.Value = LineSourceEnums.Off.ToString();
                camera.LineSelector.Value = LineSelectorEnums.Line2.ToString();
                camera.LineMode.Value = LineModeEnums.Output.ToString();
                camera.LineSource.Value = lightsOn ? LineSourceEnums.ExposureActive.ToString() : LineSourceEnums.Off.ToString();
                camera.LineSelector.Value = LineSelectorEnums.Line3.ToString();
            }

            camera.LineMode.Value = LineModeEnums.Output.ToString();
            camera.LineSource.Value = LineSourceEnums.Off.ToString();
        }


        #endregion
        #region ROI / OFFSETS

        /// <summary>
        /// Records the rectangle in VirtualRoi, which travels with each CameraFrame; the camera's
        /// own size and offsets are not written here.
        /// </summary>
        void _setROIPosition(IManagedCamera c, Rectangle ROI) { VirtualRoi = ROI; }

        /// <summary>
        /// Skipped while a reset task is running. Otherwise it keeps VirtualRoi's X and replaces Y,
        /// Height and Width with the stored fields.
        /// </summary>
        void _updateRoi()
        {
            if (_taskChangeROI == null || _taskChangeROI.Status != TaskStatus.Running)
            {
                Rectangle newROI = VirtualRoi;
                newROI.Y = _verticalOffsetROI;
                newROI.Height = _heightROI;
                newROI.Width = _widthROI;
                _isFullSizeFrame = false;
                _setROIPosition(camera, newROI);
            }
        }
        /// <summary>
        /// Only this method assigns _taskChangeROI, so a second reset requested while one is
        /// running is ignored. The reset sets Y to 0 and the height to MaxHeight.
        /// </summary>
        void _resetRoi()
        {
            if (_taskChangeROI == null || _taskChangeROI.Status != TaskStatus.Running)
            {
                _taskChangeROI = new Task(() =>
                {
                    Rectangle newROI = VirtualRoi;
                    newROI.Y = 0;
                    newROI.Height = MaxHeight;
                    _verticalOffsetROI = newROI.Y;
                    _isFullSizeFrame = true;
                    _setROIPosition(camera, newROI);
                });
                _taskChangeROI.Start();
            }
        }
        Task _taskChangeROI;
        /// <summary>
        /// Built from the offset and size metadata carried by the converted image.
        /// </summary>
        Rectangle _getROIFromImage(IManagedImage image)
        {
            int offsetY = (int)image.OffsetY;
            int offsetX = (int)image.OffsetX;
            int height = (int)image.Height;
            int width = (int)image.Width;
            return new Rectangle(offsetX, offsetY, width, height);
        }
        /// <summary>
        /// Any exception during release is swallowed so the grab thread keeps running.
        /// </summary>
        void _releaseImagesBuffers()
        {
            try
            {
                rawImage?.Release();
                rawImageData = null;
                processedImage?.Dispose();
            }
            catch (System.Exception) { }
        }
        #endregion ROI / OFFSETS

        double lastTimestampSeconds = -1;
        /// <summary>
        /// Fills a 256-entry palette where entry i is the gray colour (i, i, i), taken from a 1×1
        /// 8-bit indexed bitmap.
        /// </summary>
        void _createGrayPaletteForFrame()
        {
            Bitmap b = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            ColorPalette cp = b.Palette;
            Color[] entries = cp.Entries;
            for (int i = 0; i < 256; i++) entries[i] = Color.FromArgb(i, i, i);
            _grayPalette = cp;
        }

        #region TOOLS
        /// <summary>
        /// Console output depends on the build mode reported by _compilazioneAttuale.
        /// </summary>
        void _writeLineOnConsole(string Text)
        {
            if (_compilazioneAttuale != Compilazione.Release)
                System.Console.WriteLine(Text);
        }


        #endregion TOOLS


        /// <summary>
        /// Returns false when no camera is listed. Otherwise it keeps the camera it already holds
        /// or takes the last one listed, initialises it if its serial is null, and returns true. It
        /// never clears IsCameraPresent.
        /// </summary>
        public bool CheckCamera()
        {
            #region Main Loop

            ManagedCameraList cameraList = _system.GetCameras();

            _devicesTotalNumbers = cameraList.Count;
            #region No Camera Found
            if (_devicesTotalNumbers <= 0)
            {
                return false;
            }
            #endregion No Camera Found
            #region Camera Found
            #region Camera Null Check

            if (camera == null) camera = cameraList.Last();
            if (camera.DeviceSerialNumber == null) camera.Init();
            #endregion Camera Null Check
            IsCameraPresent = true;
            _writeLineOnConsole($"Camera Found: {camera.DeviceManufacturerInfo} - SN:{camera.DeviceSerialNumber}");

            #endregion Camera Found
            #endregion Main Loop
            #region ADVANCED
            #endregion ADVANCED
            return IsCameraPresent;
        }
        #region ADVANCED FUNCTIONS
        #endregion ADVANCED FUNCTIONS


        /// <summary>
        /// Explicit implementation, so it runs only through an IDisposable reference or a using
        /// block. Streaming is ended before joining the grab thread and checked again afterwards.
        /// Spinnaker errors are swallowed, so IsCameraPresent is cleared and the system is disposed
        /// even when they occur.
        /// </summary>
        void IDisposable.Dispose()
        {
            m_grabImages = false;
            _isAcquiring = false;
            try
            {
                if (camera != null && camera.IsStreaming()) camera.EndAcquisition();
                m_grabThread?.Join();
                if (camera != null)
                {
                    if (camera.IsStreaming()) camera.EndAcquisition();
                    if (camera.IsInitialized()) camera.DeInit();
                    camera.Dispose();
                    camera = null;
                }
            }
            catch (SpinnakerException) { }
            IsCameraPresent = false;
            _system.Dispose();
        }
    }
}
