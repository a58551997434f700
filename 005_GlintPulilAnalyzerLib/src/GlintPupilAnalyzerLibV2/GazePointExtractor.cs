/*
 * Turns per-frame pupil and glint positions into an on-screen gaze point, after first learning a
 * mapping for each eye during calibration. While calibrating, AddCalibrationPoint opens a target
 * and AddFrameData stores each eye's normalised pupil-glint vector against it. Calibrate then fits
 * regression coefficients, a homography and a four-point perspective transform for each eye into
 * GazePointModel solvers. Once calibrated, AddFrameData solves each eye, smooths it, merges the
 * two eyes and applies a recursive low-pass whose constant T is re-tuned every frame from recent
 * motion, keeping rolling histories that the next frame reads. Setting ScreenSize or calling Reset
 * discards calibration and all histories, and the fitted state can be exported and restored in
 * binary form.
 */
using CameraAcquisitionLib;
using Emgu.CV;
using Emgu.CV.CvEnum;
using GlintPulilAnalyzerLib;
using MathNet.Filtering;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Statistics;
using StrutturaDatiEyeTracker;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using static GlintPulilAnalyzerLib.Utils;

namespace GlintPupilAnalyzerLibV2
{
        /// <summary>
        /// One instance follows one session: its histories and filters carry over from frame to
        /// frame, so frames must be fed in capture order.
        /// </summary>
        public class GazePointExtractor
    {
        private const double defaultT = 0.5;

        /// <summary>
        /// Last smoothed left-eye estimates from the weighted-average step, capped at two entries
        /// by _adjustPointListDimension.
        /// </summary>
        private List<PointF> LastScreenPointsSx;
        private List<PointF> LastScreenPointsDx;
        /// <summary>
        /// Receives the same values as LastScreenPoints but never the gap markers, so its length
        /// can differ from that list after frames without eyes.
        /// </summary>
        private List<PointF> LastScreenPointsApproximate;
        /// <summary>
        /// History of output gaze points plus Empty gap markers, capped at DimensionHistory; the
        /// low-pass filter and the Smart jump detector read its tail.
        /// </summary>
        private List<PointF> LastScreenPoints;
        /// <summary>
        /// Merged points before the recursive low-pass, with the same cap; Standard mode measures
        /// motion from it.
        /// </summary>
        private List<PointF> LastScreenPointsRaw;

        /// <summary>
        /// Median filters (MathNet CreateDenoise) over the horizontal glint separation; the
        /// instances with window MEDIAN_DENOISE+2 supply the divisor for the glint vectors in
        /// _getGlintVectorFromFrameFeatures.
        /// </summary>
        private OnlineFilter FiltroFrame_DeltaGlintSx;
        private OnlineFilter FiltroFrame_DeltaGlintSx2;
        private OnlineFilter FiltroFrame_DeltaGlintDx;
        private OnlineFilter FiltroFrame_DeltaGlintDx2;

        /// <summary>
        /// Per-axis moving-median filters of width _smoothWindowSize, applied to each eye's solved
        /// point when _INTERNAL_useAVERAGE is set; they are rebuilt, losing their history, whenever
        /// SmoothWindowSize is assigned or the properties are reinitialised.
        /// </summary>
        private OnlineFilter FiltroGaze_AverageGazePointSxX;
        private OnlineFilter FiltroGaze_AverageGazePointSxY;
        private OnlineFilter FiltroGaze_AverageGazePointDxX;
        private OnlineFilter FiltroGaze_AverageGazePointDxY;

        private PointF OcchioSinistroPosizioneMedia;
        private PointF OcchioDestroPosizioneMedia;

        /// <summary>
        /// Targets in the order they were added; index i here lines up with index i in the per-eye
        /// lists when both were filled by AddCalibrationPoint, which the result properties check by
        /// comparing counts.
        /// </summary>
        private List<Point> CalibrationDataPoints;
        private List<CalibrationData> CalibrationDataPointsSx;
        private List<CalibrationData> CalibrationDataPointsDx;

        /// <summary>
        /// Per-eye fitted models; null until _calibrateModel or a Set... call fills them, and
        /// AddFrameData skips an eye whose solver is null.
        /// </summary>
        private GazePointModel GazePointModelSolverSx;
        private GazePointModel GazePointModelSolverDx;

        /// <summary>
        /// Returns a fresh array copy, so callers cannot alter the stored list through it.
        /// </summary>
        public Point[] CalibrationPoints { get { return CalibrationDataPoints.ToArray(); }}

        /// <summary>
        /// Static, so these nearest-target results are shared by every instance and overwritten by
        /// _getRateAccordingCalibrationResults on each two-eye frame.
        /// </summary>
        private static CalibrationDataResults bestCalibrationResultLeft=new CalibrationDataResults();
        private static CalibrationDataResults bestCalibrationResultRight=new CalibrationDataResults();

        /// <summary>
        /// Null until calibrated. A new array is built on every read, under lockObject. An eye
        /// contributes its 1 cm score and centroid only when its list has exactly as many entries
        /// as CalibrationDataPoints; otherwise its fields stay null. For example, after a left-only
        /// calibration ResultRight is null for every point.
        /// </summary>
        public CalibrationDataResults[] CalibrationResults1cm
        {
            get
            {
                if (!_isCalibrated)
                    return null;

                CalibrationDataResults[] results = null;
                lock (lockObject)
                {
                    results = new CalibrationDataResults[CalibrationDataPoints.Count];
                    bool _hasSxData = CalibrationDataPointsSx != null && CalibrationDataPointsSx.Count == CalibrationDataPoints.Count;
                    bool _hasDxData = CalibrationDataPointsDx != null && CalibrationDataPointsDx.Count == CalibrationDataPoints.Count;
                    for (int i=0;i< CalibrationDataPoints.Count;i++)
                    {
                        results[i] = new CalibrationDataResults
                        {
                            ScreenCoordinates = CalibrationDataPoints[i],

                            ResultLeft = (_hasSxData ? CalibrationDataPointsSx[i].CalibrationPercentage1cm : (double?)null),
                            ResultRight = (_hasDxData ? CalibrationDataPointsDx[i].CalibrationPercentage1cm : (double?)null),

                            ResultantPointLeft = _hasSxData? CalibrationDataPointsSx[i].ResultantPoint:null,
                            ResultantPointRight = _hasDxData ? CalibrationDataPointsDx[i].ResultantPoint:null,
                        };
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Same shape as CalibrationResults1cm, but reports CalibrationPercentage3cm, the share of
        /// samples whose distance fell strictly between 1 and 3 during calibration.
        /// </summary>
        public CalibrationDataResults[] CalibrationResults3cm
        {
            get
            {
                if (!_isCalibrated)
                    return null;

                CalibrationDataResults[] results = null;
                lock (lockObject)
                {
                    results = new CalibrationDataResults[CalibrationDataPoints.Count];
                    bool _hasSxData = CalibrationDataPointsSx != null && CalibrationDataPointsSx.Count == CalibrationDataPoints.Count;
                    bool _hasDxData = CalibrationDataPointsDx != null && CalibrationDataPointsDx.Count == CalibrationDataPoints.Count;
                    for (int i = 0; i < CalibrationDataPoints.Count; i++)
                    {
                        results[i] = new CalibrationDataResults
                        {
                            ScreenCoordinates = CalibrationDataPoints[i],

                            ResultLeft = (_hasSxData ? CalibrationDataPointsSx[i].CalibrationPercentage3cm : (double?)null),
                            ResultRight = (_hasDxData ? CalibrationDataPointsDx[i].CalibrationPercentage3cm : (double?)null),

                            ResultantPointLeft = _hasSxData ? CalibrationDataPointsSx[i].ResultantPoint : null,
                            ResultantPointRight = _hasDxData ? CalibrationDataPointsDx[i].ResultantPoint : null,
                        };
                    }
                }
                return results;
            }
        }

        public Point CurrentCalibratingPoint { get { return _isCalibrating ? _currentCalibratingPoint : Point.Empty; } }

        /// <summary>
        /// Assigning a size recomputes the diagonal (1920x1080 gives about 2202.9 pixels) and the
        /// inflated rectangle. It then calls _initProperties, which drops all calibration data,
        /// solvers and histories, so the size has to be set before calibrating.
        /// </summary>
        public Size ScreenSize {
            get
            {
                return _screenSize;
            }
            set
            {
                _screenSize = value;
                DiagonaleScreen = Math.Sqrt(Math.Pow(_screenSize.Width, 2) + Math.Pow(_screenSize.Height, 2));

                _screenRectangle = new RectangleF(0, 0, _screenSize.Width, _screenSize.Height);
                _updateScreeenRectangleInflated();
                _initProperties();
            }
        }
        public float Dpi { get => _dpi; set => _dpi = value; }

        /// <summary>
        /// LeftOrRight is stored as Both, so calibration then collects and fits both eyes; a value
        /// not listed leaves the previous setting in place.
        /// </summary>
        public EyeToBeUsed EyeForCalibration
        {
            get
            {
                return _eyeForCalibration;
            }
            set
            {
                switch (value)
                {
                    case EyeToBeUsed.Both:
                        _eyeForCalibration = EyeToBeUsed.Both;
                        break;
                    case EyeToBeUsed.Left:
                        _eyeForCalibration = EyeToBeUsed.Left;
                        break;
                    case EyeToBeUsed.Right:
                        _eyeForCalibration = EyeToBeUsed.Right;
                        break;
                    case EyeToBeUsed.LeftOrRight:
                        _eyeForCalibration = EyeToBeUsed.Both;
                        break;
                }
            }
        }

        /// <summary>
        /// Also pushes the value into EyeForCalibration. _eye keeps LeftOrRight as given and
        /// decides at run time how the two eye estimates are combined.
        /// </summary>
        public EyeToBeUsed Eye
        {
            get
            {
                return _eye;
            }
            set
            {
                _eye = value;
                EyeForCalibration = value;
            }
        }

        /// <summary>
        /// Values outside 3..40 become 20 (50 gives 20, 5 stays 5). The four gaze median filters
        /// are rebuilt with the new width, so their past samples are lost.
        /// </summary>
        public int SmoothWindowSize
        {
            get
            {
                return _smoothWindowSize;
            }
            set
            {
                _smoothWindowSize = (value >= 3 && value <= 40) ? value : 20;
                _initGazePointOnScreenFilters();
            }
        }

        public int MaxSmooth { get=>_deltaSmooth;}

        /// <summary>
        /// Out-of-range input falls back to round(_deltaSmooth / 3): with _deltaSmooth 200 that is
        /// round(66.67) = 67. _kSmooth mirrors the value and scales every T the modes compute, so a
        /// larger Smooth gives a heavier low-pass. At Smooth 200 the resting Standard T is 2 · 200
        /// / 200 · 2 = 4.
        /// </summary>
        public int Smooth
        {
            get
            {
                return _smooth;
            }
            set
            {
                double kSmoothMin = 3d;
                _smooth = (value >= 1 && value <= _deltaSmooth) ? value : (int)Math.Round((double)(_deltaSmooth / kSmoothMin));
                _kSmooth = (double)_smooth;
            }
        }

        /// <summary>
        /// Also resizes the history through _setDimensionHistory. Smart and Standard both switch on
        /// the per-axis median filters, and any other model passes solved points through untouched.
        /// Every branch clears the weighted-average flag, which stays on by default until this
        /// setter first runs.
        /// </summary>
        public GazeCalculationModel GazeModel
        {
            get
            {
                return _gazeCalculationModel;
            }
            set
            {
                _gazeCalculationModel=value;
                _setDimensionHistory(_fps, _gazeCalculationModel);

                if (_gazeCalculationModel == GazeCalculationModel.Smart)
                {
                    _INTERNAL_useNOTHING = false;
                    _INTERNAL_useAVERAGE = true;
                    _INTERNAL_useWEIGHT_AVERAGE = false;
                }
                else if(_gazeCalculationModel == GazeCalculationModel.Standard)
                {
                    _INTERNAL_useNOTHING = false;
                    _INTERNAL_useAVERAGE = true;
                    _INTERNAL_useWEIGHT_AVERAGE = false;
                }
                else
                {
                    _INTERNAL_useNOTHING = true;
                    _INTERNAL_useAVERAGE = false;
                    _INTERNAL_useWEIGHT_AVERAGE = false;
                }
            }
        }

        /// <summary>
        /// The frame rate drives TimeFrame in AddFrameData and the history length. Assign it, or
        /// GazeModel, before use, because the constructor leaves DimensionHistory at its initial 5.
        /// </summary>
        public float FPS
        {
            get => _fps;
            set
            {
                _fps = value;
                _setDimensionHistory(_fps, _gazeCalculationModel);    
            }
        }

        /// <summary>
        /// Reads _fps rather than the fps argument. At 30 fps _kDimensionHistory is 1.25, Standard
        /// keeps 45 samples and Smart keeps 15; at the default 24 fps Smart keeps 12. Model None
        /// leaves DimensionHistory unchanged. A shorter history takes effect on the next insert,
        /// when _adjustPointListDimension trims the oldest entries.
        /// </summary>
        private void _setDimensionHistory(float fps, GazeCalculationModel model)
        {
            _kDimensionHistory = _fps / 24f; 

            if (model != GazeCalculationModel.None)
            {
                if (model == GazeCalculationModel.Standard)
                {
                    int newDim_Standard = (int)(_fps * 1.5);
                    if (newDim_Standard != DimensionHistory)
                        DimensionHistory = newDim_Standard;
                }
                else if (model == GazeCalculationModel.Smart)
                {
                    int newDim_Smart = (int)(_fps / 2);
                    if (newDim_Smart != DimensionHistory)
                        DimensionHistory = newDim_Smart;
                }
            }     
        }

        /// <summary>
        /// Stored in CalibrationSettings rather than on this instance; the readiness test in
        /// AddFrameData uses a fixed count of 5 regardless.
        /// </summary>
        public int MinCalibrationPoints
        {
            get
            {
                return CalibrationSettings.MinCalibrationPoints;
            }
            set
            {
                CalibrationSettings.MinCalibrationPoints = value;
            }
        }

        public bool CanCalibrate { get { return _canCalibrate; } }

        public bool IsCalibrated { get { return _isCalibrated; } }

        public bool IsCalibrating { get { return _isCalibrating; } }

        /// <summary>
        /// Select which smoothing AddFrameData applies to each eye before merging; the GazeModel
        /// setter sets all three together.
        /// </summary>
        private bool _INTERNAL_useNOTHING = false;
        private bool _INTERNAL_useAVERAGE  = false;
        private bool _INTERNAL_useWEIGHT_AVERAGE  = true;

        /// <summary>
        /// T is the low-pass weight given to the previous output. Each calibrated frame recomputes
        /// it after filtering, so a value chosen now applies to the next frame. alphaExp blends new
        /// and last points in the weighted-average path, and MaxT is the resting multiplier.
        /// </summary>
        private double T = 0.5d;
        private double alphaExp = 0.5d;
        private int MaxT = 2;

        /// <summary>
        /// Length of the three output histories, and also the count they must all reach before
        /// GazeOnScreen is set.
        /// </summary>
        private int DimensionHistory = 5;

        /// <summary>
        /// QR is used for the three-term fit on exactly five points, and SVD for the seven-term fit
        /// on six or more.
        /// </summary>
        private MathNet.Numerics.LinearRegression.DirectRegressionMethod _INTERNAL_regressionMethodFewPoints = MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR;
        private MathNet.Numerics.LinearRegression.DirectRegressionMethod _INTERNAL_regressionMethod = MathNet.Numerics.LinearRegression.DirectRegressionMethod.Svd;

        /// <summary>
        /// Smart-mode jump state: set when the gaze moves farther than the threshold, and kept
        /// while the move lasts under 1.5 s of camera time measured from StartAccelerationTime.
        /// </summary>
        private bool _triggerSlope = false;
        private double StartAccelerationTime = 0;

        private PointF LastPointHold = PointF.Empty;

        private float _dpi = 1f;

        private double DiagonaleScreen = 0;

        /// <summary>
        /// Raw camera timestamps of the latest frame and of the latest frame that produced an
        /// output.
        /// </summary>
        private double SampleTimeLast = 0d;
        private double SampleTimeLastWithEyes = 0d;

        private PointF LastScreenPointSx = PointF.Empty;
        private PointF LastScreenPointDx = PointF.Empty;

        /// <summary>
        /// _isCalibrating takes priority in AddFrameData: while it is true no gaze is produced,
        /// even if an earlier calibration exists.
        /// </summary>
        private bool _isCalibrating { get; set; } = false;
        private bool _isCalibrated { get; set; } = false;

        private bool _canCalibrate = false;

        /// <summary>
        /// Guards the calibration result builders; AddCalibrationPoint and the frame path lock the
        /// per-eye lists themselves instead.
        /// </summary>
        private object lockObject = new object();

        private Point _currentCalibratingPoint = Point.Empty;

        private Size _screenSize;
        private RectangleF _screenRectangle;
        private RectangleF _screenRectangleInflated;

        private EyeToBeUsed _eyeForCalibration = EyeToBeUsed.Both;
        private EyeToBeUsed _eye = EyeToBeUsed.LeftOrRight;

        /// <summary>
        /// Starting width for the gaze median filters, used until SmoothWindowSize is assigned.
        /// </summary>
        private int _smoothWindowSize = 9;

        private const int MEDIAN_DENOISE = 3;
        private const int MEDIAN_DENOISE_GAZEPOINT= 9;

        /// <summary>
        /// _deltaSmooth is the divisor that normalises _kSmooth in every T formula; _smooth starts
        /// at 10, but _kSmooth stays 1 until Smooth is assigned.
        /// </summary>
        private int _deltaSmooth = 200;
        private int _smooth = 10;

        private double _kSmooth = 1d;
        private float _kDimensionHistory = 1f;

        private GazeCalculationModel _gazeCalculationModel = GazeCalculationModel.Smart;

        private float _fps = 24f;

        /// <summary>
        /// default(PointF) equals PointF.Empty, which is what LastOrDefault returns when no sample
        /// matches.
        /// </summary>
        private PointF DefaultPoint = default(PointF);

        /// <summary>
        /// Sets fields directly instead of going through the ScreenSize setter, then reinitialises
        /// the lists and filters. Control.UseManaged selects MathNet's managed linear-algebra
        /// provider, which the regressions in _calibrateModel use.
        /// </summary>
        public GazePointExtractor(Size ScreenSize, float ScreenDpi)
        {
            Control.UseManaged();

            _screenSize = ScreenSize;
            _dpi = ScreenDpi;

            DiagonaleScreen = Math.Sqrt(Math.Pow(_screenSize.Width,2)+ Math.Pow(_screenSize.Height, 2));

            _screenRectangle = new RectangleF(0, 0, _screenSize.Width, _screenSize.Height);
            _updateScreeenRectangleInflated();
            _initProperties();
        }

        /// <summary>
        /// Starts or continues calibration on a new target and appends one CalibrationData for each
        /// eye being calibrated, so the default index in AddFrameData (the last entry) now points
        /// at it. Always returns true; a point added twice gets two entries.
        /// </summary>
        public bool AddCalibrationPoint(Point CalibrationPoint)
        {
            _isCalibrating = true;
            _currentCalibratingPoint = CalibrationPoint;

            CalibrationDataPoints.Add(CalibrationPoint);

            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left)
            {
                lock (CalibrationDataPointsSx)
                {
                    CalibrationDataPointsSx.Add(new CalibrationData(CalibrationPoint, _dpi, _dpi, ActualFrameInfo.CameraSource));
                }
            }
            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right)
            {
                lock (CalibrationDataPointsDx)
                {
                    CalibrationDataPointsDx.Add(new CalibrationData(CalibrationPoint, _dpi, _dpi, ActualFrameInfo.CameraSource));
                }
            }

            return true;
        }

        /// <summary>
        /// Must be called once per frame, in time order. The glint vectors are computed with the
        /// current filters first. The sample is then either stored against a calibration target or,
        /// if calibrated, turned into GazeOnScreen. GazeOnScreen stays Point.Empty while
        /// calibrating, before calibration, when no eye qualifies, and until the histories hold
        /// DimensionHistory entries.
        /// </summary>
        public void AddFrameData(Parameters FrameFeatures, double SampleTime, out Point GazeOnScreen,out string error, uint? CalibrationPointIndex = null)
        {
            // Frame period in seconds; dividing T by it turns T into a per-frame weight, so T 0.5
            // at 24 fps gives 12.
            double TimeFrame = 1f/_fps;

            SampleTimeLast = SampleTime;

            GazeOnScreen = Point.Empty;
            PointF GazeOnScreenFloat = PointF.Empty;

            _getGlintVectorFromFrameFeatures(FrameFeatures, out PointF GlintVectorSx, out PointF GlintVectorDx,out PointF EyePositionSx,out PointF EyePositionDx,out double? rateDistances, _isCalibrated);

            // A glint separation of zero in the GlintGlint path divides by zero and yields
            // infinite components; the frame is still processed, and only error reports it.
            if (float.IsInfinity(GlintVectorSx.X) || float.IsInfinity(GlintVectorSx.Y) || float.IsInfinity(GlintVectorDx.X) || float.IsInfinity(GlintVectorDx.Y))
            {
                error = "Infinity Error";
            }
            else
                error = null;

            if (_isCalibrating)
            {
                // An eye with no detection this frame produces an Empty vector and is skipped
                // rather than stored as a zero sample.
                if (!GlintVectorSx.IsEmpty && (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left))
                {
                    // A missing or out-of-range index falls back to the newest target: with three
                    // entries, index 7 or null picks 2. A negative result only arises from an
                    // empty list and is raised to 0.
                    int calibrationPointIndex = ((CalibrationPointIndex == null || CalibrationPointIndex >= CalibrationDataPointsSx.Count) ? CalibrationDataPointsSx.Count - 1 : (int)CalibrationPointIndex);
                    if (calibrationPointIndex < 0)
                        calibrationPointIndex = 0;

                    lock (CalibrationDataPointsSx)
                    {
                        CalibrationDataPointsSx[calibrationPointIndex].AddGlintVector(GlintVectorSx, EyePositionSx, SampleTime);
                    }
                }

                if (!GlintVectorDx.IsEmpty && (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right))
                {
                    int calibrationPointIndex = ((CalibrationPointIndex == null || CalibrationPointIndex >= CalibrationDataPointsDx.Count) ? CalibrationDataPointsDx.Count - 1 : (int)CalibrationPointIndex);
                    if (calibrationPointIndex < 0)
                        calibrationPointIndex = 0;

                    lock (CalibrationDataPointsDx)
                    {
                        CalibrationDataPointsDx[calibrationPointIndex].AddGlintVector(GlintVectorDx, EyePositionDx, SampleTime);
                    }
                }

                // Five targets are the minimum for the linear fit in _calibrateModel.
                if (CalibrationDataPoints.Count >= 5)
                {
                    _canCalibrate = true;
                }
            }
            else if(_isCalibrated)
            {
                // Solvers return fractions of the screen, because the fit targets were pixel
                // coordinates divided by width and height. Multiplying back gives pixels, so 0.5
                // on a 1920-wide screen is 960.
                PointF ScreenPointGazeFloatSx = PointF.Empty;
                PointF ScreenPointGazeFloatDx = PointF.Empty;

                if (GazePointModelSolverSx != null)
                {
                    ScreenPointGazeFloatSx = GazePointModelSolverSx.SolveScreenPoint(GlintVectorSx);
                    ScreenPointGazeFloatSx = new PointF(ScreenPointGazeFloatSx.X * ScreenSize.Width, ScreenPointGazeFloatSx.Y * ScreenSize.Height);
                }

                if (GazePointModelSolverDx != null)
                {
                    ScreenPointGazeFloatDx = GazePointModelSolverDx.SolveScreenPoint(GlintVectorDx);
                    ScreenPointGazeFloatDx = new PointF(ScreenPointGazeFloatDx.X * ScreenSize.Width, ScreenPointGazeFloatDx.Y * ScreenSize.Height);
                }

                //NO FILTERS
                PointF ScreenPointGazeFilteredFloatSx = PointF.Empty;
                PointF ScreenPointGazeFilteredFloatDx = PointF.Empty;

                #region DATA_WITHOUT_MEDIAN

                #region LeftEye
                // Skipped when the eye is missing. An eye whose solved point is exactly (0,0) is
                // also treated as missing, because PointF.IsEmpty tests for zero coordinates.
                if (!GlintVectorSx.IsEmpty && !ScreenPointGazeFloatSx.IsEmpty)
                {
                    PointF lastPoint = new PointF();

                    if (_INTERNAL_useNOTHING)
                    {
                        ScreenPointGazeFilteredFloatSx = ScreenPointGazeFloatSx;
                    }

                    // Median over the last _smoothWindowSize samples on each axis; the output
                    // replaces the solved point for the later steps.
                    if (_INTERNAL_useAVERAGE)
                    {
                        float x = (float)FiltroGaze_AverageGazePointSxX.ProcessSample(ScreenPointGazeFloatSx.X);
                        float y = (float)FiltroGaze_AverageGazePointSxY.ProcessSample(ScreenPointGazeFloatSx.Y);

                        ScreenPointGazeFilteredFloatSx = new PointF(x, y);
                        ScreenPointGazeFloatSx = ScreenPointGazeFilteredFloatSx;
                        lastPoint = ScreenPointGazeFilteredFloatSx;
                    }

                    // Blends the new point with the last stored one: with alphaExp 0.5, x 200 and
                    // a stored 100 give 150. The result is then combined with lastPoint through
                    // GetMeanPoint and kept in a two-entry history.
                    if (_INTERNAL_useWEIGHT_AVERAGE)
                    {
                        if (LastScreenPointsSx.Count > 0)
                        {
                            ScreenPointGazeFilteredFloatSx = new PointF
                            {
                                X = (float)(alphaExp * ScreenPointGazeFloatSx.X + (1 - alphaExp) * LastScreenPointsSx[LastScreenPointsSx.Count - 1].X),
                                Y = (float)(alphaExp * ScreenPointGazeFloatSx.Y + (1 - alphaExp) * LastScreenPointsSx[LastScreenPointsSx.Count - 1].Y)
                            };
                            ScreenPointGazeFilteredFloatSx = GetMeanPoint(lastPoint, ScreenPointGazeFilteredFloatSx);
                        }
                      
                        _adjustPointListDimension(ref LastScreenPointsSx, 2, ScreenPointGazeFilteredFloatSx);
                        ScreenPointGazeFloatSx = ScreenPointGazeFilteredFloatSx;
                    }
                }
                #endregion

                #region RightEye
                // The right eye runs through the same steps as the left, using its own filters and
                // history.
                if (!GlintVectorDx.IsEmpty && !ScreenPointGazeFloatDx.IsEmpty)
                {
                    PointF lastPoint = new PointF();

                    if (_INTERNAL_useNOTHING)
                    {
                        ScreenPointGazeFilteredFloatDx = ScreenPointGazeFloatDx;
                    }

                    if (_INTERNAL_useAVERAGE)
                    {
                        float x = (float)FiltroGaze_AverageGazePointDxX.ProcessSample(ScreenPointGazeFloatDx.X);
                        float y = (float)FiltroGaze_AverageGazePointDxY.ProcessSample(ScreenPointGazeFloatDx.Y);

                        ScreenPointGazeFilteredFloatDx = new PointF(x, y);
                        ScreenPointGazeFloatDx = ScreenPointGazeFilteredFloatDx;
                        lastPoint = ScreenPointGazeFilteredFloatSx;
                    }

                    if (_INTERNAL_useWEIGHT_AVERAGE)
                    {
                        if (LastScreenPointsDx.Count > 0)
                        {
                            ScreenPointGazeFilteredFloatDx = new PointF
                            {
                                X = (float)(alphaExp * ScreenPointGazeFloatDx.X + (1 - alphaExp) * LastScreenPointsDx[LastScreenPointsDx.Count - 1].X),
                                Y = (float)(alphaExp * ScreenPointGazeFloatDx.Y + (1 - alphaExp) * LastScreenPointsDx[LastScreenPointsDx.Count - 1].Y)
                            };
                            ScreenPointGazeFilteredFloatDx = GetMeanPoint(lastPoint, ScreenPointGazeFilteredFloatDx);
                        }
                      
                        _adjustPointListDimension(ref LastScreenPointsDx, 2, ScreenPointGazeFilteredFloatDx);
                        ScreenPointGazeFloatDx = ScreenPointGazeFilteredFloatDx;
                    }
                }
                #endregion

                // Merged point before the recursive low-pass; LastScreenPointsRaw also records it.
                PointF ScreenPointNOT_FILTERED = PointF.Empty;

                if(!ScreenPointGazeFilteredFloatSx.IsEmpty || !ScreenPointGazeFilteredFloatDx.IsEmpty)
                {
                    // With both eyes present and Eye set to Both or LeftOrRight, the eyes are
                    // merged. The first merge, with no history, uses plain GetMeanPoint. Later
                    // merges take a ratio r from _getRateAccordingCalibrationResults and pass
                    // alphaSX = 1 − r and alphaDX = 1 + r, so r 0.5 gives 0.5 and 1.5, and r 1
                    // gives 0 and 2. With Eye set to Both and only one eye visible, no branch
                    // matches and the frame produces no point.
                    if (!ScreenPointGazeFilteredFloatSx.IsEmpty && !ScreenPointGazeFilteredFloatDx.IsEmpty && (_eye == EyeToBeUsed.Both || _eye == EyeToBeUsed.LeftOrRight))
                    {
                        PointF X1 = (LastScreenPoints.Count > 0 ? LastScreenPoints[LastScreenPoints.Count - 1] : PointF.Empty);

                        float ratio = 0;
                        if (!X1.IsEmpty)
                        {
                            ratio = _getRateAccordingCalibrationResults(ScreenPointGazeFilteredFloatSx, ScreenPointGazeFilteredFloatDx, X1);
                        }

                        if (X1.IsEmpty)
                        {
                            ScreenPointNOT_FILTERED = GetMeanPoint(ScreenPointGazeFilteredFloatSx, ScreenPointGazeFilteredFloatDx);
                        }
                        else 
                        {
                            ScreenPointNOT_FILTERED = GetMeanPoint(ScreenPointGazeFilteredFloatSx, ScreenPointGazeFilteredFloatDx, alphaSX: (1f - ratio), alphaDX: (1f + ratio));
                        }
                    }
                    else if (!ScreenPointGazeFilteredFloatSx.IsEmpty && (_eye == EyeToBeUsed.LeftOrRight || _eye == EyeToBeUsed.Left)) 
                    {
                        ScreenPointNOT_FILTERED = ScreenPointGazeFilteredFloatSx;
                    }
                    else if(!ScreenPointGazeFilteredFloatDx.IsEmpty && (_eye == EyeToBeUsed.LeftOrRight || _eye == EyeToBeUsed.Right))
                    {
                        ScreenPointNOT_FILTERED = ScreenPointGazeFilteredFloatDx;
                    }

                    //APPLICO FILTRO
                    if (!ScreenPointNOT_FILTERED.IsEmpty)
                    {
                        float x = ScreenPointNOT_FILTERED.X, y = ScreenPointNOT_FILTERED.Y;
                        /// XNf = [ (XN + T * XN-1f) ] / [ 1 + T ]
                        ///   XNf: new filtered point
                        ///   XN: new raw point
                        ///   XN-1f: last filtered point
                        ///   T: constant
                        ///  

                        double T_dot_dx_dt = this.T / TimeFrame;
                        // Needs at least two stored outputs. At 24 fps with T 0.5, T_dot_dx_dt is
                        // 12, so a new x of 1000 after a stored 900 becomes (1000 + 12·900) / 13 ≈
                        // 907.7; with T 0 the point passes unchanged.
                        if (LastScreenPoints.Count > 1)
                        {
                            PointF X5 = LastScreenPoints[LastScreenPoints.Count - 1];
                            if (!X5.IsEmpty)
                            {
                                x = (float)((x + T_dot_dx_dt * X5.X) / (1d + T_dot_dx_dt));
                                y = (float)((y + T_dot_dx_dt * X5.Y) / (1d + T_dot_dx_dt));
                            }
                            else
                            {
                                // The newest stored entry is a gap marker from a frame without
                                // eyes. The output snaps to the last real point instead of
                                // blending, and if none exists the merged point passes through as
                                // is.
                                PointF X6 = LastScreenPoints.LastOrDefault(p => !p.IsEmpty);
                                if (!X6.IsEmpty)
                                {
                                    x = X6.X;
                                    y = X6.Y;
                                }
                            }
                        }

                        //XNf =  (XN + T * XN-1f) / (1 + T)
                        GazeOnScreenFloat = new PointF(x, y);

                        if (LastPointHold.IsEmpty)
                            LastPointHold = GazeOnScreenFloat;

                        // Output is withheld until all three histories are exactly
                        // DimensionHistory long. The histories still fill below this, so the first
                        // DimensionHistory frames after a reset, or after the history grows, give
                        // no point. The T chosen inside applies to the next frame's filter.
                        if (LastScreenPoints.Count == DimensionHistory && LastScreenPointsRaw.Count == DimensionHistory && LastScreenPointsApproximate.Count == DimensionHistory)
                        {
                           SampleTimeLastWithEyes = SampleTimeLast;

                            // With model None, T 0 turns the low-pass off from the next frame on.
                            if (_gazeCalculationModel == GazeCalculationModel.None)
                            {
                                ///no smooth
                                T = 0d;
                                GazeOnScreen = Point.Round(GazeOnScreenFloat);
                            }

                            if (_gazeCalculationModel == GazeCalculationModel.Standard)
                            {
                                lock (LastScreenPointsRaw)
                                {
                                    lock (LastScreenPointsApproximate)
                                    {
                                        // Looks back fps/3 samples (8 at 24 fps), clamped into the
                                        // list, and measures the distance from that older smoothed
                                        // point to the raw point before the current one, divided
                                        // by _dpi and passed through ToCm. It relies on
                                        // DimensionHistory being at least 2.
                                        int index = ((int)_fps /3);

                                        int _index = LastScreenPointsApproximate.Count - index;
                                        _index = _index < 0 ? 0 : _index >= LastScreenPointsApproximate.Count ? (LastScreenPointsApproximate.Count - 1) : _index;

                                        double DeltaRaw = Distance(LastScreenPointsApproximate[_index], LastScreenPointsRaw[LastScreenPointsApproximate.Count - 1]) / _dpi;
                                        double Delta2Raw = Distance(LastScreenPointsApproximate[_index], LastScreenPointsRaw[LastScreenPointsApproximate.Count - 2]) / _dpi;
                                        double SlopeAccordingScreenSize = ToCm(Delta2Raw);
                                        double ReferturaXSlope20Cm = ((double)ScreenSize.Width / 1280d);
                                        double ReferturaXSlope10Cm = ToCm((double)ScreenSize.Height / (double)_dpi) / 20d;
                                        double th = (ReferturaXSlope10Cm * 2);

                                        // Chooses one of three smoothing levels from the measured
                                        // move: above twice ReferturaXSlope10Cm the multiplier is
                                        // 0.25, above it 1, otherwise MaxT 2. Each is scaled by
                                        // _kSmooth / _deltaSmooth · 2, giving 0.0025, 0.01 and
                                        // 0.02 with the default _kSmooth 1, so faster moves get a
                                        // smaller T.
                                        T = (SlopeAccordingScreenSize > th ? 0.25d : (SlopeAccordingScreenSize > ReferturaXSlope10Cm ? 1 : MaxT)) * _kSmooth / (double)_deltaSmooth * 2d;
                                    }
                                }
                                GazeOnScreen = Point.Round(GazeOnScreenFloat);
                            }
                            else if (_gazeCalculationModel == GazeCalculationModel.Smart)
                            {
                                #region Settings
                                // The jump threshold is an eleventh of ToCm(screen height / dpi),
                                // never below 3.
                                double Threshold_point1 = ToCm(ScreenSize.Height / (double)_dpi) / 11d;
                                Threshold_point1 = Threshold_point1 < 3d ? 3d : Threshold_point1;

                                //I prend the point(1) relative stopping, when you will go to move quickly
                                int i = LastScreenPoints.Count - (int)(_fps/2);
                                i = i < 0 ? 0 : i >= LastScreenPoints.Count ? (LastScreenPoints.Count - 1) : i;

                                PointF LastScreenPoint1 = LastScreenPoints[i];
                                PointF LastScreenPoint2 = LastScreenPoints[LastScreenPoints.Count - 1];

                                // If that older sample is a gap marker, earlier samples are
                                // searched for a real point only when the count equals
                                // _kDimensionHistory. When none is found, a point Threshold_point1
                                // + 1 pixels to the right of the newest is used instead. In every
                                // other gap case the newest point is reused, which makes the
                                // distance zero.
                                if (LastScreenPoint1.IsEmpty && LastScreenPoints.Count == _kDimensionHistory)
                                {
                                    LastScreenPoint1 = LastScreenPoints.Take(i).LastOrDefault(p => !p.IsEmpty);

                                    LastScreenPoint1 = LastScreenPoint1 == DefaultPoint ? new PointF((float)(LastScreenPoint2.X + Threshold_point1 + 1), LastScreenPoint2.Y) : LastScreenPoint1;
                                }
                                else if (LastScreenPoint1.IsEmpty)
                                {
                                    LastScreenPoint1 = LastScreenPoint2;
                                }

                                double DeltaFixed1 = Distance(LastScreenPoint1, LastScreenPoint2) / _dpi;
                                double SlopeAccordingScreenSize = ToCm(DeltaFixed1);

                                // Elapsed camera time since the jump began, converted by a
                                // camera-specific helper chosen from ActualFrameInfo.CameraSource.
                                double timeTransition = (ActualFrameInfo.CameraSource != CameraFrameSource.CameraArtCameras) ? Do3ThinkCameraTimestampToSeconds(SampleTimeLast - StartAccelerationTime): PGRCameraTimestampToSeconds(SampleTimeLast - StartAccelerationTime);
                                #endregion

                                // Start of a jump: this frame's output holds at the last stored
                                // point, and T drops to 0.01 · _kSmooth / _deltaSmooth · 2 (0.0001
                                // with defaults), so the following frames track the eye almost
                                // unfiltered.
                                if (!_triggerSlope && SlopeAccordingScreenSize > Threshold_point1)
                                {
                                    _triggerSlope = true;
                                    StartAccelerationTime = SampleTimeLast;

                                    T = 0.01 * _kSmooth / (double)_deltaSmooth * 2d;
                                    
                                    //last pupil point
                                    GazeOnScreenFloat = LastScreenPoints[LastScreenPoints.Count - 1];
                                }
                                else if (_triggerSlope && SlopeAccordingScreenSize > Threshold_point1 && timeTransition < 1.5)
                                {
                                    //transition border through a simple filter
                                    double ratio = 0.2d;
                                    T = ratio + (1d - ratio) * (1d - Math.Exp(-timeTransition / 2d));

                                    //write down fix T constant
                                    T = _setTConstantSTANDARD();

                                    // While the jump lasts under 1.5 s, the output is combined
                                    // with the last stored point through GetMeanPoint with weights
                                    // 1 and 3.
                                    PointF tmp = LastScreenPoints.Last();
                                    GazeOnScreenFloat = GetMeanPoint(tmp, GazeOnScreenFloat, 1d, 3d);
                                }
                                else
                                {
                                    // Motion below the threshold, or a jump older than 1.5 s, ends
                                    // the transition. T returns to its resting level: 0.01 for
                                    // moves over 0.5 and 0.02 otherwise, with defaults.
                                    _triggerSlope = false;
                                    T = (SlopeAccordingScreenSize > 0.5 ? 1 : MaxT) * (_kSmooth / (double)_deltaSmooth) *2d;
                                }

                                GazeOnScreen = Point.Round(GazeOnScreenFloat);
                            }
                        }
                    }

                    //CORE FILTRATION
                    if (!GazeOnScreenFloat.IsEmpty)
                    {
                        // All three histories advance together, and only when a point was
                        // produced; LastScreenPointsRaw receives the merged point from before the
                        // filter.
                        _adjustPointListDimension(ref LastScreenPoints, DimensionHistory, GazeOnScreenFloat);
                        _adjustPointListDimension(ref LastScreenPointsRaw, DimensionHistory, ScreenPointNOT_FILTERED);
                        _adjustPointListDimension(ref LastScreenPointsApproximate, DimensionHistory, GazeOnScreenFloat);
                    }
                }
                else
                {    
                    // No eye qualified, so a gap marker goes into LastScreenPoints only; the
                    // low-pass and the Smart detector later recognise it through IsEmpty.
                    if (LastScreenPoints != null && LastScreenPointsRaw != null)
                    {
                        _adjustPointListDimension(ref LastScreenPoints, DimensionHistory, PointF.Empty);
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Scales the current T by _kSmooth / _deltaSmooth · 2; with defaults this divides T by
        /// 100.
        /// </summary>
        private double _setTConstantSTANDARD()
        {
           return T * (_kSmooth / (double)_deltaSmooth)*2d;
        }

        /// <summary>
        /// Fits only after at least five targets have been collected. Returns the resulting
        /// IsCalibrated, with error naming which eye failed, as in "SX:True DX:False".
        /// </summary>
        public bool Calibrate(out string error)
        {
            if (_canCalibrate)
            {
                bool saveOnFile = false;
                _calibrateModel(out error, saveOnFile);
                return _isCalibrated;
            }
            else
            {
                error = "can calibrate is FALSE";
                return false;
            }
        }

        /// <summary>
        /// While paused, frames are not stored, and no gaze is produced unless an earlier
        /// calibration was completed.
        /// </summary>
        public void PauseCalibration()
        {
            _isCalibrating = false;
        }

        public void RestartCalibration()
        {
            _isCalibrating = true;
        }

        /// <summary>
        /// Reports whether each eye's entry for the target passed its own check, and how many
        /// samples it holds. An eye excluded from calibration counts as passed with -1 samples, and
        /// an unknown target gives false and -1. SingleOrDefault throws if the same target was
        /// added twice.
        /// </summary>
        public bool CheckCalibrationPointStatus(Point CalibrationPoint, out int NumberSamplesSx, out int NumberSamplesDx)
        {
            NumberSamplesSx = -1;
            NumberSamplesDx = -1;

            bool resultSx = false;
            bool resultDx = false;

            lock (CalibrationDataPointsSx)
            {
                if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left)
                {
                    CalibrationData calibrationSx = CalibrationDataPointsSx.SingleOrDefault(cd => ( cd.ScreenCoordinates.X == CalibrationPoint.X && cd.ScreenCoordinates.Y == CalibrationPoint.Y ));
                    if (calibrationSx != null)
                    {
                        resultSx = calibrationSx.IsCalibrationOK;
                        NumberSamplesSx = calibrationSx.N;
                    }
                }
                else
                {
                    resultSx = true;
                }
            }
            lock (CalibrationDataPointsDx)
            {
                if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right)
                {
                    CalibrationData calibrationDx = CalibrationDataPointsDx.SingleOrDefault(cd => ( cd.ScreenCoordinates.X == CalibrationPoint.X && cd.ScreenCoordinates.Y == CalibrationPoint.Y ));
                    if (calibrationDx != null)
                    {
                        resultDx = calibrationDx.IsCalibrationOK;
                        NumberSamplesDx = calibrationDx.N;
                    }
                }
                else
                {
                    resultDx = true;
                }
            }

            return (resultSx & resultDx);
        }

        /// <summary>
        /// Each eye's solver and its calibration entries are serialised together with
        /// BinaryFormatter and Base64-encoded into slot 0 (left) or 1 (right). An eye without a
        /// solver leaves its slot null. Nothing is written, and result is false, when not
        /// calibrated.
        /// </summary>
        public string[] GetCalibrationData(out bool result)
        {
            string[] res = new string[2];

            if (_isCalibrated)
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    var binaryFormatter = new BinaryFormatter();
                    if (GazePointModelSolverSx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel
                        {
                            GazePointModelSolver = GazePointModelSolverSx,
                            CalibrationDataPoints = CalibrationDataPointsSx
                        };
                        binaryFormatter.Serialize(ms, saveModel);
                        res[0] = Convert.ToBase64String(ms.GetBuffer());
                    }
                }
                using (var ms = new System.IO.MemoryStream())
                {
                    var binaryFormatter = new BinaryFormatter();
                    if (GazePointModelSolverDx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel
                        {
                            GazePointModelSolver = GazePointModelSolverDx,
                            CalibrationDataPoints = CalibrationDataPointsDx
                        };
                        binaryFormatter.Serialize(ms, saveModel);
                        res[1] = Convert.ToBase64String(ms.GetBuffer());
                    }
                }

                result = true;
            }
            else
            {
                result = false;
            }

            return res;
        }

        /// <summary>
        /// Restores what GetCalibrationData produced. A null slot skips that eye.
        /// CalibrationDataPoints is rebuilt from whichever eye loads last, so with both present it
        /// comes from the right. Any failure, including bad Base64, is returned in exception with
        /// result false, and eyes loaded before the failure stay loaded.
        /// </summary>
        public bool SetCalibrationData(string[] CalibrationData , out Exception exception)
        {
            bool result = true;
            try
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new CustomizedBinder();

                if (CalibrationData[0] is string)
                {
                    byte[] data = Convert.FromBase64String(CalibrationData[0]);
                    using (var ms = new System.IO.MemoryStream(data))
                    {
                        var saveModel = (GazePointStatusToSaveModel)binaryFormatter.Deserialize(ms);
                        GazePointModelSolverSx = saveModel.GazePointModelSolver;
                        CalibrationDataPointsSx = saveModel.CalibrationDataPoints;
                        List<Point> CalibrationPoints = CalibrationDataPointsSx.ToArray().ToList().ConvertAll(c=> c.ScreenCoordinates);
                        CalibrationDataPoints = CalibrationPoints;
                    }
                }

                if (CalibrationData[1] is string)
                {
                    byte[] data = Convert.FromBase64String(CalibrationData[1]);
                    using (var ms = new System.IO.MemoryStream(data))
                    {
                        var saveModel = (GazePointStatusToSaveModel)binaryFormatter.Deserialize(ms);
                        GazePointModelSolverDx = saveModel.GazePointModelSolver;
                        CalibrationDataPointsDx = saveModel.CalibrationDataPoints;
                        List<Point> CalibrationPoints = CalibrationDataPointsDx.ToArray().ToList().ConvertAll(c => c.ScreenCoordinates);
                        CalibrationDataPoints = CalibrationPoints;
                    }
                }

                // Calibration is marked complete without refitting; the restored solvers are used
                // as saved.
                _isCalibrating = false;
                _isCalibrated = true;

                exception = null;
            }catch(Exception ex)
            {
                exception = ex;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Byte-array counterpart of GetCalibrationData, with the same slot layout.
        /// </summary>
        public byte[][] GetCalibrationDataBytes(out bool result)
        {
            byte[][] res = new byte[2][];

            if (_isCalibrated)
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    var binaryFormatter = new BinaryFormatter();
                    if (GazePointModelSolverSx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel
                        {
                            GazePointModelSolver = GazePointModelSolverSx,
                            CalibrationDataPoints = CalibrationDataPointsSx
                        };
                        binaryFormatter.Serialize(ms, saveModel);
                        res[0] = ms.GetBuffer();
                    }
                }
                using (var ms = new System.IO.MemoryStream())
                {
                    var binaryFormatter = new BinaryFormatter();
                    if (GazePointModelSolverDx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel
                        {
                            GazePointModelSolver = GazePointModelSolverDx,
                            CalibrationDataPoints = CalibrationDataPointsDx
                        };
                        binaryFormatter.Serialize(ms, saveModel);
                        res[1] = ms.GetBuffer();
                    }
                }
                result = true;
            }
            else
            {
                result = false;
            }

            return res;
        }

        /// <summary>
        /// Byte-array counterpart of SetCalibrationData, with the same slot, overwrite and error
        /// rules.
        /// </summary>
        public bool SetCalibrationDataBytes(byte[][] CalibrationData, out Exception exception)
        {
            bool result = true;
            try
            {
                var binaryFormatter = new BinaryFormatter();
                binaryFormatter.Binder = new CustomizedBinder();

                if (CalibrationData[0] is byte[])
                {
                    byte[] data = CalibrationData[0];
                    using (var ms = new System.IO.MemoryStream(data))
                    {
                        var saveModel = (GazePointStatusToSaveModel)binaryFormatter.Deserialize(ms);
                        GazePointModelSolverSx = saveModel.GazePointModelSolver;
                        CalibrationDataPointsSx = saveModel.CalibrationDataPoints;
                        CalibrationDataPoints = CalibrationDataPointsSx.ConvertAll(c => c.ScreenCoordinates);
                    }
                }

                if (CalibrationData[1] is byte[])
                {
                    byte[] data = CalibrationData[1];
                    using (var ms = new System.IO.MemoryStream(data))
                    {
                        var saveModel = (GazePointStatusToSaveModel)binaryFormatter.Deserialize(ms);
                        GazePointModelSolverDx = saveModel.GazePointModelSolver;
                        CalibrationDataPointsDx = saveModel.CalibrationDataPoints;
                        CalibrationDataPoints = CalibrationDataPointsDx.ConvertAll(c => c.ScreenCoordinates);
                    }
                }

                _isCalibrating = false;
                _isCalibrated = true;

                exception = null;
            }
            catch (Exception ex)
            {
                exception = ex;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns false when the target was never added. Matching entries keep their place and
        /// only have their samples cleared, so counts and the index alignment used by the result
        /// properties are preserved; the fitted solvers are untouched.
        /// </summary>
        public bool ClearCalibrationPoint(Point CalibrationPoint)
        {
            bool result = true;

            if (result = CalibrationDataPoints.Contains(CalibrationPoint))
            {
                if (CalibrationDataPointsSx != null)
                {
                    foreach (CalibrationData item in CalibrationDataPointsSx)
                    {
                        if (item.ScreenCoordinates == CalibrationPoint)
                        {
                            item.ClearCalibrationData();
                        }
                    }
                }
                if (CalibrationDataPointsDx != null)
                {
                    foreach (CalibrationData item in CalibrationDataPointsDx)
                    {
                        if (item.ScreenCoordinates == CalibrationPoint)
                        {
                            item.ClearCalibrationData(); ;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the averaging mode, minimum sample count and timing values into
        /// CalibrationSettings rather than into this instance.
        /// </summary>
        public void SetCalibrationConfiguration(CalibrarionMeanCalculation MeanExtractionType, int MinCalibrationPoints, double StartTime, double RealSampleTime)
        {
            CalibrationSettings.CalibrationMeanModality = MeanExtractionType;
            CalibrationSettings.MinCalibrationPoints = MinCalibrationPoints;
            CalibrationSettings.StartTime = StartTime;
            CalibrationSettings.RealSampleTime = RealSampleTime;
        }

        /// <summary>
        /// Drops calibration, solvers, filters and histories, while screen size, dpi, fps, eye
        /// choice and smoothing settings are kept.
        /// </summary>
        public void Reset()
        {
            _initProperties();
        }

        /// <summary>
        /// Called from the constructor, the ScreenSize setter and Reset. LastPointHold starts at
        /// the screen centre, (960, 540) on 1920x1080.
        /// </summary>
        private void _initProperties()
        {
            LastScreenPointsSx = new List<PointF>();
            LastScreenPointsDx = new List<PointF>();
            LastScreenPoints = new List<PointF>();
            LastScreenPointsApproximate = new List<PointF>();
            LastScreenPointsRaw = new List<PointF>();

            _initFrameEyeDataFilters();
            _initGazePointOnScreenFilters();

            OcchioSinistroPosizioneMedia = PointF.Empty;
            OcchioDestroPosizioneMedia = PointF.Empty;

            _isCalibrating = false;
            _isCalibrated = false;

            CalibrationDataPoints = new List<Point>();
            CalibrationDataPointsSx = new List<CalibrationData>();
            CalibrationDataPointsDx = new List<CalibrationData>();

            GazePointModelSolverSx = null;
            GazePointModelSolverDx = null;

            LastPointHold = new Point(ScreenSize.Width / 2, ScreenSize.Height / 2);

            _canCalibrate = false;
        }

        /// <summary>
        /// Fresh median filters, so the smoothing of the glint separation restarts with no history.
        /// </summary>
        private void _initFrameEyeDataFilters()
        {
            FiltroFrame_DeltaGlintSx = OnlineFilter.CreateDenoise(MEDIAN_DENOISE);
            FiltroFrame_DeltaGlintSx2 = OnlineFilter.CreateDenoise(MEDIAN_DENOISE+2);

            FiltroFrame_DeltaGlintDx = OnlineFilter.CreateDenoise(MEDIAN_DENOISE);
            FiltroFrame_DeltaGlintDx2 = OnlineFilter.CreateDenoise(MEDIAN_DENOISE+2);
        }

        private void _initGazePointOnScreenFilters()
        {
            FiltroGaze_AverageGazePointSxX = OnlineFilter.CreateDenoise(_smoothWindowSize);
            FiltroGaze_AverageGazePointSxY = OnlineFilter.CreateDenoise(_smoothWindowSize);

            FiltroGaze_AverageGazePointDxX = OnlineFilter.CreateDenoise(_smoothWindowSize);
            FiltroGaze_AverageGazePointDxY = OnlineFilter.CreateDenoise(_smoothWindowSize);
        }

        /// <summary>
        /// Returns, for each eye, a pupil-to-glint vector and an eye position. An eye counts as
        /// present when its feature object is non-null. The calibrated flag is passed in as
        /// CorrectVectors.
        /// </summary>
        private void _getGlintVectorFromFrameFeatures(Parameters FrameFeatures, out PointF GlintVectorSx, out PointF GlintVectorDx,out PointF EyePositionSx,out PointF EyePositionDx, out double? rateDistances, bool CorrectVectors)
        {
            GlintVectorSx = PointF.Empty;
            GlintVectorDx = PointF.Empty;
            EyePositionSx = PointF.Empty;
            EyePositionDx = PointF.Empty;

            rateDistances = null;

            bool _leftEyeOpen = (FrameFeatures.LeftEye != null);
            bool _rightEyeOpen = (FrameFeatures.RightEye != null);

            double distanceSx = _leftEyeOpen?1:0;
            double distanceDx = _rightEyeOpen?1:0;

            if (_leftEyeOpen || _rightEyeOpen)
            {
                // These -10000 coordinates are only read inside blocks guarded by the matching
                // open flag.
                float Lx = _leftEyeOpen ? FrameFeatures.LeftEye.Pupil.Coordinates.X : -10000;
                float Ly = _leftEyeOpen ? FrameFeatures.LeftEye.Pupil.Coordinates.Y : -10000;
                float Rx = _rightEyeOpen ? FrameFeatures.RightEye.Pupil.Coordinates.X : -10000;
                float Ry = _rightEyeOpen ? FrameFeatures.RightEye.Pupil.Coordinates.Y : -10000;

                float GL0x = _leftEyeOpen ? FrameFeatures.LeftEye.Glint0.Coordinates.X : -10000;
                float GL0y = _leftEyeOpen ? FrameFeatures.LeftEye.Glint0.Coordinates.Y : -10000;
                float GL1x = _leftEyeOpen ? (FrameFeatures.Type != ParametersTechnologyType.GlintGlintMethod) ? 0 : FrameFeatures.LeftEye.Glint1.Coordinates.X : -10000;
                float GL1y = _leftEyeOpen ? (FrameFeatures.Type != ParametersTechnologyType.GlintGlintMethod) ? 0 : FrameFeatures.LeftEye.Glint1.Coordinates.Y : -10000;

                float GR0x = _rightEyeOpen ? FrameFeatures.RightEye.Glint0.Coordinates.X : -10000;
                float GR0y = _rightEyeOpen ? FrameFeatures.RightEye.Glint0.Coordinates.Y : -10000;
                float GR1x = _rightEyeOpen ? (FrameFeatures.Type != ParametersTechnologyType.GlintGlintMethod) ? 0 : FrameFeatures.RightEye.Glint1.Coordinates.X : -10000;
                float GR1y = _rightEyeOpen ? (FrameFeatures.Type != ParametersTechnologyType.GlintGlintMethod) ? 0 : FrameFeatures.RightEye.Glint1.Coordinates.Y : -10000;


                float PVx_SX = 0, PVy_SX = 0;

                float PVx_DX = 0, PVy_DX = 0;

                 float deltaSx = 0, deltaDx= 0;

                if (_leftEyeOpen)
                {
                    // GlintGlint: the vector runs to the pupil from the midpoint of the two glints
                    // in x and from the glint with the larger y in y, divided by the
                    // median-filtered horizontal glint separation. With glints (100,50) and
                    // (120,54), pupil (110,60) and a filtered separation of 20, it is (0/20, 6/20)
                    // = (0, 0.3). The glint midpoint becomes the eye position.
                    if (FrameFeatures.Type == ParametersTechnologyType.GlintGlintMethod)
                    {
                        deltaSx = (float)FiltroFrame_DeltaGlintSx2.ProcessSample(Math.Abs(GL0x - GL1x));

                        float GMx = ((GL0x + GL1x) / (float)2);
                        float GMy = ((GL0y + GL1y) / (float)2);

                        EyePositionSx = new PointF { X = GMx, Y = GMy };
                        
                         PointF PVTmp = new PointF {
                                X = Lx - GMx,
                                Y = Ly - (GL0y >= GL1y ? GL0y : GL1y),
                         };

                        PVx_SX= PVTmp.X / deltaSx;
                        PVy_SX= PVTmp.Y / deltaSx;

                        distanceSx = deltaSx;
                    }
                    //Pupil Glint Method
                    else if (FrameFeatures.Type == ParametersTechnologyType.PupilGlintMethod)
                    {
                        // PupilGlint: the vector is the raw pupil minus the first glint, the
                        // divisor is fixed at 1, and no eye position is set.
                        deltaSx = 1;
                        PointF PVTmp = new PointF
                        {
                            X = Lx - GL0x,
                            Y = Ly - GL0y,
                        };
                        PVx_SX = PVTmp.X / deltaSx;
                        PVy_SX = PVTmp.Y / deltaSx;
                    }

                    GlintVectorSx = new PointF
                    {
                        X = PVx_SX,
                        Y = PVy_SX
                    };
                }
                else
                {
                    GlintVectorSx = PointF.Empty;
                    EyePositionSx = PointF.Empty;
                }

                if (_rightEyeOpen)
                {
                    // The right eye repeats both methods with its own separation filter.
                    if (FrameFeatures.Type == ParametersTechnologyType.GlintGlintMethod)
                    {
                        deltaDx = (float)FiltroFrame_DeltaGlintDx2.ProcessSample(Math.Abs(GR0x - GR1x));

                        float GMx = ((GR0x + GR1x) / (float)2);
                        float GMy = ((GR0y + GR1y) / (float)2);

                        EyePositionDx = new PointF { X = GMx, Y = GMy };

                        PointF PVTmp = new PointF
                        {
                            X = Rx - GMx,
                            Y = Ry - (GR0y >= GR1y ? GR0y : GR1y),
                        };

                        PVx_DX = PVTmp.X / deltaDx;
                        PVy_DX = PVTmp.Y / deltaDx;

                        distanceDx = deltaDx;
                    }
                    //Pupil Glint Method
                    else if (FrameFeatures.Type == ParametersTechnologyType.PupilGlintMethod)
                    {
                        deltaDx = 1;
                        PointF PVTmp = new PointF
                        {
                            X = Rx - GR0x,
                            Y = Ry - GR0y,
                        };

                        PVx_DX = PVTmp.X / deltaDx;
                        PVy_DX = PVTmp.Y / deltaDx;
                    }

                    GlintVectorDx = new PointF
                    {
                        X = PVx_DX,
                        Y = PVy_DX
                    };
                }
                else
                {
                    GlintVectorDx = PointF.Empty;
                    EyePositionDx = PointF.Empty;
                }

                // Only for GlintGlint with both eyes: the relative difference of the two
                // separations in percent. Separations of 18 left and 22 right give (22 − 18) / 40
                // · 100 = 10.
                if (FrameFeatures.Type == ParametersTechnologyType.GlintGlintMethod && _leftEyeOpen && _rightEyeOpen)
                {
                    rateDistances = ( distanceDx - distanceSx ) / ( distanceSx + distanceDx ) * 100d; //proporzione
                }
            }
            else { 
                GlintVectorSx = PointF.Empty;
                GlintVectorDx = PointF.Empty;
                EyePositionSx = PointF.Empty;
                EyePositionDx = PointF.Empty;
            }
        }

        /// <summary>
        /// Clears both flags first, so a failed fit leaves the extractor neither calibrating nor
        /// calibrated. Each eye is fitted in turn. If an eye has fewer than five entries, its
        /// coefficients stay null and the method returns at once, skipping any later eye.
        /// </summary>
        private void _calibrateModel(out string error,bool saveOnFile=false)
        {
            string savefileName = string.Format("calibration_data_{0}.csv", DateTime.Now.ToString("yyyy M d_hh mm"));

            _isCalibrating = false;

            _isCalibrated = false;

            bool resultLeft = false;
            bool resultRight = false;

            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left)
            {
                {
                    // Targets are normalised to 0..1 of the screen (960 on a 1920 width gives 0.5)
                    // and paired with each entry's Model coordinates.
                    double[] Xs = new double[CalibrationDataPointsSx.Count];
                    double[] Ys = new double[CalibrationDataPointsSx.Count];
                    double[][] GlintVectorsAverage = new double[CalibrationDataPointsSx.Count][];
                    List<double> PhiValues = new List<double>();
                    List<double> PhiZero = new List<double>();
                    PointF[] EyePositions = new PointF[CalibrationDataPointsSx.Count];

                    for (int i = 0; i < CalibrationDataPointsSx.Count; i++)
                    {
                        Xs[i] = (double)CalibrationDataPointsSx[i].ScreenCoordinates.X / (double)ScreenSize.Width;
                        Ys[i] = (double)CalibrationDataPointsSx[i].ScreenCoordinates.Y / (double)ScreenSize.Height;

                        ModelCoordinates modelCoordinates = CalibrationDataPointsSx[i].Model;
                        GlintVectorsAverage[i] = new double[] { (double)modelCoordinates.X, (double)modelCoordinates.Y};

                        EyePositions[i] = CalibrationDataPointsSx[i].AverageEyePosition;
                    }

                    // Mean of the per-target average eye positions; MathNet's Mean yields NaN when
                    // there are no entries.
                    OcchioSinistroPosizioneMedia = new PointF
                    {
                        X = (float)EyePositions.ToList().ConvertAll(p => p.X).Mean(),
                        Y = (float)EyePositions.ToList().ConvertAll(p => p.Y).Mean()
                    };

                    double[] pSX = null,qSX = null;
                    // With exactly five targets, x and y are fitted separately as c0 + c1·vx +
                    // c2·vy. Six or more add vx·vy, vx², vy² and vx²·vy², for seven coefficients
                    // in all.
                    if (CalibrationDataPointsSx.Count == 5)
                    {
                        pSX = Fit.LinearMultiDim(GlintVectorsAverage, Xs, _INTERNAL_regressionMethodFewPoints, d => 1d, d => d[0], d => d[1]);
                        qSX = Fit.LinearMultiDim(GlintVectorsAverage, Ys, _INTERNAL_regressionMethodFewPoints, d => 1d, d => d[0], d => d[1]);
                    }
                    else if (CalibrationDataPointsSx.Count >= 6)
                    {
                        pSX = Fit.LinearMultiDim(GlintVectorsAverage, Xs, _INTERNAL_regressionMethod, d => 1, d => d[0], d => d[1], d => (d[0] * d[1]), d => Math.Pow(d[0], 2), d => Math.Pow(d[1], 2), d => (Math.Pow(d[0], 2) * Math.Pow(d[1], 2)));
                        qSX = Fit.LinearMultiDim(GlintVectorsAverage, Ys, _INTERNAL_regressionMethod, d => 1, d => d[0], d => d[1], d => (d[0] * d[1]), d => Math.Pow(d[0], 2), d => Math.Pow(d[1], 2), d => (Math.Pow(d[0], 2) * Math.Pow(d[1], 2)));
                    }

                    if (pSX == null || qSX == null)
                    {
                        error = string.Format("SX:{0} DX:{1}", resultLeft.ToString(), resultRight.ToString());
                        return;
                    }

                    // Coefficients are narrowed to float. The solver is stored even if a
                    // coefficient is NaN; only resultLeft records that.
                    GazePointModelSolverSx = new GazePointModel
                    {
                        a = Array.ConvertAll(pSX, v => (float)v),
                        b = Array.ConvertAll(qSX, v => (float)v)
                    };

                    resultLeft = !pSX.Contains(double.NaN) && !qSX.Contains(double.NaN);

                    if (resultLeft)
                    {
                        // Quality check: every stored sample is solved back to pixels, and its
                        // distance to the target is measured through GetDistances with
                        // ToCm(1/_dpi) as the scale. With 20 samples, 15 distances of 1 or less
                        // and 3 strictly between 1 and 3 give 75% and 15%, so the two bands do not
                        // overlap. A target without samples gives 0/0, which is NaN, for both.
                        double screenCoordinatesDELTA_CM = ToCm((1 / _dpi));

                        for (int i = 0; i < CalibrationDataPointsSx.Count; i++)
                        {
                            CalibrationData calibrationDatum = CalibrationDataPointsSx[i];
                            PointF calibrationPoint = new PointF(calibrationDatum.ScreenCoordinates.X, calibrationDatum.ScreenCoordinates.Y);

                            List<PointF> pointsCalcoled = new List<PointF>();
                            foreach (PointF item in calibrationDatum.GlintVectorDataForCalibration)
                            {
                                PointF PCalc = GazePointModelSolverSx.SolveScreenPoint(item);
                                PCalc = new PointF(PCalc.X * ScreenSize.Width, PCalc.Y * ScreenSize.Height);
                                pointsCalcoled.Add(PCalc);
                            }

                            double[] distances = GetDistances(pointsCalcoled, screenCoordinatesDELTA_CM, calibrationPoint);
                            double? percentage1cm = (double)distances.Where(v => v <= 1d).Count() / (float)distances.Length * 100d;
                            calibrationDatum.CalibrationPercentage1cm = percentage1cm;

                            double? percentage3cm = (double)distances.Where(v => v > 1.0 && v < 3d).Count() / (float)distances.Length * 100d;
                            calibrationDatum.CalibrationPercentage3cm = percentage3cm;

                            // The centre of gravity of the samples becomes ResultantPoint, or null
                            // when it comes out as Empty.
                            PointF COG = GetCenterOfGravity(pointsCalcoled);

                            calibrationDatum.ResultantPoint = COG.IsEmpty ? (Point?)null : Point.Round(COG);
                        }
                    }

                    //trasposizione
                    PointF[] EyeVectorPoints = new PointF[CalibrationDataPointsSx.Count];
                    // The homography and the perspective transform map the same averaged vectors
                    // to the normalised targets. OpenCV's FindHomography, with RANSAC and a
                    // reprojection threshold of 1.0, needs at least four pairs.
                    PointF[] CalibrationPoints = new PointF[CalibrationDataPointsSx.Count];
                    for (int i = 0; i < CalibrationDataPointsSx.Count; i++)
                    {
                        CalibrationPoints[i] = new PointF((float)CalibrationDataPointsSx[i].ScreenCoordinates.X / (float)ScreenSize.Width, (float)CalibrationDataPointsSx[i].ScreenCoordinates.Y / (float)ScreenSize.Height);
                        EyeVectorPoints[i] = new PointF((float)GlintVectorsAverage[i][0], (float)GlintVectorsAverage[i][1]);
                    }

                    Matrix<double> H = new Matrix<double>(3, 3);
                    CvInvoke.FindHomography(EyeVectorPoints, CalibrationPoints, HomographyMethod.Ransac, 1.0, H);
                    
                    GazePointModelSolverSx.H = H;

                    // GetPerspectiveTransform takes exactly four pairs, chosen by
                    // _getPointsForPerspectiveTrasform.
                    _getPointsForPerspectiveTrasform(EyeVectorPoints, CalibrationPoints, out PointF[] EyeVectorPointsSelected, out PointF[] CalibrationPointsSelected);
                    Mat H_pt = CvInvoke.GetPerspectiveTransform(EyeVectorPointsSelected, CalibrationPointsSelected);

                    GazePointModelSolverSx.H_pt = H_pt;
                }
            }

            // The right eye repeats the fit, quality scoring and transforms with its own list and
            // solver.
            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right)
            {
                {
                    double[] Xs = new double[CalibrationDataPointsDx.Count];
                    double[] Ys = new double[CalibrationDataPointsDx.Count];
                    double[][] GlintVectorsAverage = new double[CalibrationDataPointsDx.Count][];
                    List<double> PhiValues = new List<double>();
                    List<double> PhiZero = new List<double>();

                    PointF[] EyePositions = new PointF[CalibrationDataPointsDx.Count];

                    for (int i = 0; i < CalibrationDataPointsDx.Count; i++)
                    {
                        Xs[i] = (double)CalibrationDataPointsDx[i].ScreenCoordinates.X / (double)ScreenSize.Width;
                        Ys[i] = (double)CalibrationDataPointsDx[i].ScreenCoordinates.Y / (double)ScreenSize.Height;

                        ModelCoordinates modelCoordinates = CalibrationDataPointsDx[i].Model;
                        GlintVectorsAverage[i] = new double[] { (double)modelCoordinates.X, (double)modelCoordinates.Y};

                        EyePositions[i] = CalibrationDataPointsDx[i].AverageEyePosition;
                    }

                    OcchioDestroPosizioneMedia = new PointF
                    {
                        X = (float)EyePositions.ToList().ConvertAll(p => p.X).Mean(),
                        Y = (float)EyePositions.ToList().ConvertAll(p => p.Y).Mean()
                    };

                    double[] pDX = null, qDX = null;
                    if (CalibrationDataPointsDx.Count == 5)
                    {
                        pDX = Fit.LinearMultiDim(GlintVectorsAverage, Xs, _INTERNAL_regressionMethodFewPoints, d => 1d, d => d[0], d => d[1]);
                        qDX = Fit.LinearMultiDim(GlintVectorsAverage, Ys, _INTERNAL_regressionMethodFewPoints, d => 1d, d => d[0], d => d[1]);
                    }
                    else if (CalibrationDataPointsDx.Count >= 6)
                    {
                        pDX = Fit.LinearMultiDim(GlintVectorsAverage, Xs, _INTERNAL_regressionMethod, d => 1, d => d[0], d => d[1], d => (d[0] * d[1]), d => Math.Pow(d[0], 2), d => Math.Pow(d[1], 2), d => (Math.Pow(d[0], 2) * Math.Pow(d[1], 2)));
                        qDX = Fit.LinearMultiDim(GlintVectorsAverage, Ys, _INTERNAL_regressionMethod, d => 1, d => d[0], d => d[1], d => (d[0] * d[1]), d => Math.Pow(d[0], 2), d => Math.Pow(d[1], 2), d => (Math.Pow(d[0], 2) * Math.Pow(d[1], 2)));
                    }

                    if (pDX == null || qDX == null)
                    {
                        error = string.Format("SX:{0} DX:{1}", resultLeft.ToString(), resultRight.ToString());
                        return;
                    }

                    GazePointModelSolverDx = new GazePointModel
                    {
                        a = Array.ConvertAll(pDX, v => (float)v),
                        b = Array.ConvertAll(qDX, v => (float)v)
                    };

                    resultRight = !pDX.Contains(double.NaN) && !qDX.Contains(double.NaN);

                    if (resultRight)
                    {
                        double screenCoordinatesDELTA_CM = ToCm((1 / _dpi));

                        for (int i = 0; i < CalibrationDataPointsDx.Count; i++)
                        {
                            CalibrationData calibrationDatum = CalibrationDataPointsDx[i];
                            PointF calibrationPoint = new PointF(calibrationDatum.ScreenCoordinates.X, calibrationDatum.ScreenCoordinates.Y);

                            List<PointF> pointsCalcoled = new List<PointF>();
                            foreach (PointF item in calibrationDatum.GlintVectorDataForCalibration)
                            {
                                PointF PCalc = GazePointModelSolverDx.SolveScreenPoint(item);
                                PCalc = new PointF(PCalc.X * ScreenSize.Width, PCalc.Y * ScreenSize.Height);
                                pointsCalcoled.Add(PCalc);
                            }

                            double[] distances = GetDistances(pointsCalcoled, screenCoordinatesDELTA_CM, calibrationPoint);
                            double? percentage1cm = (double)distances.Where(v => v <= 1d).Count() / (float)distances.Length * 100d;
                            calibrationDatum.CalibrationPercentage1cm = percentage1cm;

                            double? percentage3cm = (double)distances.Where(v => v > 1.0 && v < 3d).Count() / (float)distances.Length * 100d;
                            calibrationDatum.CalibrationPercentage3cm = percentage3cm;

                            PointF COG = GetCenterOfGravity(pointsCalcoled);

                            calibrationDatum.ResultantPoint = COG.IsEmpty?(Point?)null: Point.Round(COG);
                        }
                    }

                    //trasposizione
                    PointF[] EyeVectorPoints = new PointF[CalibrationDataPointsDx.Count];
                    PointF[] CalibrationPoints = new PointF[CalibrationDataPointsDx.Count];
                    for (int i = 0; i < CalibrationDataPointsDx.Count; i++)
                    {
                        CalibrationPoints[i] = new PointF((float)CalibrationDataPointsDx[i].ScreenCoordinates.X / (float)ScreenSize.Width, (float)CalibrationDataPointsDx[i].ScreenCoordinates.Y / (float)ScreenSize.Height);
                        EyeVectorPoints[i] = new PointF((float)GlintVectorsAverage[i][0], (float)GlintVectorsAverage[i][1]);
                    }

                    Matrix<double> H = new Matrix<double>(3, 3);
                    CvInvoke.FindHomography(EyeVectorPoints, CalibrationPoints, HomographyMethod.Ransac, 1.0, H);

                    GazePointModelSolverDx.H = H;

                    _getPointsForPerspectiveTrasform(EyeVectorPoints, CalibrationPoints, out PointF[] EyeVectorPointsSelected, out PointF[] CalibrationPointsSelected);
                    Mat H_pt = CvInvoke.GetPerspectiveTransform(EyeVectorPointsSelected, CalibrationPointsSelected);

                    GazePointModelSolverDx.H_pt = H_pt;
                }
            }


            // Success depends only on the eyes that were calibrated. LeftOrRight cannot reach the
            // final false branch, because the EyeForCalibration setter stores it as Both.
            _isCalibrated = _eyeForCalibration == EyeToBeUsed.Both ? (resultLeft && resultRight) : _eyeForCalibration == EyeToBeUsed.Left ? resultLeft : _eyeForCalibration == EyeToBeUsed.Right ? resultRight : false;

            error = _isCalibrated ? null : string.Format("SX:{0} DX:{1}", resultLeft.ToString(), resultRight.ToString());
        }

        /// <summary>
        /// Picks four targets that span the screen. Each target is paired with the target farthest
        /// from it, pairs are sorted by that distance (stable, so ties keep input order), and the
        /// ends of the first and third pairs are taken. With corners A(0.1,0.1), B(0.9,0.1),
        /// C(0.1,0.9), D(0.9,0.9) and centre E, the pairs are A–D, B–C, C–B, D–A, E–A, so the order
        /// is A, C, B, D. Needs at least three targets, and duplicate coordinates resolve to their
        /// first index.
        /// </summary>
        private void _getPointsForPerspectiveTrasform(PointF[] EyeVectorPoints,PointF[] CalibrationPoints, out PointF[] EyeVectorPointsSelected, out PointF[] CalibrationPointsSelected)
        {
            EyeVectorPointsSelected = new PointF[4];
            CalibrationPointsSelected = new PointF[4];

            List<PointF[]> orderedPoints = new List<PointF[]>();
            foreach (PointF p in CalibrationPoints)
            {
                orderedPoints.Add(new PointF[] {p, CalibrationPoints.OrderByDescending(q => (p != q ? Distance(p, q) : 0d)).ToArray()[0] });
            }
            orderedPoints = orderedPoints.OrderByDescending(p => Distance(p[0], p[1])).ToList();
            
            int index0 = Array.FindIndex(CalibrationPoints, p => p.Equals(orderedPoints[0][0]));
            int index1 = Array.FindIndex(CalibrationPoints, p => p.Equals(orderedPoints[2][0]));
            int index2 = Array.FindIndex(CalibrationPoints, p => p.Equals(orderedPoints[2][1]));
            int index3 = Array.FindIndex(CalibrationPoints, p => p.Equals(orderedPoints[0][1]));

            EyeVectorPointsSelected = new PointF[] { EyeVectorPoints[index0], EyeVectorPoints[index1], EyeVectorPoints[index2], EyeVectorPoints[index3] };
            CalibrationPointsSelected = new PointF[] { CalibrationPoints[index0], CalibrationPoints[index1], CalibrationPoints[index2], CalibrationPoints[index3] };
        } 

        /// <summary>
        /// Returns a ratio r, normally in [-1, 1], that AddFrameData turns into eye weights 1 − r
        /// and 1 + r for the merge.
        /// </summary>
        private float _getRateAccordingCalibrationResults(PointF ScreenPointGazeFloatSx, PointF ScreenPointGazeFloatDx, PointF LastGazePoint)
        {
            float v = 0f;

            //preferisco stare sulla distanza minore tra CalibrationDatato e puntoglintVettore
            //rispettto alla distanza lastGazePoint e puntoglintVettore

            double distanceSx = double.MaxValue; double distanceDx = double.MaxValue;
            // Matches each eye's estimate to its nearest calibration target. CalibrationResults1cm
            // rebuilds its array on every access, so each iteration builds it again under lock.
            for (int i = 0; i < CalibrationResults1cm.Length; i++)
            {
                double _distanceSx = Utils.Distance(CalibrationResults1cm[i].ScreenCoordinates, ScreenPointGazeFloatSx);
                
                if (_distanceSx< distanceSx)
                {
                    distanceSx = _distanceSx;
                    bestCalibrationResultLeft = CalibrationResults1cm[i];
                }

                double _distanceDx = Utils.Distance(CalibrationResults1cm[i].ScreenCoordinates, ScreenPointGazeFloatDx);
                if (_distanceDx < distanceDx)
                {
                    distanceDx = _distanceDx;
                    bestCalibrationResultRight = CalibrationResults1cm[i];
                }
            }

            // Distance-based branch, used when the eyes' nearest targets differ, when both 1 cm
            // scores are at least 50, or when both are below 50. r = (dSx − dDx) / (dSx + dDx),
            // measured against the previous output: 30 and 10 give 0.5, which is kept, and 90 and
            // 5 give 0.89, which is snapped to 1. Values whose size is under 0.2 become 0. Two
            // zero distances give 0/0 = NaN, which neither snap changes.
            if ((bestCalibrationResultLeft.ScreenCoordinates != bestCalibrationResultRight.ScreenCoordinates) || (bestCalibrationResultLeft.ResultLeft >= 50 && bestCalibrationResultRight.ResultRight >= 50) 
                || ((bestCalibrationResultLeft.ResultLeft < 20 && bestCalibrationResultRight.ResultRight < 20)) 
                || ((bestCalibrationResultLeft.ResultLeft < 50 && bestCalibrationResultRight.ResultRight < 50)))
            {
                float distance_SX_LASTPOINT = (float)Utils.Distance(LastGazePoint, ScreenPointGazeFloatSx);
                float distance_DX_LASTPOINT = (float)Utils.Distance(LastGazePoint, ScreenPointGazeFloatDx);

                v = (float)((distance_SX_LASTPOINT - distance_DX_LASTPOINT) / (distance_SX_LASTPOINT + distance_DX_LASTPOINT));

                double threeshold = 0.2d;
                if (Math.Abs(v)>1-threeshold) v = Math.Sign(v);
                else if (Math.Abs(v) < threeshold) v = 0;
            }
            else
            {
                // Reached when both eyes share a nearest target and exactly one score is under 50.
                // A weak left score raises the right eye's weight (r 1 below 20, 0.5 below 50);
                // otherwise a weak right score raises the left eye's weight (r −1 or −0.5).
                if (bestCalibrationResultLeft.ResultLeft < 20)
                {
                    v =  1f;
                }
                else if (bestCalibrationResultLeft.ResultLeft < 50)
                {
                   v = 0.5f;
                }
                else if (bestCalibrationResultRight.ResultRight < 20)
                {
                    v = -1f;
                }
                else if (bestCalibrationResultRight.ResultRight < 50)
                {
                    v = -0.5f;
                }
            }

            return v;
        }

        /// <summary>
        /// Grows the screen rectangle by a fifth of its size on every side, then shifts it up and
        /// left by a tenth of the grown size: 1920x1080 becomes X −652.8, Y −367.2, 2688 by 1512.
        /// </summary>
        private void _updateScreeenRectangleInflated()
        {
            _screenRectangleInflated = _screenRectangle;
            _screenRectangleInflated.Inflate(_screenRectangleInflated.Width / 5f, _screenRectangleInflated.Height / 5f);
            _screenRectangleInflated.Offset(-_screenRectangleInflated.Width/10f, -_screenRectangleInflated.Height/10f);
        }
        /// <summary>
        /// Keeps the list capped at Dimension by removing the oldest entries before appending: with
        /// Dimension 2, [a, b] plus c gives [b, c]. A null list is created, and with Dimension zero
        /// or less nothing is removed and the list keeps growing.
        /// </summary>
        private void _adjustPointListDimension(ref List<PointF> PointList, int Dimension, PointF NewPoint)
        {
            if (PointList == null)
                PointList = new List<PointF>();

            if (PointList.Count >= Dimension && PointList.Count>0 && Dimension>0)
                while (PointList.Count >= Dimension)
                    PointList.RemoveAt(0);
            PointList.Add(NewPoint);
        }
    }
}
