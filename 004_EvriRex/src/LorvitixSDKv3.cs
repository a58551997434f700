using CameraAcquisitionLib;
using GlintPulilAnalyzerLib;
using StrutturaDatiEyeTracker;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Timers;
using ZedGraph;

namespace EvriRex
{
    /// <summary>
    /// All tracker state lives in static fields, so a process holds a single tracker; the camera
    /// callback, the timers and the calibration thread all read and write these same fields.
    /// </summary>
    public static class LorvitixSDKv3
    {
        #region Properties
        /// <summary>
        /// Ritorna la cornice con i risultati dell'analisi.
        /// </summary>
        public static event FrameAcquiredHandler FrameAcquired;

        /// <summary>
        /// Cameramanager object for camera acquisition.
        /// </summary>
        private static SpinManager _cameraManager;

        /// <summary>
        /// Frame info contains the information about glints and pupil extraction.
        /// </summary>
        private static ImageFeaturesClass _frameInfo;

        /// <summary>
        /// Frame analyzer is used to analyze frames and extreact information as specified in the FrameFeaturesExtractor.
        /// </summary>
        private static FrameFeaturesExtractor _frameAnalyzer;

        /// <summary>
        /// Point extractor is used for calibration and for point correction.
        /// </summary>
        private static GazePointExtractor _pointExtractor;

        /// <summary>
        /// Counts frames in a row in which neither eye was found; any frame with at least one eye
        /// puts it back to 0.
        /// </summary>
        private static int _bothEyeNull = 0;

        /// <summary>
        /// Return the current counted frame number.
        /// </summary>
        private static ulong ContatoreFrame => _frameAnalyzer?.TotalFrames ?? 0;

        /// <summary>
        /// One-second timer created on the first analysed frame; each tick runs
        /// ElaborateStatistics.
        /// </summary>
        private static System.Timers.Timer _statsTimer;
        private static DateTime _statisticTime;

        /// <summary>
        /// Pause the point elaboration.
        /// </summary>
        public static bool Pause { get; set; } = false;

        /// <summary>
        /// Temporize point elaboration.
        /// </summary>
        private static PointF PreviousPoint { get; set; }

        /// <summary>
        /// Last point values elaborated.
        /// </summary>
        private static Eye LastLeftEye { get; set; }

        /// <summary>
        /// Last point values elaborated.
        /// </summary>
        private static Eye LastRightEye { get; set; }

        /// <summary>
        /// Flag that is true if the tracker is running.
        /// </summary>
        public static bool Running { get; private set; }

        private static bool _autoMouse = false;

        /// <summary>
        /// Drives the first step of each calibration target: AddPoint enables it, and its Elapsed
        /// handler registers the target with the extractor and starts the polling thread.
        /// </summary>
        private static System.Timers.Timer _progressTimer;
        /// <summary>
        /// Thread running the parameterless Progress loop for the current target; StopCalibration
        /// interrupts it.
        /// </summary>
        private static System.Threading.Thread _threadProgress;
        /// <summary>
        /// Current target in screen pixels, passed to MoveTarget listeners and to
        /// AddCalibrationPoint.
        /// </summary>
        private static Point _calibrationPoint;
        private static TargetNumber _targetNumber;
        /// <summary>
        /// Gate for leaving a target: CalibrationControl opens it once the duration has passed with
        /// enough data, Infinite mode opens it at the start, and Progress closes it again after
        /// each timed target.
        /// </summary>
        private static bool _canChangePoint;
        /// <summary>
        /// Receive the per-eye counts reported by CheckCalibrationPointStatus; they are overwritten
        /// on every check.
        /// </summary>
        private static int _numeroPuntiSx;
        private static int _numeroPuntiDx;
        private static TargetDuration _targetDuration;
        /// <summary>
        /// Target positions as fractions of the screen, in the order they are shown; indexed by how
        /// many calibration points the extractor already holds.
        /// </summary>
        private static List<PointD> _points;
        /// <summary>
        /// For timed durations, checks the current target once its time is up; it stops itself
        /// after one tick and NextPoint restarts it.
        /// </summary>
        private static System.Timers.Timer _timerCalibrationControl;

        /// <summary>
        /// Parameter object contains some information about tracking function.
        /// </summary>
        private static Parameters _parametri = new Parameters();

        /// <summary>
        /// Parameter object contains some information about tracking function.
        /// </summary>
        private static Parameters Parameters { get; set; }

        /// <summary>
        /// Last pupil coordinates of both eyes.
        /// </summary>
        public static EyeData EyeData => new EyeData()
        {
            LeftPupil = Parameters?.LeftEye?.Pupil.Coordinates,
            RightPupil = Parameters?.RightEye?.Pupil.Coordinates
        };

        /// <summary>
        /// Last elaborated gaze point.
        /// </summary>
        public static PointF GazePoint { get; private set; } = new PointF();

        /// <summary>
        /// Current image ROI resolution set.
        /// </summary>
        public static Rectangle ROI => _cameraManager.VirtualRoi;

        /// <summary>
        /// Allow for automatic gain change.
        /// </summary>
        public static bool GainAuto
        {
            set
            {
                _cameraManager.GainAuto = value;
            }
            get
            {
                return _cameraManager.GainAuto;
            }
        }

        /// <summary>
        /// Get/set current device value.
        /// </summary>
        public static double Gain
        {
            get
            {
                // Reading Gain before InitializeEyeTracker has created the camera manager throws
                // here rather than with a null reference.
                if (_cameraManager == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(_cameraManager), "camera manager is null");
                }

                return _cameraManager.Gain;
            }
            set
            {
                if (!(value >= 0 || value <= 30) || _cameraManager == null)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Gain must be between 0 and 30 or camera manager is null");
                }

                _cameraManager.Gain = value;
            }
        }

        /// <summary>
        /// Get/set the active eye to be tracked.
        /// </summary>
        public static EyeToBeUsed EyesToTrack
        {
            get
            {
                // The two EyeToBeUsed enums are cast by their numeric value, so each member must
                // carry the same number in both.
                return (EyeToBeUsed)_pointExtractor.Eye;
            }
            set
            {
                _pointExtractor.Eye = (GlintPulilAnalyzerLib.EyeToBeUsed)value;
            }
        }

        /// <summary>
        /// Get/set the frame rate in the device without acquisition.
        /// </summary>
        public static double? FrameRate
        {
            set
            {
                if (!(value > 0 || (value < MaxFrameRate && _cameraManager != null)))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), $"Frame rate must be between 0 and {MaxFrameRate}");
                }

                _cameraManager.AcquisitionFrameRate = value;
            }
            get
            {
                return _cameraManager.AcquisitionFrameRate;
            }
        }

        /// <summary>
        /// Read only max frame rate value.
        /// </summary>
        public static double MaxFrameRate => _cameraManager.MaxAcquisitionFrameRate;

        /// <summary>
        /// Automatically enable automatic frame rate.
        /// </summary>
        public static bool? FrameRateAuto
        {
            set
            {
                _cameraManager.AcquisitionFrameRateEnable = value;
            }
            get
            {
                return _cameraManager.AcquisitionFrameRateEnable;
            }
        }

        /// <summary>
        /// Get/set UI resolution option.
        /// </summary>
        public static Size ImageUIResolution
        {
            get
            {
                return _frameAnalyzer.RequestedImageUIRes;
            }
            set
            {
                _frameAnalyzer.RequestedImageUIRes = value;
            }
        }

        // <summary>
        /// Get/set value responsiveness of the tracker between 0 and 10.
        /// </summary>
        public static int Smoothness
        {
            get
            {
                // Passed straight to the extractor; no range is checked here.
                return _pointExtractor.Smooth;
            }
            set
            {
                _pointExtractor.Smooth = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Start eye tracker with specified settings.
        /// </summary>
        /// <param name="screenResolution">Starting screen resolution</param>
        /// <param name="dpi">Dot per inch setting</param>
        /// <param name="trackerCode">Integer origining from the station SN, need to be ok</param>
        /// <param name="autoMouse"> if with this initialization the driver should move the mouse</param>
        public static bool InitializeEyeTracker(System.Drawing.Size screenResolution, int dpi, int trackerCode, bool autoMouse = false)
        {
            try
            {
                // StartAcquisition catches its own exceptions, so a camera failure does not reach
                // the catch blocks below, and the license check still runs afterwards.
                StartAcquisition(screenResolution, dpi);
                _autoMouse = autoMouse;
                // The code must equal the value PasswordEncryptionClass derives from the camera
                // serial. IsLicensed gates every frame in ElaborazioneImmagine, so a mismatch also
                // silences frame processing.
                IsLicensed = trackerCode == PasswordEncryptionClass.GetCameraPassword(Convert.ToUInt32(_cameraManager?.CameraSerialID), out bool _, 5);
                if (IsLicensed)
                {
                    return true;
                }
                else
                {
                    // Acquisition is stopped before throwing, so a rejected code leaves no camera
                    // running.
                    StopAcquisition();
                    throw new ArgumentException("Incorrect tracker code.");
                }
            }
            catch (ArgumentException)
            {
                // Only the wrong-code ArgumentException reaches the caller; any other failure is
                // reported as false.
                throw;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Stop the eye tracker and all of its elaborations.
        /// </summary>
        public static bool StopEyeTracker()
        {
            try
            {
                StopAcquisition();
                // Clearing the flag makes any frame still delivered return early in
                // ElaborazioneImmagine.
                IsLicensed = false;
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Normal setting for alghorithm instantiation.
        /// </summary>
        private static void StartAcquisition(System.Drawing.Size screenResolution, int dpi)
        {
            try
            {
                // Objects are built only when missing. A second start after StopAcquisition
                // therefore creates a new camera manager and point extractor but keeps the
                // existing frame analyzer.
                if (_cameraManager == null)
                {
                    _cameraManager = new SpinManager(1280, 720);
                    // Every grabbed frame is delivered to ElaborazioneImmagine through this
                    // callback.
                    _cameraManager.AnalyzerCallback = ElaborazioneImmagine;
                }

                if (_frameAnalyzer == null)
                {
                    // The analyzer is sized to the camera's full sensor and receives three ROI
                    // callbacks, so it can move, reset or set the camera's region of interest
                    // while tracking.
                    _frameAnalyzer = new FrameFeaturesExtractor(new Size(_cameraManager.MaxWidth, _cameraManager.MaxHeight), true);
                    _frameAnalyzer.MoveCameraROI_Callback = _moveCameraROI;
                    _frameAnalyzer.ResetCameraROI_Callback = _resetCameraROI;
                    _frameAnalyzer.SetCameraROI_Callback = _setCameraROI;
                }

                // The camera is started and configured only if CheckCamera found one; without a
                // camera the method still reaches Running = true.
                _cameraManager.CheckCamera();

                if (_cameraManager.IsCameraPresent == true)
                {
                    _cameraManager.ToggleCamera();
                    _cameraManager.SetImageConfigurations_DARK(24);
                }

                if (_pointExtractor == null)
                {
                    _pointExtractor = new GazePointExtractor(screenResolution, dpi);
                    _pointExtractor.GazeModel = GazeCalculationModel.Smart;
                }

                // Calibration settings are applied on every start, including to an extractor that
                // already existed.
                _pointExtractor.SetCalibrationConfiguration(CalibrarionMeanCalculation.Mode2, MinCalibrationPoints: 24, StartTime: 0.3, RealSampleTime: 0.7, timestampDen: 100);

                _statisticTime = DateTime.Now;

                Running = true;
            }
            catch (Exception e)
            {
                // Exceptions are written to the console and not rethrown, leaving Running
                // unchanged if the failure came before it was set.
                Console.Write(e.Message);
            }
        }

        /// <summary>
        /// Stop all of th elaboration and retirn to default settings.
        /// </summary>
        private static void StopAcquisition()
        {
            // Running is cleared first, even when no camera manager exists.
            Running = false;
            if (_cameraManager == null)
            {
                return;
            }
            // ToggleCamera stops acquisition only when the camera is acquiring, because
            // StartAcquisition uses the same call to start it.
            if (_cameraManager.IsAcquiring == true)
            {
                _cameraManager.ToggleCamera();
            }

            // The callback is detached before the manager is dropped, so no further frames reach
            // ElaborazioneImmagine through it. After this, members that read _cameraManager or
            // _pointExtractor, such as ROI or Gain, must not be used until the tracker is started
            // again.
            _cameraManager.AnalyzerCallback = null;
            _cameraManager = null;
            _pointExtractor = null;
            // Both LED levels are set to 0 when tracking stops.
            IrcManager.SetLedStatus(0, 0);
        }

        /// <summary>
        /// Builds a 256-entry grayscale palette for 8-bit indexed bitmaps, as ToBitmap expects.
        /// Entry i becomes the gray (i, i, i), so pixel value 0 shows black and 255 shows white.
        /// </summary>
        private static ColorPalette _createGrayPaletteForFrame()
        {
            ColorPalette palette;
            // ColorPalette cannot be created directly, so the palette is taken from a throw-away
            // 1x1 indexed bitmap, which is disposed right away.
            using (var frmBitmap = new Bitmap(1, 1, PixelFormat.Format8bppIndexed))
            {
                palette = frmBitmap.Palette;
            }

            Color[] entries = palette.Entries;
            for (int i = 0; i < 256; i++)
            {
                entries[i] = Color.FromArgb(i, i, i);
            }

            return palette;
        }

        /// <summary>
        /// Per-second counters: frames with a left eye, frames with a right eye, and all analysed
        /// frames; ElaborateStatistics reads them and zeroes them.
        /// </summary>
        private static int _leftEyeCount = 0;
        private static int _rightEyeCount = 0;
        /// <summary>
        /// Starts the statistics timer on the first analysed frame only; nothing here sets it back
        /// to true, so the timer is created once.
        /// </summary>
        private static bool _firstAcquisition = true;
        private static int _frameCount = 0;
        /// <summary>
        /// Stop flag for the Progress polling loop, set by StopCalibration or when a target is
        /// accepted.
        /// </summary>
        private static bool shouldStop = false;

        /// <summary>
        /// Camera frame handler. Each frame is analysed into features and Parameters, forwarded
        /// with the gaze point to FrameAcquired listeners, stored for EyeData and GazePoint, and
        /// counted for the LED statistics. Every exception is swallowed, so one bad frame does not
        /// end the camera callback.
        /// </summary>
        private static void ElaborazioneImmagine(CameraFrame frame)
        {
            string messaggio = "";
            System.Drawing.Imaging.Encoder myEncoder = System.Drawing.Imaging.Encoder.Quality;
            long quality = 50;
            EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, quality);
            EncoderParameters myEncoderParameters = new EncoderParameters(1);
            myEncoderParameters.Param[0] = myEncoderParameter;
            try
            {
                // No frame is processed until InitializeEyeTracker has accepted the tracker code.
                if (IsLicensed == false)
                    return;
                try
                {
                    // Feature extraction uses the dark technology type; a failure here is ignored
                    // and the rest of the method still runs.
                    _frameInfo = _frameAnalyzer.GetFrameFeatures(frame, out _parametri, TechnologyType.DARK);
                }
                catch (Exception)
                { }

                PointF point = new PointF();

                // Listeners are served only when there are features, at least one subscriber and a
                // frame.
                if (_frameInfo != null && FrameAcquired != null && frame != null)
                {
                    _pointExtractor.AddFrameData(_parametri, frame.SampleTime, out point, out messaggio);

                    // The event carries the gaze point, both eyes, an ImagePlot built from the
                    // analyzer's UI crosses and its reduced-image ratio and size, and the measured
                    // screen distance.
                    FrameAcquiredArgs arg = new FrameAcquiredArgs()
                    {
                        GazePoint = point,
                        LeftEye = _parametri.LeftEye,
                        RightEye = _parametri.RightEye,
                        ImagePlot = new ImagePlot(_frameInfo.ImageUICrosses, _frameInfo.ReducedImgRatio, _frameInfo.UIResolution.Height, _frameInfo.UIResolution.Width),
                        ScreenDistance = _frameInfo.Distance
                    };

                    FrameAcquired?.Invoke(arg);
                }

                // Parameters is published here so the EyeData property reads the latest pupils.
                if (_parametri != null)
                {
                    _pointExtractor.AddFrameData(_parametri, frame.SampleTime, out point, out messaggio);
                    Parameters = _parametri;

                    // During calibration the point is passed on even when it is invalid, though
                    // ElaborateGazePoint then returns without storing it.
                    if (ValidPoint(point) || _pointExtractor.IsCalibrating)
                    {
                        if (_parametri.LeftEye != null || _parametri.RightEye != null)
                        {
                            try
                            {
                                ElaborateGazePoint(point);
                            }
                            catch
                            { }
                        }
                    }
                }

                // If this frame produced no Parameters, Parameters still holds the last published
                // ones, and those eyes are the ones counted.
                LastLeftEye = Parameters?.LeftEye;
                LastRightEye = Parameters?.RightEye;

                // A frame with both eyes adds to both counters, so the left and right counts are
                // independent shares of _frameCount.
                if (LastLeftEye != null)
                {
                    _bothEyeNull = 0;
                    _leftEyeCount++;
                }
                    
                if (LastRightEye != null)
                {
                    _bothEyeNull = 0;
                    _rightEyeCount++;
                }
                    
                if (LastLeftEye == null && LastRightEye == null)
                {
                    _bothEyeNull++;
                }
                    

                _frameCount++;

                if (_firstAcquisition == true)
                {
                    // System.Timers.Timer raises Elapsed on a thread-pool thread, so
                    // ElaborateStatistics runs beside this camera callback.
                    _statsTimer = new System.Timers.Timer(1000);
                    _statsTimer.Elapsed += new System.Timers.ElapsedEventHandler(ElaborateStatistics);
                    _statsTimer.Enabled = true;
                    _firstAcquisition = false;
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Runs once a second and turns the share of frames that had each eye into an LED level per
        /// eye, then restarts the counts. Example: 24 left-eye frames out of 30 give 0.8 * 12 =
        /// 9.6, cast to 9, plus 2 gives level 11. An eye seen in every frame gives 14, and an eye
        /// never seen gives 2.
        /// </summary>
        private static void ElaborateStatistics(object source, ElapsedEventArgs e)
        {
            double percLeft = (double)_leftEyeCount / _frameCount;
            double percRight = (double)_rightEyeCount / _frameCount;
            IrcManager.SetLedStatus((uint)(percLeft * 12) + 2, (uint)(percRight * 12) + 2); // il +2 serve perchè ci sono consirati solo 12 led su 14
            _frameCount = 0;
            _leftEyeCount = 0;
            _rightEyeCount = 0;
        }

        /// <summary>
        /// Converts a camera frame into an 8-bit indexed Bitmap that uses the given palette, such
        /// as the gray one from _createGrayPaletteForFrame. It returns null when the frame has no
        /// pixel array or any step throws; the caller owns the returned bitmap and must dispose it.
        /// </summary>
        public static Bitmap ToBitmap(CameraFrame frame, ColorPalette palette)
        {
            try
            {
                if (frame.Frame != null)
                {
                    Bitmap bmp = new Bitmap(frame.FrameSize.Width, frame.FrameSize.Height, PixelFormat.Format8bppIndexed);
                    bmp.Palette = palette;

                    BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, frame.FrameSize.Width, frame.FrameSize.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                    // Each row is copied to its own stride offset from Scan0, as GDI+ pads each row
                    // to a multiple of 4 bytes. Bytes beyond Width*Height in the array are not copied.
                    for (int y = 0; y < frame.FrameSize.Height; y++)
                    {
                        int offset = y * frame.FrameSize.Width;
                        // A short array is copied as far as it reaches. Example: width 640 with a
                        // 1000-byte array copies 640 bytes for row 0 and 360 for row 1, and stops
                        // at row 2, where the count is negative.
                        int count = Math.Min(frame.FrameSize.Width, frame.Frame.Length - offset);
                        if (count <= 0)
                        {
                            break;
                        }
                        Marshal.Copy(frame.Frame, offset, new IntPtr(bmpData.Scan0.ToInt64() + (long)y * bmpData.Stride), count);
                    }
                    // LockBits must be paired with UnlockBits before the bitmap is returned and
                    // drawn.
                    bmp.UnlockBits(bmpData);

                    return bmp;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Control the absolute X and Y received from the the glintpupilanalyzerLib to be within the boundaries of the screen.
        /// </summary>
        private static (float, float, double, double) CheckMonitorBounds(float AbsoluteX, float AbsoluteY)
        {
            // Coordinates outside the extractor's screen size are moved 5 pixels inside the
            // nearest edge; values inside, including exactly 0 or the full width, pass unchanged.
            // Example on 1920x1080: (-3, 1100) becomes (5, 1075).
            int MaxPixelX = _pointExtractor.ScreenSize.Width;
            int MaxPixelY = _pointExtractor.ScreenSize.Height;

            if (AbsoluteX < 0)
            {
                AbsoluteX = 5;
            }
            else if (AbsoluteX > MaxPixelX)
            {
                AbsoluteX = MaxPixelX - 5;
            }

            if (AbsoluteY < 0)
            {
                AbsoluteY = 5;
            }
            else if (AbsoluteY > MaxPixelY)
            {
                AbsoluteY = MaxPixelY - 5;
            }

            // The screen size is returned as well, so MoveMouse can normalise without reading it
            // again.
            return (AbsoluteX, AbsoluteY, MaxPixelX, MaxPixelY);
        }

        /// <summary>
        /// Check if the gazepoint will be present on the screen.
        /// </summary>
        private static bool ValidGazePoint(PointF gazepoint)
        {
            // The comparisons are strict, so a point on any edge, such as X = 0, counts as off
            // screen.
            Size s = _pointExtractor.ScreenSize;
            return (gazepoint.X > 0 && gazepoint.X < s.Width && gazepoint.Y > 0 && gazepoint.Y < s.Height);
        }

        /// <summary>
        /// Move the cursor to the specified coordinates based on the driver resolution.
        /// </summary>
        /// <param name="AbsoluteX"></param>
        /// <param name="AbsoluteY"></param>
        public static void MoveMouse(float AbsoluteX, float AbsoluteY)
        {
            try
            {
                (AbsoluteX, AbsoluteY, var MaxPixelX, var MaxPixelY) = CheckMonitorBounds(AbsoluteX, AbsoluteY);

                float dpi = _pointExtractor.Dpi;
                // Scales the clamped position to the 0-65535 absolute range and by dpi / 96.
                // Example: X = 960 on a 1920-wide screen at 96 dpi gives 0.5 * 65535 = 32767.5,
                // which Math.Round, rounding halves to even, turns into 32768.
                int absolutePixelX = (int)Math.Round(((AbsoluteX / MaxPixelX) * 65535 * dpi / 96));
                int absolutePixelY = (int)Math.Round(((AbsoluteY / MaxPixelY) * 65535 * dpi / 96));
            }
            catch 
            {
            }
        }

        /// <summary>
        /// True if tracker is licensed with the code provided.
        /// </summary>
        public static bool IsLicensed { get; set; }

        private static bool ValidPoint(PointF point)
        {
            // A point is valid only if both coordinates are nonzero, so a gaze on row 0 or column
            // 0 is also rejected.
            return point != PointF.Empty && point.X != 0 && point.Y != 0; 
        }

        /// <summary>
        /// Store the last valid gaze point.
        /// </summary>
        private static void ElaborateGazePoint(PointF gazePoint)
        {
            try
            {
                // While paused or calibrating nothing is stored, so GazePoint keeps its last
                // value.
                if (Pause == true || _pointExtractor.IsCalibrating)
                    return;

                if (ValidPoint(gazePoint))
                    GazePoint = gazePoint;

                if (ValidPoint(gazePoint))
                    PreviousPoint = gazePoint;
            }
            catch
            { }
        }

        /// <summary>
        /// Draws on g a green 40-pixel cross, 3 pixels wide, at the left pupil, and a white
        /// 20-pixel cross, 2 pixels wide, at each of its two glints. Coordinates are truncated to
        /// whole pixels, and the pupil and both glints must be present.
        /// </summary>
        private static void PaintLeftCross(Graphics g, Eye leftEye)
        {
            Point startPoint = new Point((int)leftEye.Pupil.Coordinates.X - 20, (int)leftEye.Pupil.Coordinates.Y); //X0
            Point endPoint = new Point((int)leftEye.Pupil.Coordinates.X + 20, (int)leftEye.Pupil.Coordinates.Y);//width
            Pen pen = new Pen(System.Drawing.Color.Green, 3);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)leftEye.Pupil.Coordinates.X, (int)leftEye.Pupil.Coordinates.Y - 20); //X0
            endPoint = new Point((int)leftEye.Pupil.Coordinates.X, (int)leftEye.Pupil.Coordinates.Y+20);//width
            pen = new Pen(System.Drawing.Color.Green, 3);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)leftEye.Glint0.Coordinates.X - 10, (int)leftEye.Glint0.Coordinates.Y); //X0
            endPoint = new Point((int)leftEye.Glint0.Coordinates.X + 10, (int)leftEye.Glint0.Coordinates.Y);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)leftEye.Glint0.Coordinates.X, (int)leftEye.Glint0.Coordinates.Y - 10); //X0
            endPoint = new Point((int)leftEye.Glint0.Coordinates.X, (int)leftEye.Glint0.Coordinates.Y + 10);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)leftEye.Glint1.Coordinates.X - 10, (int)leftEye.Glint1.Coordinates.Y); //X0
            endPoint = new Point((int)leftEye.Glint1.Coordinates.X + 10, (int)leftEye.Glint1.Coordinates.Y);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)leftEye.Glint1.Coordinates.X, (int)leftEye.Glint1.Coordinates.Y - 10); //X0
            endPoint = new Point((int)leftEye.Glint1.Coordinates.X, (int)leftEye.Glint1.Coordinates.Y + 10);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);
        }

        /// <summary>
        /// Same drawing as PaintLeftCross, for the right eye, with the pupil cross in red.
        /// </summary>
        private static void PaintRightCross(Graphics g, Eye rightEye)
        {
            Point startPoint = new Point((int)rightEye.Pupil.Coordinates.X - 20, (int)rightEye.Pupil.Coordinates.Y); //X0
            Point endPoint = new Point((int)rightEye.Pupil.Coordinates.X + 20, (int)rightEye.Pupil.Coordinates.Y);//width
            Pen pen = new Pen(System.Drawing.Color.Red, 3);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)rightEye.Pupil.Coordinates.X, (int)rightEye.Pupil.Coordinates.Y - 20); //X0
            endPoint = new Point((int)rightEye.Pupil.Coordinates.X, (int)rightEye.Pupil.Coordinates.Y + 20);//width
            pen = new Pen(System.Drawing.Color.Red, 3);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)rightEye.Glint0.Coordinates.X - 10, (int)rightEye.Glint0.Coordinates.Y); //X0
            endPoint = new Point((int)rightEye.Glint0.Coordinates.X + 10, (int)rightEye.Glint0.Coordinates.Y);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)rightEye.Glint0.Coordinates.X, (int)rightEye.Glint0.Coordinates.Y - 10); //X0
            endPoint = new Point((int)rightEye.Glint0.Coordinates.X, (int)rightEye.Glint0.Coordinates.Y + 10);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)rightEye.Glint1.Coordinates.X - 10, (int)rightEye.Glint1.Coordinates.Y); //X0
            endPoint = new Point((int)rightEye.Glint1.Coordinates.X + 10, (int)rightEye.Glint1.Coordinates.Y);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);

            startPoint = new Point((int)rightEye.Glint1.Coordinates.X, (int)rightEye.Glint1.Coordinates.Y - 10); //X0
            endPoint = new Point((int)rightEye.Glint1.Coordinates.X, (int)rightEye.Glint1.Coordinates.Y + 10);//width
            pen = new Pen(System.Drawing.Color.White, 2);
            g.DrawLine(pen, startPoint, endPoint);
        }

        /// <summary>
        /// Called by the frame analyzer. The offset is subtracted from the vertical ROI offset, so
        /// a positive vOffset lowers it. Failures, including a missing camera manager, are ignored.
        /// </summary>
        private static void _moveCameraROI(int vOffset)
        {
            try
            {
                _cameraManager.VerticalOffsetROI -= vOffset;
                Console.WriteLine(vOffset);
            }
            catch 
            {
            }
        }

        private static void _resetCameraROI()
        {
            try
            {
                // Passes null to ResetROI; what that restores is decided by the camera manager.
                _cameraManager.ResetROI(null);
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Called by the frame analyzer to place the region of interest. It prefers the left
        /// pupil's Y minus 150 from the last analysed parameters; when that is negative it centres
        /// on y using half the current ROI height. Example with HeightROI 400: y = 300 gives offset
        /// 100, while y = 150 gives 150 - 200 = -50, so y / 2 = 75 is used.
        /// </summary>
        private static void _setCameraROI(int y)
        {
            try
            {
                if (_cameraManager != null)
                {
                    // With no left eye in _parametri this throws, and the catch leaves the offset
                    // unchanged.
                    float eyePos = _parametri.LeftEye.Pupil.Coordinates.Y - 150;
                    if (eyePos < 0)
                    {
                        
                        y = ((y - (_cameraManager.HeightROI / 2)) > 0) ? (y - (_cameraManager.HeightROI / 2)) : (y / 2);
                        _cameraManager.VerticalOffsetROI = y;
                    }
                    else
                    {
                        _cameraManager.VerticalOffsetROI = (int)eyePos;
                    }
                }
            }
            catch 
            {
            }
        }

        /// <summary>
        /// Load previously saved calibration data.
        /// </summary>
        public static bool LoadCalibration(byte[][] calibrationData, out Exception ex)
        {
            // Hands the saved byte arrays to the extractor; ex receives the extractor's error, if
            // any, and the result is its success flag.
            return _pointExtractor.SetCalibrationDataBytes(calibrationData, out ex);
        }

        /// <summary>
        /// Start the calibration and set target points if successful.
        /// </summary>
        /// <returns></returns>
        public static bool StartCalibration(out List<PointD> targetPoints, TargetNumber targetN, TargetDuration targetD, bool internalPoints)
        {
            try
            {
                // The sequence is: reset the extractor, build the target list, prepare the
                // progress timer, show the first target through AddPoint, then either arm the
                // duration timer or, for Infinite mode, open the gate at once. Any exception
                // returns false with null targets.
                ResetCalibration();
                _targetNumber = targetN;
                _targetDuration = targetD;
                targetPoints = SetTargetPoints(internalPoints);
                _points = targetPoints;

                // The 10 ms interval is replaced by AddPoint before the timer is first enabled.
                _progressTimer = new System.Timers.Timer(10);
                _progressTimer.Elapsed += new ElapsedEventHandler(Progress);

                if (_pointExtractor != null)
                {
                    // Without a point extractor this step is skipped, and _calibrationPoint keeps
                    // its previous value. Only the exact (0, 0) corner is moved inside, to (25,
                    // 25).
                    int x = (int)(_pointExtractor.ScreenSize.Width * targetPoints[0].X);
                    int y = (int)(_pointExtractor.ScreenSize.Height * targetPoints[0].Y);
                    if (x == 0 && y == 0)
                    {
                        x = 25;
                        y = 25;
                    }
                    _calibrationPoint = new Point(x, y);
                }
                // AddPoint blocks this caller for one second before the progress timer starts.
                AddPoint();

                if (_targetDuration != TargetDuration.Infinite)
                {
                    int interval;

                    // Each timed duration maps to its interval in milliseconds; the control timer
                    // fires once that much time has passed on a target.
                    switch (_targetDuration)
                    {
                        case TargetDuration.Two:
                            interval = 2000;
                            break;

                        case TargetDuration.Three:
                            interval = 3000;
                            break;

                        case TargetDuration.Four:
                            interval = 4000;
                            break;

                        default:
                            interval = 0;
                            break;
                    }

                    _timerCalibrationControl = new System.Timers.Timer(interval);
                    _timerCalibrationControl.Elapsed += new ElapsedEventHandler(CalibrationControl);
                    _timerCalibrationControl.Enabled = true;
                }
                else
                {
                    // Infinite mode has no control timer, so the gate is opened here and targets
                    // advance as soon as enough data is collected.
                    _canChangePoint = true;
                }
                

                return true;
            }
            catch (Exception )
            {
                targetPoints = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the targets as fractions of screen width and height. Without internalPoints they
        /// sit on the edges and corners; with it they are pulled in to 0.10 and 0.90. The nine- and
        /// sixteen-point grids go row by row from the top left, the five-point set lists the four
        /// corners and then the centre, and any other TargetNumber falls back to five.
        /// </summary>
        private static List<PointD> SetTargetPoints(bool internalPoints)
        {
            try
            {
                List<PointD> points = new List<PointD>();

                if (internalPoints == false)
                {
                    switch (_targetNumber)
                    {
                        case TargetNumber.Five:
                        default:
                            points.Add(new PointD(0, 0));
                            points.Add(new PointD(1, 0));
                            points.Add(new PointD(0, 1));
                            points.Add(new PointD(1, 1));
                            points.Add(new PointD(0.5, 0.5));
                            break;

                        case TargetNumber.Nine:
                            points.Add(new PointD(0, 0));
                            points.Add(new PointD(0.5, 0));
                            points.Add(new PointD(1, 0));
                            points.Add(new PointD(0, 0.5));
                            points.Add(new PointD(0.5, 0.5));
                            points.Add(new PointD(1, 0.5));
                            points.Add(new PointD(0, 1));
                            points.Add(new PointD(0.5, 1));
                            points.Add(new PointD(1, 1));
                            break;

                        case TargetNumber.Sixteen:
                            points.Add(new PointD(0, 0));
                            points.Add(new PointD(0.33, 0));
                            points.Add(new PointD(0.66, 0));
                            points.Add(new PointD(1, 0));
                            points.Add(new PointD(0, 0.33));
                            points.Add(new PointD(0.33, 0.33));
                            points.Add(new PointD(0.66, 0.33));
                            points.Add(new PointD(1, 0.33));
                            points.Add(new PointD(0, 0.66));
                            points.Add(new PointD(0.33, 0.66));
                            points.Add(new PointD(0.66, 0.66));
                            points.Add(new PointD(1, 0.66));
                            points.Add(new PointD(0, 1));
                            points.Add(new PointD(0.33, 1));
                            points.Add(new PointD(0.66, 1));
                            points.Add(new PointD(1, 1));
                            break;
                    }
                }
                else
                {
                    switch (_targetNumber)
                    {
                        case TargetNumber.Five:
                        default:
                            points.Add(new PointD(0.10, 0.10));
                            points.Add(new PointD(0.90, 0.10));
                            points.Add(new PointD(0.10, 0.90));
                            points.Add(new PointD(0.90, 0.90));
                            points.Add(new PointD(0.50, 0.50));
                            break;

                        case TargetNumber.Nine:
                            points.Add(new PointD(0.10, 0.10));
                            points.Add(new PointD(0.50, 0.10));
                            points.Add(new PointD(0.90, 0.10));
                            points.Add(new PointD(0.10, 0.50));
                            points.Add(new PointD(0.50, 0.50));
                            points.Add(new PointD(0.90, 0.50));
                            points.Add(new PointD(0.10, 0.90));
                            points.Add(new PointD(0.50, 0.90));
                            points.Add(new PointD(0.90, 0.90));
                            break;

                        case TargetNumber.Sixteen:
                            points.Add(new PointD(0.10, 0.10));
                            points.Add(new PointD(0.33, 0.10));
                            points.Add(new PointD(0.66, 0.10));
                            points.Add(new PointD(0.90, 0.10));
                            points.Add(new PointD(0.10, 0.33));
                            points.Add(new PointD(0.33, 0.33));
                            points.Add(new PointD(0.66, 0.33));
                            points.Add(new PointD(0.90, 0.33));
                            points.Add(new PointD(0.10, 0.66));
                            points.Add(new PointD(0.33, 0.66));
                            points.Add(new PointD(0.66, 0.66));
                            points.Add(new PointD(0.90, 0.66));
                            points.Add(new PointD(0.10, 0.90));
                            points.Add(new PointD(0.33, 0.90));
                            points.Add(new PointD(0.66, 0.90));
                            points.Add(new PointD(0.90, 0.90));
                            break;
                    }
                }

                return points;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Finishes calibration once every target is collected. It returns without action when the
        /// extractor cannot calibrate yet or is already calibrated, and throws into its own catch
        /// if Calibrate fails. Otherwise it builds per-target results, averages them per eye,
        /// scores them and raises CalibrationComplete with the calibration bytes.
        /// </summary>
        private static void EndCalibration()
        {
            try
            {
                if (!_pointExtractor.CanCalibrate || _pointExtractor.IsCalibrated)
                {
                    return;
                }

                if (!_pointExtractor.Calibrate(out string debugMessage))
                {
                    throw new Exception("Error during calibration phase");
                }

                var calibrationBytes = _pointExtractor.GetCalibrationDataBytes(out bool validDataModel);

                var results = new List<double>();
                var resultsRight = new List<double>();
                // One entry per calibration point. The 3cm and 1cm result arrays are indexed with
                // the same i, so they must be at least as long as CalibrationPoints.
                var items3cm = new CalibrationDataResults[_pointExtractor.CalibrationPoints.Length];
                for (int i = 0; i < _pointExtractor.CalibrationPoints.Length; i++)
                {
                    double? res = _pointExtractor.CalibrationResults3cm[i].ResultLeft;
                    double? resRight = _pointExtractor.CalibrationResults3cm[i].ResultRight;

                    // A target's value for an eye is its 3cm result plus its 1cm result, or null
                    // if either is missing. Example: 40 and 45 give 85.
                    var tot = res.HasValue && _pointExtractor.CalibrationResults1cm[i].ResultLeft.HasValue ? res.Value + _pointExtractor.CalibrationResults1cm[i].ResultLeft.Value : (double?)null;
                    var totRight = resRight.HasValue && _pointExtractor.CalibrationResults1cm[i].ResultRight.HasValue ? resRight.Value + _pointExtractor.CalibrationResults1cm[i].ResultRight.Value : (double?)null;

                    // Missing totals are stored as 0 and missing resultant points as the default
                    // (0, 0); the resultant points come from the 3cm results only.
                    items3cm[i] = new CalibrationDataResults
                    {
                        ScreenCoordinates = _pointExtractor.CalibrationPoints[i],
                        ResultLeft = tot ?? 0,
                        ResultRight = totRight ?? 0,

                        ResultantPointLeft = res == null ? default(Point) : (Point)_pointExtractor.CalibrationResults3cm[i].ResultantPointLeft,
                        ResultantPointRight = resRight == null ? default(Point) : (Point)_pointExtractor.CalibrationResults3cm[i].ResultantPointRight,
                    };

                    // Only real totals enter the averages, so a target missing one eye does not
                    // pull that eye's average toward 0.
                    if (tot.HasValue)
                    {
                        results.Add(tot.Value);
                    }

                    if (totRight.HasValue)
                    {
                        resultsRight.Add(totRight.Value);
                    }
                }

                // An eye with no totals at all averages to 0.
                var resultsRatio = results.Any() ? results.Average() : 0;
                var resultsRatioRight = resultsRight.Any() ? resultsRight.Average() : 0;
                // When exactly one eye has data, its average is copied to the other, so a one-eyed
                // calibration is scored as if both eyes matched. Example: left 85 and no right
                // gives 85 and 85, which scores 3.
                if ((results.Any() && !resultsRight.Any()) || (!results.Any() && resultsRight.Any()))
                {
                    if (results.Any())
                    {
                        resultsRatioRight = resultsRatio;
                    }
                    else
                    {
                        resultsRatio = resultsRatioRight;
                    }
                }

                var score = CalculateScore(resultsRatio, resultsRatioRight);

                CalibrationDoneArgs args = new CalibrationDoneArgs(calibrationBytes, score, resultsRatio, resultsRatioRight, items3cm);

                CalibrationComplete?.Invoke(args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message + "\n " + e.StackTrace);
            }
        }

        /// <summary>
        /// Both averages above 80 give 3, both above 70 give 2, either one above 70 gives 1, and
        /// anything else gives 0. The tests are strict, so 80 and 80 give 2, and 75 with 60 gives
        /// 1.
        /// </summary>
        private static int CalculateScore(double leftRatio, double rightRatio)
        {
            if (leftRatio > 80 && rightRatio > 80)
            {
                return 3;
            }
            else if (leftRatio > 70 && rightRatio > 70)
            {
                return 2;
            }
            else if (leftRatio > 70 || rightRatio > 70)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Progress timer handler for a new target. It disables the timer so it fires once,
        /// registers _calibrationPoint with the extractor, spins until the extractor's point count
        /// grows, and then starts the polling thread.
        /// </summary>
        private static void Progress(object source, ElapsedEventArgs e)
        {
            try
            {
                _progressTimer.Enabled = false;

                int oldLength = _pointExtractor.CalibrationPoints.Length;
                _pointExtractor.AddCalibrationPoint(new Point(_calibrationPoint.X, _calibrationPoint.Y));
                // Busy-waits with no timeout or sleep; the method continues only once the count
                // grows.
                while (_pointExtractor.CalibrationPoints.Length == oldLength) { }

                // Each target gets a new thread running the parameterless Progress overload.
                _threadProgress = new System.Threading.Thread(Progress);
                _threadProgress.Start();

                _progressTimer.Stop();
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Polling loop for the current target, run on its own thread every 100 ms until the
        /// extractor is calibrated, shouldStop is set, or the target is accepted.
        /// </summary>
        private static void Progress()
        {
            try
            {
                // Cleared on entry so that the stop set when the previous target was accepted does
                // not end this loop.
                shouldStop = false;
                while (!_pointExtractor.IsCalibrated && !shouldStop)
                {
                    try
                    {
                        int numPoints;
                        // numPoints is the target count for the chosen TargetNumber; an unknown
                        // value throws, is caught below, and the loop keeps polling.
                        switch (_targetNumber)
                        {
                            case TargetNumber.Five:
                                numPoints = 5;
                                break;
                            case TargetNumber.Nine:
                                numPoints = 9;
                                break;
                            case TargetNumber.Sixteen:
                                numPoints = 16;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        // The last point added to the extractor is the current target; result is
                        // true when that target has gathered enough data.
                        var result = _pointExtractor.CheckCalibrationPointStatus(_pointExtractor.CalibrationPoints[_pointExtractor.CalibrationPoints.Length - 1], out _numeroPuntiSx, out _numeroPuntiDx);

                        // A target is accepted only when enough data was collected, the duration
                        // timer (or Infinite mode) has allowed a change, and the extractor is
                        // still sampling. This loop then ends, because NextPoint starts a fresh
                        // timer and thread for the next target, and that thread clears shouldStop.
                        if (result && _canChangePoint && _pointExtractor.IsCalibrating)
                        {
                            shouldStop = true;

                            // When the extractor holds as many points as there are targets, the
                            // last target is done and calibration is finished. Example: with Nine,
                            // the ninth accepted target calls EndCalibration.
                            if (_pointExtractor.CalibrationPoints.Length == numPoints)
                            {
                                EndCalibration();
                            }
                            else
                            {
                                // Sampling is paused, and the thread spins until it has stopped,
                                // before the next target is shown.
                                _pointExtractor.PauseCalibration();
                                while (_pointExtractor.IsCalibrating) { }
                                CalibrationTargetDone?.Invoke();
                                // Listeners get 1.25 seconds after CalibrationTargetDone before
                                // the target moves.
                                System.Threading.Thread.Sleep(1250);
                                NextPoint();
                                // For timed durations the gate closes until the control timer
                                // reopens it on the next target.
                                if (_targetDuration != TargetDuration.Infinite)
                                {
                                    _canChangePoint = false;
                                }
                            }
                            break;
                        }
                    }
                    catch
                    {
                        //ignored
                    }
                    System.Threading.Thread.Sleep(100);
                }
            }
            catch 
            {
                
            }
        }

        /// <summary>
        /// Duration timer handler: checks the current target, the last entry of _points already
        /// added, at its on-screen pixel position. Enough data opens the gate for Progress; too
        /// little stops and resets the whole calibration. Either way the timer stops until
        /// NextPoint starts it again.
        /// </summary>
        private static void CalibrationControl(object source, ElapsedEventArgs e)
        {
            try
            {
                int x = (int)(_pointExtractor.ScreenSize.Width * _points[_pointExtractor.CalibrationPoints.Length - 1].X);
                int y = (int)(_pointExtractor.ScreenSize.Height * _points[_pointExtractor.CalibrationPoints.Length - 1].Y);
                // Edge targets are moved 25 pixels inside, as in NextPoint, so the status is
                // checked at the point where the target was registered. Example on 1920x1080: (1,
                // 0) gives (1920, 0), which becomes (1895, 25).
                if (x == 0)
                {
                    x = 25;
                }
                if (y == 0)
                {
                    y = 25;
                }
                if (x == _pointExtractor.ScreenSize.Width)
                {
                    x -= 25;
                }
                if (y == _pointExtractor.ScreenSize.Height)
                {
                    y -= 25;
                }
                if (_pointExtractor.CheckCalibrationPointStatus(new Point(x, y), out _numeroPuntiSx, out _numeroPuntiDx))
                {
                    _canChangePoint = true;
                }
                else
                {
                    StopCalibration();
                }
                _timerCalibrationControl.Stop();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Stops and resets calibration.
        /// </summary>
        public static void StopCalibration()
        {
            try
            {
                // Setting shouldStop ends the progress loop at its next check, and Interrupt wakes
                // it from Sleep. Calibration data is discarded by ResetCalibration, and a timed
                // run's control timer is stopped so it does not check a target that is gone.
                shouldStop = true;
                _pointExtractor.PauseCalibration();
                ResetCalibration();
                _progressTimer.Enabled = false;
                _progressTimer.Stop();
                _timerCalibrationControl?.Stop();
                _threadProgress.Interrupt();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private static void NextPoint()
        {
            try
            {
                // The extractor's point count is the index of the next target in _points, since
                // each shown target adds one point. Example: after two targets, index 2 gives the
                // third.
                int x = (int)(_pointExtractor.ScreenSize.Width * _points[_pointExtractor.CalibrationPoints.Length].X);
                int y = (int)(_pointExtractor.ScreenSize.Height * _points[_pointExtractor.CalibrationPoints.Length].Y);
                if (x == 0)
                {
                    x = 25;
                }
                if (y == 0)
                {
                    y = 25;
                }
                if (x == _pointExtractor.ScreenSize.Width)
                {
                    x -= 25;
                }
                if (y == _pointExtractor.ScreenSize.Height)
                {
                    y -= 25;
                }
                _calibrationPoint = new Point(x, y);

                AddPoint();

                // The control timer is restarted only for timed durations; Infinite mode has none.
                if (_targetDuration != TargetDuration.Infinite)
                {
                    _timerCalibrationControl.Start();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Shows the current target and arms the progress timer. MoveTarget listeners get one
        /// second before sampling starts; the first target then waits 250 ms on the timer and later
        /// ones 100 ms, after which the timer's handler registers the point.
        /// </summary>
        private static void AddPoint()
        {
            try
            {
                MoveTarget?.Invoke(_calibrationPoint);

                System.Threading.Thread.Sleep(1000);
                _progressTimer.Interval = 100;
                try
                {
                    // No points yet means this is the first target; an extractor error here also
                    // falls back to 250 ms.
                    if (_pointExtractor.CalibrationPoints.Length == 0)
                    {
                        _progressTimer.Interval = 250;
                    }
                }
                catch
                {
                    _progressTimer.Interval = 250;
                }

                _progressTimer.Enabled = true;
                _progressTimer.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        private static void ResetCalibration()
        {
            try
            {
                // Reset clears the extractor's calibration state; errors are only written to the
                // console.
                _pointExtractor.Reset();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }



        /// <summary>
        /// Maps library calibration results to the local type. An entry missing either of its two
        /// results or either resultant point becomes null, so the output keeps the input's length
        /// and order.
        /// </summary>
        private static CalibrationDataResults[] ConvertCalibData(IEnumerable<GlintPulilAnalyzerLib.CalibrationDataResults> data)
        {
            return data.Select(result =>
            {
                if (result.ResultRight.HasValue && result.ResultLeft.HasValue &&
                    result.ResultantPointLeft.HasValue && result.ResultantPointRight.HasValue)
                {
                    return new CalibrationDataResults
                    {
                        ScreenCoordinates = result.ScreenCoordinates,
                        ResultRight = result.ResultRight.Value,
                        ResultLeft = result.ResultLeft.Value,
                        ResultantPointRight = result.ResultantPointRight.Value,
                        ResultantPointLeft = result.ResultantPointLeft.Value
                    };
                }
                return null;
            }).ToArray();
        }

        public static CalibrationDoneArgs StartAutomaticCalibration(TargetNumber number, TargetDuration duration, bool internalPoints)
        {
            return null;
        }

        /// <summary>
        /// Occurs when the calibration is finished.
        /// </summary>
        public static event CalibrationDone CalibrationComplete;

        /// <summary>
        /// Occurs when a calibration target is done.
        /// </summary>
        public static event CalibrationGreenPoint CalibrationTargetDone;

        /// <summary>
        /// Occurs when the calibration target is moved.
        /// </summary>
        public static event CalibrationMove MoveTarget;
        #endregion

        /// <summary>
        /// Receives the calibration bytes, score, per-eye averages and per-target results built in
        /// EndCalibration.
        /// </summary>
        public delegate void CalibrationDone(CalibrationDoneArgs args);

        /// <summary>
        /// Raised with no data each time a target other than the last is accepted.
        /// </summary>
        public delegate void CalibrationGreenPoint();

        /// <summary>
        /// Receives the next target position in screen pixels.
        /// </summary>
        public delegate void CalibrationMove(System.Drawing.Point targetPoint);

        /// <summary>
        /// Receives the per-frame data built in ElaborazioneImmagine.
        /// </summary>
        public delegate void FrameAcquiredHandler(FrameAcquiredArgs args);
    }
}
