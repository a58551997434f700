/*
 * Turns per-frame pupil and corneal-glint coordinates into a gaze point in screen pixels. It does
 * this in two phases. While calibrating, AddCalibrationPoint opens a slot per eye for each
 * on-screen target and AddFrameData adds that frame's glint vectors to a slot. Calibrate then
 * fits, per eye, a regression from glint vectors to screen coordinates normalised to 0..1. Once
 * calibrated, AddFrameData solves each eye, smooths it, blends the two eyes and runs an adaptive
 * low-pass whose constant T is retuned from recent motion. The point histories, median filters,
 * calibration lists and solvers persist between calls; _initProperties clears them, and
 * calibration state can be exported and restored through BinaryFormatter.
 */
using MathNet.Filtering;
using MathNet.Numerics;
using MathNet.Numerics.LinearRegression;
using MathNet.Numerics.Statistics;
using StrutturaDatiEyeTracker;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// One instance carries every piece of calibration and smoothing state for a tracking session.
    /// The lock blocks cover only the per-eye calibration lists and the building of result arrays.
    /// The history lists, filters and T are read and written without locking.
    /// </summary>
    public class GazePointExtractor
    {
        /// <summary>
        /// Attributi privati
        /// </summary>
        #region "Private attributes"
        internal bool _INTERNAL_useNOTHING = false,
                      _INTERNAL_useAVERAGE = false,
                      _INTERNAL_useWEIGHT_AVERAGE = true;
        /// <summary>
        /// QR is used when an eye has exactly 5 calibration slots and the fit has 3 terms. SVD is
        /// used for 6 to 25 slots and the 7-term polynomial fit.
        /// </summary>
        internal MathNet.Numerics.LinearRegression.DirectRegressionMethod _INTERNAL_regressionMethodFewPoints = DirectRegressionMethod.QR,
                                      _INTERNAL_regressionMethod = DirectRegressionMethod.Svd;

        /// <summary>
        /// Default time constant of the final low-pass. The filter weight is K = T / (1/fps); with
        /// T 0.5 at 24 fps, K is 12.
        /// </summary>
        private const double defaultT = 0.5;

        /// <summary>
        /// T is rewritten at run time by the Standard and Smart tuning steps. alphaExp is the
        /// weight of the new sample in the per-eye exponential blend; at 0.5, old and new count
        /// equally.
        /// </summary>
        double T = defaultT,
               alphaExp = 0.5;
        /// <summary>
        /// _triggerSlope records that the Smart model is in a fast-movement phase that began at
        /// StartAccelerationTime, which is in camera timestamp units. MaxT is the multiplier chosen
        /// when the gaze is nearly still.
        /// </summary>
        bool _triggerSlope = false;
        int MaxT = 2;
        double StartAccelerationTime = 0;
        /// <summary>
        /// The screen size, its diagonal and both rectangles are recomputed together whenever the
        /// size is set.
        /// </summary>
        Size _screenSize;
        double DiagonaleScreen;
        RectangleF _screenRectangle, _screenRectangleInflated;
        /// <summary>
        /// Capacity of LastScreenPoints, LastScreenPointsRaw and LastScreenPointsApproximate. T is
        /// retuned only once all three are this long. _setDimensionHistory replaces the starting
        /// value of 5 once FPS or GazeModel is set.
        /// </summary>
        int DimensionHistory = 5;
        /// <summary>
        /// Median window lengths. The frame filters are built with MEDIAN_DENOISE and
        /// MEDIAN_DENOISE + 2.
        /// </summary>
        const int MEDIAN_DENOISE = 3,
            MEDIAN_DENOISE_GAZEPOINT = 9;
        /// <summary>
        /// LastScreenPointsSx and LastScreenPointsDx keep the last exponentially smoothed point of
        /// each eye, capped at 2 entries. LastScreenPoints holds the output gaze, including Empty
        /// markers for frames without eyes. LastScreenPointsRaw holds the blended point before the
        /// low-pass. LastScreenPointsApproximate holds another copy of the output.
        /// </summary>
        List<PointF> LastScreenPointsSx,
                     LastScreenPointsDx,
                     LastScreenPointsApproximate,
                     LastScreenPoints,
                     LastScreenPointsRaw;
        /// <summary>
        /// MathNet median-denoise online filters. Each keeps its own sample window, so rebuilding
        /// one drops its history. The FiltroFrame pair filters the inter-glint distance; the
        /// FiltroGaze filters smooth each screen axis of each eye separately.
        /// </summary>
        OnlineFilter
                     FiltroFrame_DeltaGlintSx,
                     FiltroFrame_DeltaGlintSx2,
                     FiltroFrame_DeltaGlintDx,
                     FiltroFrame_DeltaGlintDx2,
                     
                     FiltroGaze_AverageGazePointSxX,
                     FiltroGaze_AverageGazePointSxY,
                     FiltroGaze_AverageGazePointDxX,
                     FiltroGaze_AverageGazePointDxY;
        /// <summary>
        /// SampleTimeLast is overwritten on every frame. SampleTimeLastWithEyes is set only when T
        /// retuning runs.
        /// </summary>
        double SampleTimeLast = 0,
               SampleTimeLastWithEyes = 0;
        /// <summary>
        /// LastPointHold is reset to the screen centre by _initProperties. AddFrameData replaces it
        /// only while it is Empty.
        /// </summary>
        PointF LastPointHold = PointF.Empty,
               OcchioSinistroPosizioneMedia = PointF.Empty,
               OcchioDestroPosizioneMedia = PointF.Empty;
        PointF LastScreenPointSx = PointF.Empty,
               LastScreenPointDx = PointF.Empty;
        /// <summary>
        /// Guards the building of the calibration result arrays.
        /// </summary>
        object lockObject = new object();
        /// <summary>
        /// Equals PointF.Empty. It is used to recognise when LastOrDefault found no matching point.
        /// </summary>
        PointF DefaultPoint = default(PointF);

        /// <summary>
        /// Parametri di calibrazione
        /// </summary>
        #region "Parametri di calibrazione"
        bool _isCalibrating,
             _isCalibrated;
        /// <summary>
        /// CalibrationDataPoints lists the target screen points in the order they were added. The
        /// Sx and Dx lists run parallel to it, one CalibrationData per slot, for each eye being
        /// calibrated. The solvers stay null until a fit succeeds or saved data is loaded.
        /// </summary>
        List<Point> CalibrationDataPoints;
        List<CalibrationData> CalibrationDataPointsSx,
                              CalibrationDataPointsDx;
        GazePointModel GazePointModelSolverSx,
                       GazePointModelSolverDx;
        float _dpi = 1.0f;

        /// <summary>
        /// Punti raccolti per calibrazione
        /// </summary>
        #region "Punti raccolti per calibrazione"
        /// <summary>
        /// Punti raccolti per calibrazione
        /// </summary>
        public Point[] CalibrationPoints
        {
            get
            {
                // Returns a fresh array, so callers cannot change the internal list through it.
                return CalibrationDataPoints.ToArray();
            }
        }
        public CalibrationDataResults[] CalibrationResults1cm
        {
            get
            {
                // Null until a calibration has succeeded or been loaded.
                if (!_isCalibrated) return null;
                CalibrationDataResults[] RET = null;
                lock (lockObject)
                {
                    RET = new CalibrationDataResults[CalibrationDataPoints.Count];
                    // Per-eye results are filled in only when that eye's list has exactly one
                    // entry per target. For example, a right-eye-only calibration leaves the left
                    // list empty, so every ResultLeft and ResultantPointLeft is null.
                    bool tokenSx = CalibrationDataPointsSx != null && CalibrationDataPointsSx.Count == CalibrationDataPoints.Count;
                    bool tokenDx = CalibrationDataPointsDx != null && CalibrationDataPointsDx.Count == CalibrationDataPoints.Count;
                    for (int i = 0; i < CalibrationDataPoints.Count; i++)
                    {
                        RET[i] = new CalibrationDataResults()
                        {
                            ScreenCoordinates = CalibrationDataPoints[i],
                            ResultLeft = tokenSx ? CalibrationDataPointsSx[i].CalibrationPercentage1cm : null,
                            ResultRight = tokenDx ? CalibrationDataPointsDx[i].CalibrationPercentage1cm : null,
                            ResultantPointLeft = tokenSx ? CalibrationDataPointsSx[i].ResultantPoint : null,
                            ResultantPointRight = tokenDx ? CalibrationDataPointsDx[i].ResultantPoint : null
                        };
                    }
                }
                return RET;
            }
        }
        /// <summary>
        /// Same layout as CalibrationResults1cm, but each eye reports the percentage of its samples
        /// that landed between 1 and 3 from the target.
        /// </summary>
        public CalibrationDataResults[] CalibrationResults3cm
        {
            get
            {
                if (!_isCalibrated) return null;
                CalibrationDataResults[] RET = null;
                lock (lockObject)
                {
                    RET = new CalibrationDataResults[CalibrationDataPoints.Count];
                    bool tokenSx = CalibrationDataPointsSx != null && CalibrationDataPointsSx.Count == CalibrationDataPoints.Count;
                    bool tokenDx = CalibrationDataPointsDx != null && CalibrationDataPointsDx.Count == CalibrationDataPoints.Count;
                    for (int i = 0; i < CalibrationDataPoints.Count; i++)
                    {
                        RET[i] = new CalibrationDataResults()
                        {
                            ScreenCoordinates = CalibrationDataPoints[i],
                            ResultLeft = tokenSx ? CalibrationDataPointsSx[i].CalibrationPercentage3cm : null,
                            ResultRight = tokenDx ? CalibrationDataPointsDx[i].CalibrationPercentage3cm : null,
                            ResultantPointLeft = tokenSx ? CalibrationDataPointsSx[i].ResultantPoint : null,
                            ResultantPointRight = tokenDx ? CalibrationDataPointsDx[i].ResultantPoint : null
                        };
                    }
                }
                return RET;
            }
        }
        /// <summary>
        /// Static, so every instance shares these two values. _getRateAccordingCalibrationResults
        /// overwrites them on each blended frame.
        /// </summary>
        static CalibrationDataResults bestCalibrationResultLeft = new CalibrationDataResults(),
                                      bestCalibrationResultRight = new CalibrationDataResults();
        #endregion
        #region "Punto della calibrazione corrente"
        Point _currentCalibratingPoint = Point.Empty;
        /// <summary>
        /// Punto raccolti per calibrazione
        /// </summary>
        public Point CurrentCalibratingPoint
        {
            get
            {
                // Outside calibration this reports Point.Empty, even if a target was set earlier.
                if (_isCalibrating)
                    return _currentCalibratingPoint;
                else
                    return Point.Empty;
            }
        }
        #endregion

        #endregion

        #endregion

        #region "Settabili"

        /// <summary>
        /// Dimensioni dello schermo
        /// </summary>
        public Size ScreenSize
        {
            get { return _screenSize; }
            // Setting a size recomputes the geometry and then calls _initProperties. This discards
            // calibration, solvers, histories and filters.
            set { _screenSize = value;
                DiagonaleScreen = Math.Sqrt(Math.Pow(_screenSize.Width, 2) + Math.Pow(_screenSize.Height, 2));
                _screenRectangle = new RectangleF(0, 0, _screenSize.Width, _screenSize.Height);
                _updateScreeenRectangleInflated();
                _initProperties();
            }
        }
        /// <summary>
        /// DPI schermo
        /// </summary>
        public float Dpi
        {
            get { return _dpi; }
            set { _dpi = value; }
        }
        /// <summary>
        /// Occhio per la calibrazione
        /// </summary>
        public EyeToBeUsed EyeForCalibration
        {
            get { return _eyeForCalibration; }
            set {
                // LeftOrRight is stored as Both, so calibration collects data for both eyes. An
                // undefined enum value leaves the previous choice in place.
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
                    default:
                        return;
                }
            }
        }
        EyeToBeUsed _eyeForCalibration = EyeToBeUsed.Both;
        /// <summary>
        /// Occhi che devono essere usati per la raccolta dei dati
        /// </summary>
        public EyeToBeUsed Eye {
            get { return _eye; }
            // Setting Eye also runs the EyeForCalibration setter, so the calibration eye always
            // follows it.
            set { _eye = value; EyeForCalibration = value; }
        }
        EyeToBeUsed _eye = EyeToBeUsed.LeftOrRight;
        /// <summary>
        /// Imposta la dimensione della finestra dei filtri applicati
        /// </summary>
        public int SmoothWindowSize
        {
            get { return _smoothWindowSize; }
            // Values outside 3..40 fall back to 20, not to the starting 9. The four gaze filters
            // are rebuilt either way, which drops their windows.
            set { _smoothWindowSize = value >= 3 && value <= 40 ? value : 20; _initGazePointOnScreenFilters(); }
        }
        int _smoothWindowSize = 9;
        /// <summary>
        /// Divisor shared by every T formula. MaxSmooth exposes it as the upper bound for Smooth.
        /// </summary>
        int _deltaSmooth = 200;
        /// <summary>
        /// Smooth massimo degli smooth
        /// </summary>
        public int MaxSmooth { get { return _deltaSmooth; } }
        int _smooth = 10;
        /// <summary>
        /// Valore dello smooth per la percentuale di tempo costante tra il fotogramma attuale e quello precedente
        /// </summary>
        public int Smooth
        {
            get { return _smooth; }
            set
            {
                // Out-of-range values become round(200/3) = 67. _kSmooth, the multiplier actually
                // used in the T formulas, copies the result.
                _smooth = value >= 1 && value <= _deltaSmooth ? value : (int)Math.Round(_deltaSmooth / 3d);
                _kSmooth = _smooth;
            }
        }
        /// <summary>
        /// Starts at 1, not at _smooth's 10, until Smooth is first assigned.
        /// </summary>
        double _kSmooth = 1;
        /// <summary>
        /// fps / 24, so it is 1 at the default 24 fps. The Smart branch compares a history count
        /// against it.
        /// </summary>
        float _kDimensionHistory = 1f;
        GazeCalculationModel _gazeCalculationModel = GazeCalculationModel.Smart;
        /// <summary>
        /// Modello di calcolo del gazepoint
        /// </summary>
        public GazeCalculationModel GazeModel {
            get { return _gazeCalculationModel; }
            // History length is recomputed first; then the stage flags are rewritten. Unsmoothed
            // and any other value select pass-through only.
            set { _gazeCalculationModel = value; _setDimensionHistory(_fps, _gazeCalculationModel);
                if (_gazeCalculationModel == GazeCalculationModel.Smart)
                {
                    _INTERNAL_useNOTHING = false;
                    _INTERNAL_useAVERAGE = true;
                    _INTERNAL_useWEIGHT_AVERAGE = false;
                } else if (_gazeCalculationModel == GazeCalculationModel.Standard)
                {
                    _INTERNAL_useNOTHING = false;
                    _INTERNAL_useAVERAGE = true;
                    _INTERNAL_useWEIGHT_AVERAGE = false;
                } else
                {
                    _INTERNAL_useNOTHING = true;
                    _INTERNAL_useAVERAGE = false;
                    _INTERNAL_useWEIGHT_AVERAGE = false;
                }
            }
        }
        /// <summary>
        /// Imposta la dimensione della finestra dei FPS
        /// </summary>
        public float FPS
        {
            get { return _fps; }
            // Changing FPS also resizes the history target. dtSampleRate in AddFrameData uses this
            // value on the next frame.
            set { _fps = value; _setDimensionHistory(_fps, _gazeCalculationModel); }
        }
        float _fps = 24f;
        #endregion

        #region "private methods"
        private void _setDimensionHistory(float fps, GazeCalculationModel model)
        {
            // Reads the _fps field rather than the fps argument; all callers pass _fps anyway.
            _kDimensionHistory = _fps / 24f;
            switch (model)
            {
                case GazeCalculationModel.Unsmoothed:
                    break;
                case GazeCalculationModel.Standard:
                    // Standard keeps 1.5 × fps frames (36 at 24 fps). Smart keeps 0.5 × fps (12 at
                    // 24 fps). Unsmoothed leaves the current length as it is. Existing lists are
                    // not trimmed here; they shrink as new points are added.
                    int val = (int)(fps * 0.5 * 3);
                    if (val != DimensionHistory)
                        DimensionHistory = val;
                    break;
                case GazeCalculationModel.Smart:
                    int val2 = (int)(fps * 0.5);
                    if (val2 != DimensionHistory)
                        DimensionHistory = val2;
                    break;
                default:
                    break;
            }
        }
        #region "Parametri di calibrazione"
        /// <summary>
        /// Numero minimo di punti per calibrare
        /// </summary>
        public int MinCalibrationPoints { get { return CalibrationSettings.MinCalibrationPoints; } set { CalibrationSettings.MinCalibrationPoints = value; } }
        #endregion

        #endregion
        /// <summary>
        /// Variabili di stato della calibrazione
        /// </summary>
        #region "Status"
        /// <summary>
        /// Può calibrare
        /// </summary>
        public bool CanCalibrate
        {
            get { return _canCalibrate; }
        }
        bool _canCalibrate = false;
        /// <summary>
        /// E' calibrato
        /// </summary>
        public bool IsCalibrated
        {
            get { return _isCalibrated; }
        }
        /// <summary>
        /// E' in calibrazione
        /// </summary>
        public bool IsCalibrating
        {
            get { return _isCalibrating; }
        }
        #endregion

        /// <summary>
        /// Costruttore
        /// </summary>
        /// <param name="ScreenSize">Dimensioni desiderate per lo schermo target</param>
        public GazePointExtractor(Size ScreenSize, float ScreenDpi)
        {
            // Switches MathNet to its managed linear algebra provider before any fitting takes
            // place.
            MathNet.Numerics.Control.UseManaged();
            // Fields are set directly, not through the ScreenSize setter. The effect is the same:
            // the geometry is computed and everything is reset.
            _screenSize = ScreenSize;
            _dpi = ScreenDpi;
            DiagonaleScreen = Math.Sqrt(Math.Pow(_screenSize.Width, 2) + Math.Pow(_screenSize.Height, 2));
            _screenRectangle = new RectangleF(0, 0, _screenSize.Width, _screenSize.Height);
            _updateScreeenRectangleInflated();
            _initProperties();
        }
        #region "Methods"
        /// <summary>
        /// Aggiunge un punto di calibrazione
        /// </summary>
        /// <param name="RelativeCalibrationPoint">Punto relativo dello schermo al centro dello schermo (posizione relativa se l'occhio è a 60cm circa dallo schermo)</param>
        /// <returns></returns>
        public bool AddCalibrationPoint(Point CalibrationPoint)
        {
            // Starts or continues calibration and appends a slot for each eye being calibrated.
            // The same target can be added twice, creating two slots. CheckCalibrationPointStatus
            // then throws, because SingleOrDefault finds two matches. The method always returns
            // true.
            _isCalibrating = true;
            _currentCalibratingPoint = CalibrationPoint;
            CalibrationDataPoints.Add(CalibrationPoint);
            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left)
                lock (CalibrationDataPointsSx)
                    CalibrationDataPointsSx.Add(new CalibrationData(CalibrationPoint, _dpi, _dpi, ActualFrameInfo.CameraSource));
            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right)
                lock (CalibrationDataPointsDx)
                    CalibrationDataPointsDx.Add(new CalibrationData(CalibrationPoint, _dpi, _dpi, ActualFrameInfo.CameraSource));
            return true;
        }

        /// <summary>
        /// Copied once per frame in AddFrameData. It feeds the Standard tuning branch.
        /// </summary>
        public int CameraWidth { get; set; }

        /// <summary>
        /// Aggiunge dati sul fotogramma
        /// </summary>
        /// <param name="FrameFeatures"></param>
        /// <param name="SampleTime"></param>
        /// <param name="GazeOnScreen"></param>
        public void AddFrameData(Parameters FrameFeatures, double SampleTime, out PointF GazeOnScreenF, out string error, uint? CalibrationPointIndex = null)
        {
            // Frame period in seconds; 24 fps gives 0.041667.
            double dtSampleRate = 1.0f / _fps;
            SampleTimeLast = SampleTime;
            GazeOnScreenF = PointF.Empty;
            int CameraWidth_ = CameraWidth;

            PointF GlintVector_sx,
                   GlintVector_dx,
                   EyePosition_sx,
                   EyePosition_dx;
            double? rateDistances = null;
            // Both glint vectors are computed on every frame, whether the extractor is calibrating
            // or calibrated.
            _getGlintVectorFromFrameFeatures(FrameFeatures, out GlintVector_sx, out GlintVector_dx, out EyePosition_sx, out EyePosition_dx, out rateDistances, _isCalibrated);
            // Only infinite components are reported. A 0/0 glint normalisation gives NaN and is
            // not flagged. Processing continues either way.
            if (float.IsInfinity(GlintVector_sx.X) || float.IsInfinity(GlintVector_sx.Y) || float.IsInfinity(GlintVector_dx.X) || float.IsInfinity(GlintVector_dx.Y))
            {
                error = "Infinity Error";
            }
            else error = null;
            // While calibrating, frames are only collected and no gaze point is produced.
            // GazeOnScreenF stays Empty.
            if (_isCalibrating)
            {
                // Do nothing se non c'è nessun glintvector
                if (!GlintVector_sx.IsEmpty)
                    if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left)
                    {
                        // A null or out-of-range index goes to the newest slot. For example, with
                        // 3 slots and index 7, samples go to slot 2. A negative result is clamped
                        // to 0.
                        int indx = CalibrationPointIndex == null || CalibrationPointIndex >= CalibrationDataPointsSx.Count ? CalibrationDataPointsSx.Count - 1 : (int)CalibrationPointIndex.Value;
                        if (indx < 0) indx = 0;
                        lock (CalibrationDataPointsSx)
                            CalibrationDataPointsSx[indx].AddGlintVector(GlintVector_sx, EyePosition_sx, SampleTime);
                    }
                if (!GlintVector_dx.IsEmpty)
                    if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right)
                    {
                        int indx = CalibrationPointIndex == null || CalibrationPointIndex >= CalibrationDataPointsDx.Count ? CalibrationDataPointsDx.Count - 1 : (int)CalibrationPointIndex.Value;
                        if (indx < 0) indx = 0;
                        lock (CalibrationDataPointsDx)
                            CalibrationDataPointsDx[indx].AddGlintVector(GlintVector_dx, EyePosition_dx, SampleTime);
                    }
                // Calibrate is unlocked as soon as one target exists, even if no samples have
                // reached it.
                if (CalibrationDataPoints.Count >= 1)
                {
                    _canCalibrate = true;
                }
            }
            else if (_isCalibrated)
            {
                PointF ScreenPointGazeSx = PointF.Empty,
                       ScreenPointGazeDx = PointF.Empty;
                        // SolveScreenPoint works in normalised screen space, so the result is
                        // scaled by the screen size into pixels.
                        if (GazePointModelSolverSx != null)
                        {
                            ScreenPointGazeSx = GazePointModelSolverSx.SolveScreenPoint(GlintVector_sx);
                            ScreenPointGazeSx = new PointF(ScreenPointGazeSx.X * ScreenSize.Width, ScreenPointGazeSx.Y * ScreenSize.Height);
                        }
                        if (GazePointModelSolverDx != null)
                        {
                            ScreenPointGazeDx = GazePointModelSolverDx.SolveScreenPoint(GlintVector_dx);
                            ScreenPointGazeDx = new PointF(ScreenPointGazeDx.X * ScreenSize.Width, ScreenPointGazeDx.Y * ScreenSize.Height);
                        }

                PointF ScreenPointGazeSxRaw = PointF.Empty,
                       ScreenPointGazeDxRaw = PointF.Empty;
                // Do nothing se non c'è nessun glintvector o gazepoint
                if (!GlintVector_sx.IsEmpty && !ScreenPointGazeSx.IsEmpty)
                {
                    PointF ScreenPointGazeSxAverage = PointF.Empty;
                    // The flags stack. Pass-through copies the solved point. The median stage
                    // replaces it with the filtered value. The exponential stage blends whatever
                    // the earlier stages produced.
                    if (_INTERNAL_useNOTHING)
                    {
                        ScreenPointGazeSxRaw = ScreenPointGazeSx;
                    }
                    if (_INTERNAL_useAVERAGE)
                    {
                        float xS = (float)FiltroGaze_AverageGazePointSxX.ProcessSample(ScreenPointGazeSx.X);
                        float yS = (float)FiltroGaze_AverageGazePointSxY.ProcessSample(ScreenPointGazeSx.Y);
                        ScreenPointGazeSxRaw = new PointF(xS, yS);
                        ScreenPointGazeSx = ScreenPointGazeSxRaw;
                        ScreenPointGazeSxAverage = ScreenPointGazeSxRaw;
                    }
                    if (_INTERNAL_useWEIGHT_AVERAGE)
                    {
                        if (LastScreenPointsSx.Count > 0)
                        {
                            // With alphaExp 0.5, a new point (100,200) and a previous smoothed
                            // point (80,180) give (90,190). If the median stage also ran, the
                            // result is then averaged with the median output at equal weights.
                            ScreenPointGazeSxRaw = new PointF()
                            {
                                X = (float)(alphaExp * ScreenPointGazeSx.X + (1 - alphaExp) * LastScreenPointsSx[LastScreenPointsSx.Count - 1].X),
                                Y = (float)(alphaExp * ScreenPointGazeSx.Y + (1 - alphaExp) * LastScreenPointsSx[LastScreenPointsSx.Count - 1].Y)
                            };
                            if (!ScreenPointGazeSxAverage.IsEmpty)
                                ScreenPointGazeSxRaw = Utils.GetMeanPoint(ScreenPointGazeSxAverage, ScreenPointGazeSxRaw, 1, 1);
                        }
                        // Keeps at most 2 entries. On the first frame the list is empty, so the
                        // point passes unblended and is stored as the reference for the next
                        // frame.
                        _adjustPointListDimension(ref LastScreenPointsSx, 2, ScreenPointGazeSxRaw);
                        ScreenPointGazeSx = ScreenPointGazeSxRaw;
                    }                    
                }
                if (!GlintVector_dx.IsEmpty && !ScreenPointGazeDx.IsEmpty)
                {
                    PointF ScreenPointGazeDxAverage = PointF.Empty;
                    if (_INTERNAL_useNOTHING)
                    {
                        ScreenPointGazeDxRaw = ScreenPointGazeDx;
                    }
                    if (_INTERNAL_useAVERAGE)
                    {
                        float xS = (float)FiltroGaze_AverageGazePointDxX.ProcessSample(ScreenPointGazeDx.X);
                        float yS = (float)FiltroGaze_AverageGazePointDxY.ProcessSample(ScreenPointGazeDx.Y);
                        ScreenPointGazeDxRaw = new PointF(xS, yS);
                        ScreenPointGazeDx = ScreenPointGazeDxRaw;
                        ScreenPointGazeDxAverage = ScreenPointGazeSxRaw;
                    }
                    if (_INTERNAL_useWEIGHT_AVERAGE)
                    {
                        if (LastScreenPointsDx.Count > 0)
                        {
                            // Mirrors the left-eye exponential blend, using the right eye's own
                            // two-entry history.
                            ScreenPointGazeDxRaw = new PointF()
                            {
                                X = (float)(alphaExp * ScreenPointGazeDx.X + (1 - alphaExp) * LastScreenPointsDx[LastScreenPointsDx.Count - 1].X),
                                Y = (float)(alphaExp * ScreenPointGazeDx.Y + (1 - alphaExp) * LastScreenPointsDx[LastScreenPointsDx.Count - 1].Y)
                            };
                            if (!ScreenPointGazeDxAverage.IsEmpty)
                                ScreenPointGazeDxRaw = Utils.GetMeanPoint(ScreenPointGazeDxAverage, ScreenPointGazeDxRaw, 1, 1);
                        }
                        _adjustPointListDimension(ref LastScreenPointsDx, 2, ScreenPointGazeDxRaw);
                        ScreenPointGazeDx = ScreenPointGazeDxRaw;
                    }
                    
                }

                PointF avgSmoothedScreenGazePoint = PointF.Empty;
                // Runs only if at least one eye produced a smoothed point. Otherwise the frame is
                // recorded as a gap in the else branch.
                if (!ScreenPointGazeSxRaw.IsEmpty || !ScreenPointGazeDxRaw.IsEmpty)
                {
                    if (!ScreenPointGazeSxRaw.IsEmpty && !ScreenPointGazeDxRaw.IsEmpty)
                    {
                        // With both eyes present and Eye set to Both or LeftOrRight, the two
                        // points are blended using weights derived from the calibration quality
                        // and from each eye's distance to the last output.
                        if (_eye == EyeToBeUsed.Both || _eye == EyeToBeUsed.LeftOrRight)
                        {
                            PointF SmoothedGazePoint0 = LastScreenPoints.Count > 0 ? LastScreenPoints[LastScreenPoints.Count - 1] : PointF.Empty;
                            float rateActualFrame = 0;
                            if (!SmoothedGazePoint0.IsEmpty)
                            {
                                // Returns a rate in [-1, 1]. The left weight is 1 - rate and the
                                // right weight is 1 + rate. For example, a rate of 0.5 passes
                                // weights 0.5 and 1.5, and a rate of -1 puts all weight on the
                                // left eye.
                                rateActualFrame = _getRateAccordingCalibrationResults(ScreenPointGazeSxRaw, ScreenPointGazeDxRaw, SmoothedGazePoint0);
                            }
                            if (SmoothedGazePoint0.IsEmpty)
                            {
                                // Without a previous output point (the first frame, or after a
                                // gap), both eyes are weighted equally.
                                avgSmoothedScreenGazePoint = Utils.GetMeanPoint(ScreenPointGazeSxRaw, ScreenPointGazeDxRaw, 1, 1);
                            }
                            else
                            {
                                avgSmoothedScreenGazePoint = Utils.GetMeanPoint(ScreenPointGazeSxRaw, ScreenPointGazeDxRaw, 1 - rateActualFrame, 1 + rateActualFrame);
                            }
                            
                        }
                        else if (_eye == EyeToBeUsed.LeftOrRight || _eye == EyeToBeUsed.Left)
                        {
                            avgSmoothedScreenGazePoint = ScreenPointGazeSxRaw;
                        }
                        else if (_eye == EyeToBeUsed.LeftOrRight || _eye == EyeToBeUsed.Right)
                        {
                            avgSmoothedScreenGazePoint = ScreenPointGazeDxRaw;
                        }
                    }
                    else if (!ScreenPointGazeSxRaw.IsEmpty)
                    {
                        if (_eye == EyeToBeUsed.LeftOrRight || _eye == EyeToBeUsed.Left)
                        {
                            avgSmoothedScreenGazePoint = ScreenPointGazeSxRaw;
                        }
                    }
                    else if (!ScreenPointGazeDxRaw.IsEmpty)
                    {
                        if (_eye == EyeToBeUsed.LeftOrRight || _eye == EyeToBeUsed.Right)
                        {
                            avgSmoothedScreenGazePoint = ScreenPointGazeDxRaw;
                        }
                    }
                    if (!avgSmoothedScreenGazePoint.IsEmpty)
                    {
                        float X_i = avgSmoothedScreenGazePoint.X,
                              Y_i = avgSmoothedScreenGazePoint.Y;
                        // K = T × fps. With T 0.5 at 24 fps, K is 12, and a new X of 126 after a
                        // last X of 100 gives (126 + 1200) / 13 ≈ 102. The T used here was set on
                        // an earlier frame; changes made below take effect on the next frame.
                        double K = T / dtSampleRate;
                        // With fewer than two history entries the point passes through unfiltered.
                        if (LastScreenPoints.Count > 1)
                        {
                            PointF LastPointf = LastScreenPoints[LastScreenPoints.Count - 1];
                            if (!LastPointf.IsEmpty)
                            {
                                X_i = (float)((X_i + K * LastPointf.X) / (1 + K));
                                Y_i = (float)((Y_i + K * LastPointf.Y) / (1 + K));
                            } else
                            {
                                // If the previous frame was a gap, the current measurement is
                                // replaced by the last non-empty output, so the gaze holds still
                                // for this frame.
                                PointF LastOfAll = LastScreenPoints.LastOrDefault(p => !p.IsEmpty);
                                if (!LastOfAll.IsEmpty)
                                {
                                    X_i = LastOfAll.X;
                                    Y_i = LastOfAll.Y;
                                }
                            }
                        }
                        GazeOnScreenF = new PointF(X_i, Y_i);
                        LastPointHold = LastPointHold.IsEmpty ? GazeOnScreenF : LastPointHold;
                        // T is retuned only once the histories are full. After a gap only
                        // LastScreenPoints grows, so the Raw and Approximate lists can lag behind
                        // it and delay this check.
                        if (LastScreenPoints.Count == DimensionHistory && LastScreenPointsRaw.Count == DimensionHistory && LastScreenPointsApproximate.Count == DimensionHistory)
                        {
                            SampleTimeLastWithEyes = SampleTimeLast;
                            if (_gazeCalculationModel == GazeCalculationModel.Unsmoothed)
                                T = 0;
                            if (_gazeCalculationModel == GazeCalculationModel.Standard)
                            {
                                lock (LastScreenPointsRaw)
                                {
                                    lock (LastScreenPointsApproximate)
                                    {
                                        // Looks back fps/3 frames (8 at 24 fps), clamped to the
                                        // list bounds.
                                        int DimensionPrevious = (int)(_fps / 3);
                                        int indiceLast = LastScreenPointsApproximate.Count - DimensionPrevious;
                                        indiceLast = indiceLast < 0 ? 0 : (indiceLast >= LastScreenPointsApproximate.Count ? (LastScreenPointsApproximate.Count - 1) : indiceLast);
                                        double DistanzaInCheck = Utils.Distance(LastScreenPointsApproximate[indiceLast], LastScreenPointsRaw[LastScreenPointsApproximate.Count - 1]) / _dpi; // distanza tra due punti di gaze point fluido (il più vecchio è fisso a "DimensionPrevious" punti prima dell'attuale, e il secondo il più recente)
                                        // The second-most-recent raw point is measured against the
                                        // older approximate point. Pixel distances are divided by
                                        // the DPI and then converted with Utils.ToCm.
                                        double DistanzaInCheckPrevious = Utils.Distance(LastScreenPointsApproximate[indiceLast], LastScreenPointsRaw[LastScreenPointsApproximate.Count - 2]) / _dpi; // come sopra, ma questa volta il punto più vecchio in "DimensionPrevious" è lo stesso della misurazione precedente, mentre l'altro è il secondo più recente, dunque questa distanza detta -> distanza tra i punti più vicini fra cui fai il check
                                        double DistanzaInCheckPreviousCm = Utils.ToCm(DistanzaInCheckPrevious);
                                        double aleft = ((double)ScreenSize.Width / CameraWidth_);
                                        // The band is the converted screen height divided by 20.
                                        // The upper band is twice that.
                                        double DistanzaStandardDeviation = Utils.ToCm(ScreenSize.Height / _dpi) / 20;
                                        double DistanzaOverStandardDeviation = DistanzaStandardDeviation * 2;
                                        // The multiplier is 0.25 above the upper band, 1 above the
                                        // lower band, and MaxT otherwise, then scaled by _kSmooth
                                        // / _deltaSmooth × 2. With Smooth 10, a still gaze gives 2
                                        // × 10 / 200 × 2 = 0.2 (K 4.8 at 24 fps); a large jump
                                        // gives 0.025 (K 0.6).
                                        T = (DistanzaInCheckPreviousCm > DistanzaOverStandardDeviation ? 0.25 : (DistanzaInCheckPreviousCm > DistanzaStandardDeviation ? 1 : MaxT)) * _kSmooth / _deltaSmooth * 2;
                                    }
                                }
                            }
                            if (_gazeCalculationModel == GazeCalculationModel.Smart)
                            {
                                // Converted screen height divided by 11, with a floor of 3. The
                                // trigger threshold and the continuation threshold are the same
                                // value.
                                double distanzaStandardDeviation = Utils.ToCm(ScreenSize.Height / _dpi) / 11;
                                distanzaStandardDeviation = distanzaStandardDeviation < 3 ? 3 : distanzaStandardDeviation;
                                double distanzaOverStandardDeviation = distanzaStandardDeviation;
                                // Compares the newest output with the one fps/2 frames back. At 24
                                // fps with 12 entries, this is index 0.
                                int compareIndex = LastScreenPoints.Count - (int)(_fps / 2);
                                compareIndex = compareIndex < 0 ? 0 : (compareIndex >= LastScreenPoints.Count ? LastScreenPoints.Count - 1 : compareIndex);
                                PointF initPoint = LastScreenPoints[compareIndex], finalPoint = LastScreenPoints[LastScreenPoints.Count - 1];
                                // If the start point is a gap and the history count equals
                                // _kDimensionHistory, the nearest earlier non-empty point is used
                                // instead. If there is none, a synthetic point one beyond the
                                // threshold forces the trigger. Otherwise a gap start point
                                // becomes the final point, giving a distance of 0.
                                if (initPoint.IsEmpty && LastScreenPoints.Count == _kDimensionHistory)
                                {
                                    initPoint = LastScreenPoints.Take(compareIndex).LastOrDefault(p => !p.IsEmpty);
                                    initPoint = initPoint == DefaultPoint ? new PointF((float)(finalPoint.X + distanzaStandardDeviation + 1), finalPoint.Y) : initPoint;
                                }
                                else if (initPoint.IsEmpty)
                                    initPoint = finalPoint;
                                double PixelsInCheck = Utils.Distance(initPoint, finalPoint) / _dpi;
                                double distanzaInCheck = Utils.ToCm(PixelsInCheck);
                                // Seconds elapsed since the current fast movement began, converted
                                // from camera timestamps.
                                double e1 = Utils.PGRCameraTimestampToSeconds(SampleTimeLast - StartAccelerationTime);
                                // On the first move beyond the threshold, the phase starts, T
                                // drops almost to zero, and this frame outputs the previous point
                                // instead of the new one.
                                if (!_triggerSlope && (distanzaInCheck > distanzaStandardDeviation))
                                {
                                    _triggerSlope = true;
                                    StartAccelerationTime = SampleTimeLast;
                                    // With Smooth 10: 0.01 × 10 / 200 × 2 = 0.001, so K is about
                                    // 0.024 at 24 fps and the next frame follows the measurement
                                    // almost directly.
                                    T = 0.01 * _kSmooth / _deltaSmooth * 2;
                                    GazeOnScreenF = LastScreenPoints[LastScreenPoints.Count - 1];
                                }
                                else if (_triggerSlope && (distanzaInCheck > distanzaOverStandardDeviation) && e1 < 1.5)
                                {
                                    // T grows from 0.2 toward 1 as the movement continues. At e1 =
                                    // 0 it is 0.2; at e1 = 2 it is 0.2 + 0.8 × (1 − e⁻¹) ≈ 0.706.
                                    // The next line scales this by _kSmooth / _deltaSmooth × 2,
                                    // giving about 0.071 with Smooth 10.
                                    double B = 0.2;
                                    T = B + (1 - B) * (1 - Math.Exp(-e1 / 2));
                                    T = _setTConstantSTANDARD();
                                    PointF lastOne = LastScreenPoints.Last();
                                    // The output is weighted 3 to 1 toward the current filtered
                                    // point over the last stored output.
                                    GazeOnScreenF = Utils.GetMeanPoint(lastOne, GazeOnScreenF, 1, 3);
                                }
                                else
                                {
                                    // Once the movement drops below the threshold or lasts 1.5 s,
                                    // the phase ends. T returns to the slow tier: 1 above a
                                    // distance of 0.5, MaxT otherwise, scaled as usual.
                                    _triggerSlope = false;
                                    T = (distanzaInCheck > 0.5 ? 1 : MaxT) * _kSmooth / _deltaSmooth * 2;
                                }
                            }
                        }
                    } 
                    if (!GazeOnScreenF.IsEmpty)
                    {
                        // All three histories advance together, so their lengths stay equal while
                        // eyes are present. Raw receives the blended point from before the
                        // low-pass.
                        _adjustPointListDimension(ref LastScreenPoints, DimensionHistory, GazeOnScreenF);
                        _adjustPointListDimension(ref LastScreenPointsRaw, DimensionHistory, avgSmoothedScreenGazePoint);
                        _adjustPointListDimension(ref LastScreenPointsApproximate, DimensionHistory, GazeOnScreenF);
                    }

                } else
                {
                    // A frame without a usable eye pushes Empty into LastScreenPoints alone. The
                    // next frames use that marker to hold the last known point.
                    if (LastScreenPoints != null && LastScreenPointsRaw != null)
                    {
                        _adjustPointListDimension(ref LastScreenPoints, DimensionHistory, Point.Empty);
                    }
                }
                
            }
        }

        /// <summary>
        /// Applies the shared scaling _kSmooth / _deltaSmooth × 2 to the current T. For example, T
        /// 0.2 with Smooth 10 gives 0.02.
        /// </summary>
        private double _setTConstantSTANDARD()
        {
            return T * _kSmooth / _deltaSmooth * 2;
        }

        /// <summary>
        /// Calibra il dispositivo
        /// </summary>
        public bool Calibrate(out string error)
        {
            // Requires at least one target added during calibration. The fit runs with saveOnFile
            // false, and the result is whatever _calibrateModel leaves in IsCalibrated.
            if (_canCalibrate)
            {
                bool saveOnFile = false;
                _calibrateModel(out error, saveOnFile);
                return IsCalibrated;
            } else
            {
                error = "can calibrate is FALSE";
                return false;
            }
        }
        /// <summary>
        /// Pausa la calibrazione
        /// </summary>
        public void PauseCalibration()
        {
            // Stops sample collection without discarding slots. If the extractor is not
            // calibrated, AddFrameData then does nothing.
            _isCalibrating = false;
        }
        /// <summary>
        /// Riprende la calibrazione se era stata messa in pausa
        /// </summary>
        public void RestartCalibration()
        {
            // Resumes collection. Calling it after a successful calibration sends frames back to
            // the collection branch, and no gaze is produced.
            _isCalibrating = true;
        }

        /// <summary>
        /// Riceve le informazioni su quante misurazioni ci sono per un punto di calibrazione
        /// </summary>
        /// <param name="CalibrationPoint">Punto di calibrazione da interrogare</param>
        /// <param name="NumberSamplesSx">Numero campionamenti per l'occhio sinistro</param>
        /// <param name="NumberSamplesDx">Numero campionamenti per l'occhio destro</param>
        /// <returns>True se entrambi gli occhi hanno un numero sufficiente di misurazioni, altrimenti false</returns>
        public bool CheckCalibrationPointStatus(Point CalibrationPoint, out int NumberSamplesSx, out int NumberSamplesDx)
        {
            // A count of -1 means no slot exists for that target and eye. An eye not being
            // calibrated counts as passing.
            NumberSamplesSx = -1;
            NumberSamplesDx = -1;
            bool outcomeLeft = false,
                 outcomeRight = false;
            lock (CalibrationDataPointsSx)
            {
                if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left)
                {
                    // Throws if the same target was added more than once, because SingleOrDefault
                    // allows at most one match.
                    CalibrationData CDRelated = CalibrationDataPointsSx.SingleOrDefault(cd => cd.ScreenCoordinates.X == CalibrationPoint.X && cd.ScreenCoordinates.Y == CalibrationPoint.Y);
                    if (CDRelated != null)
                    {
                        outcomeLeft = CDRelated.IsCalibrationOK;
                        NumberSamplesSx = CDRelated.N;
                    }
                }
                else
                {
                    outcomeLeft = true;
                }
            }
            lock (CalibrationDataPointsDx)
            {
                if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right)
                {
                    CalibrationData CDRelated = CalibrationDataPointsDx.SingleOrDefault(cd => cd.ScreenCoordinates.X == CalibrationPoint.X && cd.ScreenCoordinates.Y == CalibrationPoint.Y);
                    if (CDRelated != null)
                    {
                        outcomeRight = CDRelated.IsCalibrationOK;
                        NumberSamplesDx = CDRelated.N;
                    }
                }
                else
                {
                    outcomeRight = true;
                }
            }
            return outcomeLeft && outcomeRight;
        }

        /// <summary>
        /// Prende i dati di calibrazione
        /// </summary>
        /// <param name="result">Risultato</param>
        public string[] GetCalibrationData(out bool result)
        {
            // Each eye's solver and sample list are serialized separately. An entry stays null
            // when that eye has no solver. GetBuffer returns the stream's whole underlying array,
            // which can be longer than what Serialize wrote.
            string[] ret = new string[2];
            if (IsCalibrated)
            {
                using (var stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    if (GazePointModelSolverSx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel()
                        {
                            GazePointModelSolver = GazePointModelSolverSx,
                            CalibrationDataPoints = CalibrationDataPointsSx
                        };
                        formatter.Serialize(stream, saveModel);
                        ret[0] = Convert.ToBase64String(stream.GetBuffer());
                    }
                }
                using (var stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    if (GazePointModelSolverDx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel()
                        {
                            GazePointModelSolver = GazePointModelSolverDx,
                            CalibrationDataPoints = CalibrationDataPointsDx
                        };
                        formatter.Serialize(stream, saveModel);
                        ret[1] = Convert.ToBase64String(stream.GetBuffer());
                    }
                }
                result = true;
            }
            else result = false;
            return ret;
        }

        /// <summary>
        /// Imposta i dati di calibrazione per non dover riclibrare da zero
        /// </summary>
        /// <param name="CalibrationData">Dati di calibrazione</param>
        /// <param name="exception">Eccezione in caso di errore</param>
        /// <returns>True in caso tutto sia andato nel verso giusto altrimenti false</returns>
        public bool SetCalibrationData(string[] CalibrationData, out Exception exception)
        {
            bool result = true;
            try
            {
                // Deserialization goes through GazePointStatusBinder. CalibrationDataPoints is
                // rebuilt from the loaded lists; when both are present, the right eye's list is
                // the one that remains.
                BinaryFormatter formatter = new BinaryFormatter { Binder = new GazePointStatusBinder() };
                if (CalibrationData[0] != null)
                {
                    byte[] FromB64String = Convert.FromBase64String(CalibrationData[0]);
                    using (var stream = new MemoryStream(FromB64String))
                    {
                        GazePointStatusToSaveModel savedModel = (GazePointStatusToSaveModel)formatter.Deserialize(stream);
                        GazePointModelSolverSx = savedModel.GazePointModelSolver;
                        CalibrationDataPointsSx = savedModel.CalibrationDataPoints;
                        CalibrationDataPoints = Array.ConvertAll(CalibrationDataPointsSx.ToArray(), c => c.ScreenCoordinates).ToList();
                    }
                }
                if (CalibrationData[1] != null)
                {
                    byte[] FromB64String = Convert.FromBase64String(CalibrationData[1]);
                    using (var stream = new MemoryStream(FromB64String))
                    {
                        GazePointStatusToSaveModel savedModel = (GazePointStatusToSaveModel)formatter.Deserialize(stream);
                        GazePointModelSolverDx = savedModel.GazePointModelSolver;
                        CalibrationDataPointsDx = savedModel.CalibrationDataPoints;
                        CalibrationDataPoints = Array.ConvertAll(CalibrationDataPointsDx.ToArray(), c => c.ScreenCoordinates).ToList();
                    }
                }
                // The extractor is marked calibrated even if both entries were null. An array
                // shorter than 2, bad base64 or a failed deserialize is caught and returns false.
                // A left eye loaded before the failure stays loaded.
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
        /// Same export as GetCalibrationData but without base64. Each array is again the stream's
        /// full buffer.
        /// </summary>
        public byte[][] GetCalibrationDataBytes(out bool result)
        {
            byte[][] ret = new byte[2][];
            if (IsCalibrated)
            {
                using (var stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    if (GazePointModelSolverSx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel()
                        {
                            GazePointModelSolver = GazePointModelSolverSx,
                            CalibrationDataPoints = CalibrationDataPointsSx
                        };
                        formatter.Serialize(stream, saveModel);
                        ret[0] = stream.GetBuffer();
                    }
                }
                using (var stream = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    if (GazePointModelSolverDx != null)
                    {
                        GazePointStatusToSaveModel saveModel = new GazePointStatusToSaveModel()
                        {
                            GazePointModelSolver = GazePointModelSolverDx,
                            CalibrationDataPoints = CalibrationDataPointsDx
                        };
                        formatter.Serialize(stream, saveModel);
                        ret[1] = stream.GetBuffer();
                    }
                }
                result = true;
            }
            else result = false;
            return ret;
        }

        /// <summary>
        /// Imposta i dati di calibrazione per non dover riclibrare da zero
        /// </summary>
        /// <param name="CalibrationData">Dati di calibrazione</param>
        /// <param name="exception">Eccezione in caso di errore</param>
        /// <returns>True in caso tutto sia andato nel verso giusto altrimenti false</returns>
        public bool SetCalibrationDataBytes(byte[][] CalibrationData, out Exception exception)
        {
            bool result = true;
            try
            {
                // Byte-array twin of SetCalibrationData, with the same binder, the same
                // replacement order and the same partial loading on failure.
                BinaryFormatter formatter = new BinaryFormatter { Binder = new GazePointStatusBinder() };
                if (CalibrationData[0] != null)
                {
                    using (var stream = new MemoryStream(CalibrationData[0]))
                    {
                        GazePointStatusToSaveModel savedModel = (GazePointStatusToSaveModel)formatter.Deserialize(stream);
                        GazePointModelSolverSx = savedModel.GazePointModelSolver;
                        CalibrationDataPointsSx = savedModel.CalibrationDataPoints;
                        CalibrationDataPoints = Array.ConvertAll(CalibrationDataPointsSx.ToArray(), c => c.ScreenCoordinates).ToList();
                    }
                }
                if (CalibrationData[1] != null)
                {
                    using (var stream = new MemoryStream(CalibrationData[1]))
                    {
                        GazePointStatusToSaveModel savedModel = (GazePointStatusToSaveModel)formatter.Deserialize(stream);
                        GazePointModelSolverDx = savedModel.GazePointModelSolver;
                        CalibrationDataPointsDx = savedModel.CalibrationDataPoints;
                        CalibrationDataPoints = Array.ConvertAll(CalibrationDataPointsDx.ToArray(), c => c.ScreenCoordinates).ToList();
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
        /// Pulisce un punto della calibrazione per ricalibrarlo
        /// </summary>
        /// <param name="CalibrationPoint">Punto di calibrazione target</param>
        /// <returns>True in caso il punto fosse già presente nella calibrazione, altrimenti false</returns>
        public bool ClearCalibrationPoint(Point CalibrationPoint)
        {
            bool result = true;
            // Returns whether the target exists. Every matching slot of both eyes has its samples
            // cleared while the slot itself is kept. The calibrated flag is not changed.
            if (result = CalibrationDataPoints.Contains(CalibrationPoint))
            {
                if (CalibrationDataPointsSx != null)
                    foreach (var item in CalibrationDataPointsSx)
                        if (item.ScreenCoordinates == CalibrationPoint)
                            item.ClearCalibrationData();
                if (CalibrationDataPointsDx != null)
                    foreach (var item in CalibrationDataPointsDx)
                        if (item.ScreenCoordinates == CalibrationPoint)
                            item.ClearCalibrationData();
            }
            return result;
        }

        /// <summary>
        /// Imposta i parametri di calibrazione
        /// </summary>
        /// <param name="MeanExtractionModality">Modalità di estrazione della media per la misurazione del glintVector per la calibrazione</param>
        /// <param name="MinCalibrationPoints">Numero di punti minimi per calibrare</param>
        public void SetCalibrationConfiguration(CalibrarionMeanCalculation MeanExtractionType, int MinCalibrationPoints, double StartTime, double RealSampleTime, int timestampDen)
        {
            // Writes the static CalibrationSettings, so every extractor sees these values.
            CalibrationSettings.CalibrationMeanModality = MeanExtractionType;
            CalibrationSettings.MinCalibrationPoints = MinCalibrationPoints;
            CalibrationSettings.StartTime = StartTime;
            CalibrationSettings.RealSampleTime = RealSampleTime;
            CalibrationSettings.TimestampDen = timestampDen;
        }
        /// <summary>
        /// Resetter tutti i valori a default, e pulisce gli status, toglie la calibrazione
        /// </summary>
        public void Reset()
        {
            _initProperties();
        }
        #endregion

        #region "Private Methods"

        /// <summary>
        /// Inizializza tutti i parametri del sistema a default
        /// </summary>
        void _initProperties()
        {
            // Clears histories, filters, calibration lists and solvers. T, _triggerSlope,
            // DimensionHistory and the smoothing and eye settings keep their current values.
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
            // Reads ScreenSize, so it must run after _screenSize has been assigned; the centre of
            // 1920×1080 is (960,540).
            LastPointHold = new Point(ScreenSize.Width / 2, ScreenSize.Height / 2);
            _canCalibrate = false;
        }
        /// <summary>
        /// Inizializza tutti i filtri in base alla configurazione
        /// </summary>
        void _initFrameEyeDataFilters()
        {
            // Medians over 3 and 5 samples. The filtered inter-glint distance comes from the
            // 5-sample filters.
            FiltroFrame_DeltaGlintSx = OnlineFilter.CreateDenoise(MEDIAN_DENOISE);
            FiltroFrame_DeltaGlintSx2 = OnlineFilter.CreateDenoise(MEDIAN_DENOISE + 2);
            FiltroFrame_DeltaGlintDx = OnlineFilter.CreateDenoise(MEDIAN_DENOISE);
            FiltroFrame_DeltaGlintDx2 = OnlineFilter.CreateDenoise(MEDIAN_DENOISE + 2);
        }
        /// <summary>
        /// Inizializza tutti i filtri in base alla configurazione
        /// </summary>
        void _initGazePointOnScreenFilters()
        {
            // One filter per axis per eye, all with the current SmoothWindowSize.
            FiltroGaze_AverageGazePointSxX = OnlineFilter.CreateDenoise(_smoothWindowSize);
            FiltroGaze_AverageGazePointSxY = OnlineFilter.CreateDenoise(_smoothWindowSize);
            FiltroGaze_AverageGazePointDxX = OnlineFilter.CreateDenoise(_smoothWindowSize);
            FiltroGaze_AverageGazePointDxY = OnlineFilter.CreateDenoise(_smoothWindowSize);
        }

        /// <summary>
        /// Recava il punto di glint vector
        /// </summary>
        /// <param name="FrameFeatures">Istanza di parametri del frame</param>
        /// <param name="GlintVectorSx">GlintVector sinistro</param>
        /// <param name="GlintVectorDx">GlintVector destro</param>
        void _getGlintVectorFromFrameFeatures(Parameters FrameFeatures, out PointF GlintVectorSx, out PointF GlintVectorDx,
            out PointF EyePositionSx, out PointF EyePositionDx, out double? rateDistances, bool CorrectVectors)
        {
            // Every output starts Empty, so a missing eye, or a frame type handled by neither
            // branch, reports (0,0). Callers treat that as no data.
            GlintVectorSx = PointF.Empty;
            GlintVectorDx = PointF.Empty;
            EyePositionSx = PointF.Empty;
            EyePositionDx = PointF.Empty;
            rateDistances = null;

            bool TokenSx = FrameFeatures.LeftEye != null,
                 TokenDx = FrameFeatures.RightEye != null;

            // Start at 1 for a present eye and 0 for a missing one. With two glints, each is
            // replaced by that eye's filtered inter-glint distance.
            double widthSx = TokenSx ? 1 : 0;
            double widthDx = TokenDx ? 1 : 0;
            if (TokenSx || TokenDx)
            {
                if (TokenSx)
                {
                    float X_PUPIL_LEFT = FrameFeatures.LeftEye.Pupil.Coordinates.X,
                          Y_PUPIL_LEFT = FrameFeatures.LeftEye.Pupil.Coordinates.Y,
                          X_GLINT_CORNEAL_1_LEFT = FrameFeatures.LeftEye.Glint0.Coordinates.X,
                          Y_GLINT_CORNEAL_1_LEFT = FrameFeatures.LeftEye.Glint0.Coordinates.Y,
                          X_GLINT_CORNEAL_2_LEFT = FrameFeatures.Type == ParametersTechnologyType.TwoCornealReflections ? FrameFeatures.LeftEye.Glint1.Coordinates.X : 0,
                          Y_GLINT_CORNEAL_2_LEFT = FrameFeatures.Type == ParametersTechnologyType.TwoCornealReflections ? FrameFeatures.LeftEye.Glint1.Coordinates.Y : 0;

                    float GLINT_VECTOR_LEFT_X = 0,
                          GLINT_VECTOR_LEFT_Y = 0;

                    float Delta_SX = 0;
                    if (FrameFeatures.Type == ParametersTechnologyType.TwoCornealReflections)
                    {
                        // The glint separation is median-filtered and used to scale the vector.
                        // For example, pupil (110,60) with glints (100,50) and (120,52) gives an
                        // eye position of (110,51) and a raw vector (0, 60−52 = 8); a distance of
                        // 20 then gives (0, 0.4).
                        Delta_SX = (float)FiltroFrame_DeltaGlintSx2.ProcessSample(Math.Abs(X_GLINT_CORNEAL_1_LEFT - X_GLINT_CORNEAL_2_LEFT));

                        // Calcolo della posizione dell'occhio sinistro
                        float X_EYE_POS = (X_GLINT_CORNEAL_1_LEFT + X_GLINT_CORNEAL_2_LEFT) / 2,
                              Y_EYE_POS = (Y_GLINT_CORNEAL_1_LEFT + Y_GLINT_CORNEAL_2_LEFT) / 2;

                        EyePositionSx = new PointF()
                        {
                            X = X_EYE_POS,
                            Y = Y_EYE_POS
                        };

                        // Calcolo del glint vector
                        PointF glintVectorPreFilter = new PointF()
                        {
                            X = (X_PUPIL_LEFT - X_EYE_POS),
                            Y = (Y_PUPIL_LEFT - (Y_GLINT_CORNEAL_1_LEFT >= Y_GLINT_CORNEAL_2_LEFT ? Y_GLINT_CORNEAL_1_LEFT : Y_GLINT_CORNEAL_2_LEFT))
                        };
                        // If the filtered separation is 0, this division gives an infinite
                        // component, or NaN when the numerator is also 0.
                        GLINT_VECTOR_LEFT_X = glintVectorPreFilter.X / Delta_SX;
                        GLINT_VECTOR_LEFT_Y = glintVectorPreFilter.Y / Delta_SX;

                        widthSx = Delta_SX;
                    }
                    else if (FrameFeatures.Type == ParametersTechnologyType.CornealAndEyeLimbus)
                    {
                        // With one glint the vector is pupil minus glint, without normalisation.
                        // EyePositionSx stays Empty.
                        Delta_SX = 1;
                        GLINT_VECTOR_LEFT_X = X_PUPIL_LEFT - X_GLINT_CORNEAL_1_LEFT;
                        GLINT_VECTOR_LEFT_Y = Y_PUPIL_LEFT - Y_GLINT_CORNEAL_1_LEFT;
                    }
                    GlintVectorSx = new PointF()
                    {
                        X = GLINT_VECTOR_LEFT_X,
                        Y = GLINT_VECTOR_LEFT_Y
                    };
                } else
                {
                    GlintVectorSx = PointF.Empty;
                    EyePositionSx = PointF.Empty;
                }

                if (TokenDx)
                {
                    float X_PUPIL_RIGHT = FrameFeatures.RightEye.Pupil.Coordinates.X,
                          Y_PUPIL_RIGHT = FrameFeatures.RightEye.Pupil.Coordinates.Y,
                          X_GLINT_CORNEAL_1_RIGHT = FrameFeatures.RightEye.Glint0.Coordinates.X,
                          Y_GLINT_CORNEAL_1_RIGHT = FrameFeatures.RightEye.Glint0.Coordinates.Y,
                          X_GLINT_CORNEAL_2_RIGHT = FrameFeatures.Type == ParametersTechnologyType.TwoCornealReflections ? FrameFeatures.RightEye.Glint1.Coordinates.X : 0,
                          Y_GLINT_CORNEAL_2_RIGHT = FrameFeatures.Type == ParametersTechnologyType.TwoCornealReflections ? FrameFeatures.RightEye.Glint1.Coordinates.Y : 0;

                    float GLINT_VECTOR_RIGHT_X = 0,
                          GLINT_VECTOR_RIGHT_Y = 0;

                    float Delta_DX = 0;
                    if (FrameFeatures.Type == ParametersTechnologyType.TwoCornealReflections)
                    {
                        // Right-eye mirror of the two-glint case, using the right eye's own
                        // 5-sample filter. The vertical offset is again measured from the glint
                        // with the larger Y.
                        Delta_DX = (float)FiltroFrame_DeltaGlintDx2.ProcessSample(Math.Abs(X_GLINT_CORNEAL_1_RIGHT - X_GLINT_CORNEAL_2_RIGHT));

                        // Calcolo della posizione dell'occhio destro
                        float X_EYE_POS = (X_GLINT_CORNEAL_1_RIGHT + X_GLINT_CORNEAL_2_RIGHT) / 2,
                              Y_EYE_POS = (Y_GLINT_CORNEAL_1_RIGHT + Y_GLINT_CORNEAL_2_RIGHT) / 2;

                        EyePositionDx = new PointF()
                        {
                            X = X_EYE_POS,
                            Y = Y_EYE_POS
                        };

                        // Calcolo del glint vector
                        PointF glintVectorPreFilter = new PointF()
                        {
                            X = (X_PUPIL_RIGHT - X_EYE_POS),
                            Y = (Y_PUPIL_RIGHT - (Y_GLINT_CORNEAL_1_RIGHT >= Y_GLINT_CORNEAL_2_RIGHT ? Y_GLINT_CORNEAL_1_RIGHT : Y_GLINT_CORNEAL_2_RIGHT))
                        };
                        GLINT_VECTOR_RIGHT_X = glintVectorPreFilter.X / Delta_DX;
                        GLINT_VECTOR_RIGHT_Y = glintVectorPreFilter.Y / Delta_DX;
                        widthDx = Delta_DX;
                    } else if (FrameFeatures.Type == ParametersTechnologyType.CornealAndEyeLimbus)
                    {
                        Delta_DX = 1;
                        GLINT_VECTOR_RIGHT_X = X_PUPIL_RIGHT - X_GLINT_CORNEAL_1_RIGHT;
                        GLINT_VECTOR_RIGHT_Y = Y_PUPIL_RIGHT - Y_GLINT_CORNEAL_1_RIGHT;
                    }
                    
                    GlintVectorDx = new PointF()
                    {
                        X = GLINT_VECTOR_RIGHT_X,
                        Y = GLINT_VECTOR_RIGHT_Y
                    };
                } else
                {
                    GlintVectorDx = PointF.Empty;
                    EyePositionDx = PointF.Empty;
                }
                // For example, widths 20 (left) and 22 (right) give (22−20)/42 × 100 ≈ 4.76.
                if (FrameFeatures.Type == ParametersTechnologyType.TwoCornealReflections && TokenSx && TokenDx)
                {
                    rateDistances = ((widthDx - widthSx) / (widthSx + widthDx)) * 100;
                }
            }
            else
            {
                GlintVectorSx = PointF.Empty;
                GlintVectorDx = PointF.Empty;
                EyePositionSx = PointF.Empty;
                EyePositionDx = PointF.Empty;
            }
        }

        /// <summary>
        /// Calibra il modello in base ai dati raccolti
        /// </summary>
        /// <param name="error"></param>
        /// <param name="SaveOnFile"></param>
        void _calibrateModel(out string error, bool saveOnFile = false)
        {
            string saveCalibrationFileFormat = "calibration_data_{0}.csv",
                   saveCalibrationFile = "";

            string AppendTimeDataToFile()
            {
                return string.Format(saveCalibrationFileFormat, DateTime.Now.ToString("yyyy M d_hh mm"));
            }
            saveCalibrationFile = AppendTimeDataToFile();
            // Both flags are cleared first, so a failed fit leaves the extractor neither
            // calibrating nor calibrated.
            _isCalibrating = false;
            _isCalibrated = false;
            bool outcomeSx = false,
                 outcomeDx = false;
            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Left)
            {
                // Occhio sinistro
                double[] Ysx = new double[CalibrationDataPointsSx.Count],
                         Xsx = new double[CalibrationDataPointsSx.Count];
                var data_gazeVectorsXY_sx = new double[CalibrationDataPointsSx.Count][];

                List<double> internal_TestX = new List<double>();
                List<double> internal_TestY = new List<double>();

                PointF[] averageEyePositions = new PointF[CalibrationDataPointsSx.Count];
                for (int i = 0; i < CalibrationDataPointsSx.Count; i++)
                {
                    // Fit targets are the slot coordinates divided by the screen size. Each slot's
                    // Model supplies the input pair.
                    Xsx[i] = CalibrationDataPointsSx[i].ScreenCoordinates.X / (double)ScreenSize.Width;
                    Ysx[i] = CalibrationDataPointsSx[i].ScreenCoordinates.Y / (double)ScreenSize.Height;
                    ModelCoordinates model = CalibrationDataPointsSx[i].Model;
                    data_gazeVectorsXY_sx[i] = new double[] { model.X, model.Y };
                    averageEyePositions[i] = CalibrationDataPointsSx[i].AverageEyePosition;
                }
                // Mean of the per-slot eye positions. An eye with no slots gives NaN.
                OcchioSinistroPosizioneMedia = new PointF()
                {
                    X = (float)Statistics.Mean(Array.ConvertAll(averageEyePositions, (p) => p.X)),
                    Y = (float)Statistics.Mean(Array.ConvertAll(averageEyePositions, (p) => p.Y))
                };
                double[] pXsx = null;
                double[] pYsx = null;
                // Exactly 5 slots use the 3-term plane fit. 6 to 25 slots use the 7-term
                // quadratic-style fit. Any other count leaves the coefficients null.
                if (CalibrationDataPointsSx.Count == 5)
                {
                    pXsx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_sx, Xsx, _INTERNAL_regressionMethodFewPoints,
                       new Func<double[], double>[]
                       {
                            d => 1,
                            d => d[0],
                            d => d[1]
                       }
                    );
                    pYsx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_sx, Ysx, _INTERNAL_regressionMethodFewPoints,
                          new Func<double[], double>[]
                          {
                            d => 1,
                            d => d[0],
                            d => d[1]
                          }
                   );
                }
                else if (CalibrationDataPointsSx.Count >= 6 && CalibrationDataPointsSx.Count <= 25)
                {
                    pXsx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_sx, Xsx, _INTERNAL_regressionMethod,
                      new Func<double[], double>[]
                      {
                    d => 1,
                    d => d[0],
                    d => d[1],
                    d => d[0]*d[1],
                    d => Math.Pow(d[0],2),
                    d => Math.Pow(d[1],2),
                    d => Math.Pow(d[0],2)*Math.Pow(d[1],2)
                      }
                    );
                    pYsx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_sx, Ysx, _INTERNAL_regressionMethod,
                          new Func<double[], double>[]
                          {
                    d => 1,
                    d => d[0],
                    d => d[1],
                    d => d[0]*d[1],
                    d => Math.Pow(d[0],2),
                    d => Math.Pow(d[1],2),
                    d => Math.Pow(d[0],2)*Math.Pow(d[1],2)
                          }
                   );
                }
                if (pXsx == null || pYsx == null)
                {
                    // Returns before the right eye is attempted. Both outcomes are still false, so
                    // the message reads SX:False DX:False.
                    error = string.Format("SX:{0} DX:{1}", outcomeSx.ToString(), outcomeDx.ToString());
                    return;
                }
                // a holds the X coefficients and b the Y coefficients, in the order of the basis
                // functions above.
                GazePointModelSolverSx = new GazePointModel()
                {
                    a = Array.ConvertAll(pXsx, (v) => (float)v),
                    b = Array.ConvertAll(pYsx, (v) => (float)v)
                };
                // Contains matches NaN, because double.Equals treats NaN as equal to itself.
                outcomeSx =
                         !pXsx.Contains(double.NaN) &&
                         !pYsx.Contains(double.NaN);

                // Se ci sono dei risultati positivi massimi, ad esempio tutti gli errori raccolti sono di 2 cm rispetto al punto scelto, allora valuto il risultato come buono: misurazioni di pixel x-old e lo moltiplico
                // sulle dimensioni dello schermo tenendo conto anche che alcune unità di schermo possono essere più piccole di altre
                if (outcomeSx)
                {
                    // Size of one pixel after dividing by the DPI and converting, passed to
                    // GetDistances.
                    double XYVS_pixel_old = Utils.ToCm(1 / _dpi);

                    for (int i = 0; i < CalibrationDataPointsSx.Count; i++)
                    {
                        CalibrationData CDSx = CalibrationDataPointsSx[i];
                        PointF GazePointCorrectOnScreen = new PointF(CDSx.ScreenCoordinates.X, CDSx.ScreenCoordinates.Y);
                        List<PointF> GazePointsLine = new List<PointF>();
                        foreach (PointF l in CDSx.GlintVectorDataForCalibration)
                        {
                            PointF p = GazePointModelSolverSx.SolveScreenPoint(l);
                            p = new PointF(p.X * ScreenSize.Width, p.Y * ScreenSize.Height);
                            GazePointsLine.Add(p);
                        }
                        var lineTest = Utils.GetDistances(GazePointsLine, XYVS_pixel_old, GazePointCorrectOnScreen);
                        // Each stored sample is re-solved and its distance to the target measured.
                        // For example, 8 of 10 samples under 1 give 80. A slot with no samples
                        // divides 0 by 0 and records NaN.
                        CDSx.CalibrationPercentage1cm = ((double)lineTest.Count(v => v < 1) / lineTest.Length) * 100;
                        CDSx.CalibrationPercentage3cm = ((double)lineTest.Count(v => v > 1 && v < 3) / lineTest.Length) * 100;

                        // The centroid of the re-solved samples, rounded, becomes the slot's
                        // resultant point; it is null when the centroid is (0,0).
                        PointF punto3dVsTest = Utils.GetCenterOfGravity(GazePointsLine);
                        CDSx.ResultantPoint = !punto3dVsTest.IsEmpty ? (Point?)Point.Round(punto3dVsTest) : null;
                    }
                }

                // Homography
                PointF[] EyeVectorMatrixSx = new PointF[CalibrationDataPointsSx.Count];
                PointF[] ScreenCoordMatrixSx = new PointF[CalibrationDataPointsSx.Count];
                for (int i = 0; i < CalibrationDataPointsSx.Count; i++)
                {
                    // Builds the point correspondences in normalised screen space, matching the
                    // targets used by the regression.
                    ScreenCoordMatrixSx[i] = new PointF((float)CalibrationDataPointsSx[i].ScreenCoordinates.X / ScreenSize.Width,
                        (float)CalibrationDataPointsSx[i].ScreenCoordinates.Y / ScreenSize.Height);
                    EyeVectorMatrixSx[i] = new PointF(
                        (float)data_gazeVectorsXY_sx[i][0],
                        (float)data_gazeVectorsXY_sx[i][1]);
                }
                Emgu.CV.Matrix<double> HMatrix_SX = new Emgu.CV.Matrix<double>(3, 3);
                Emgu.CV.CvInvoke.FindHomography(EyeVectorMatrixSx, ScreenCoordMatrixSx, Emgu.CV.CvEnum.HomographyMethod.LMEDS, 1.0);
                GazePointModelSolverSx.H = HMatrix_SX;

                PointF[] CalibrationPointsVsSx, EyeVectorPointsVsSx;
                // GetPerspectiveTransform needs exactly four correspondences, so four spread-out
                // slots are chosen from all of them.
                _getPointsForPerspectiveTrasform(EyeVectorMatrixSx, ScreenCoordMatrixSx, out EyeVectorPointsVsSx, out CalibrationPointsVsSx);
                Emgu.CV.Mat HMatrixPt_SX = Emgu.CV.CvInvoke.GetPerspectiveTransform(EyeVectorPointsVsSx, CalibrationPointsVsSx);
                GazePointModelSolverSx.H_pt = HMatrixPt_SX;
            }
            // Right-eye mirror of the left-eye fit, using the same slot-count rules and the same
            // quality measures.
            if (_eyeForCalibration == EyeToBeUsed.Both || _eyeForCalibration == EyeToBeUsed.Right)
            {
                // Occhio Destro
                double[] Ydx = new double[CalibrationDataPointsDx.Count],
                         Xdx = new double[CalibrationDataPointsDx.Count];
                var data_gazeVectorsXY_dx = new double[CalibrationDataPointsDx.Count][];
                PointF[] averageEyePositions = new PointF[CalibrationDataPointsDx.Count];
                for (int i = 0; i < CalibrationDataPointsDx.Count; i++)
                {
                    Xdx[i] = CalibrationDataPointsDx[i].ScreenCoordinates.X / (double)ScreenSize.Width;
                    Ydx[i] = CalibrationDataPointsDx[i].ScreenCoordinates.Y / (double)ScreenSize.Height;
                    ModelCoordinates model = CalibrationDataPointsDx[i].Model;
                    data_gazeVectorsXY_dx[i] = new double[] { model.X, model.Y };
                    averageEyePositions[i] = CalibrationDataPointsDx[i].AverageEyePosition;
                }
                OcchioDestroPosizioneMedia = new PointF()
                {
                    X = (float)Statistics.Mean(Array.ConvertAll(averageEyePositions, (p) => p.X)),
                    Y = (float)Statistics.Mean(Array.ConvertAll(averageEyePositions, (p) => p.Y))
                };
                double[] pXdx = null;
                double[] pYdx = null;
                if (CalibrationDataPointsDx.Count == 5)
                {
                    pXdx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_dx, Xdx, _INTERNAL_regressionMethodFewPoints,
                       new Func<double[], double>[]
                       {
                            d => 1,
                            d => d[0],
                            d => d[1]
                       }
                    );
                    pYdx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_dx, Ydx, _INTERNAL_regressionMethodFewPoints,
                          new Func<double[], double>[]
                          {
                            d => 1,
                            d => d[0],
                            d => d[1]
                          }
                   );
                }
                else if (CalibrationDataPointsDx.Count >= 6 && CalibrationDataPointsDx.Count <= 25)
                {
                    pXdx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_dx, Xdx, _INTERNAL_regressionMethod,
                                         new Func<double[], double>[]
                                         {
                    d => 1,
                    d => d[0],
                    d => d[1],
                    d => d[0]*d[1],
                    d => Math.Pow(d[0],2),
                    d => Math.Pow(d[1],2),
                    d => Math.Pow(d[0],2)*Math.Pow(d[1],2)
                                         }
                   );
                    pYdx = MathNet.Numerics.Fit.LinearMultiDim(data_gazeVectorsXY_dx, Ydx, _INTERNAL_regressionMethod,
                          new Func<double[], double>[]
                          {
                    d => 1,
                    d => d[0],
                    d => d[1],
                    d => d[0]*d[1],
                    d => Math.Pow(d[0],2),
                    d => Math.Pow(d[1],2),
                    d => Math.Pow(d[0],2)*Math.Pow(d[1],2)
                          }
                   );
                }
                if (pXdx == null || pYdx == null)
                {
                    // Reached when the right eye has fewer than 5 or more than 25 slots. The left
                    // eye's solver, if fitted, stays in place, but the extractor is not
                    // calibrated.
                    error = string.Format("SX:{0} DX:{1}", outcomeSx.ToString(), outcomeDx.ToString());
                    return;
                }
                GazePointModelSolverDx = new GazePointModel()
                {
                    a = Array.ConvertAll(pXdx, (v) => (float)v),
                    b = Array.ConvertAll(pYdx, (v) => (float)v)
                };
                outcomeDx =
                          !pXdx.Contains(double.NaN) &&
                          !pYdx.Contains(double.NaN);

                // Se ci sono dei risultati positivi massimi, ad esempio tutti gli errori raccolti sono di 2 cm rispetto al punto scelto, allora valuto il risultato come buono: misurazioni di pixel x-old e lo moltiplico
                // sulle dimensioni dello schermo tenendo conto anche che alcune unità di schermo possono essere più piccole di altre
                if (outcomeDx)
                {
                    double XYVS_pixel_old = Utils.ToCm(1 / _dpi);

                    for (int i = 0; i < CalibrationDataPointsDx.Count; i++)
                    {
                        CalibrationData CDDx = CalibrationDataPointsDx[i];
                        PointF GazePointCorrectOnScreen = new PointF(CDDx.ScreenCoordinates.X, CDDx.ScreenCoordinates.Y);
                        List<PointF> GazePointsLine = new List<PointF>();
                        foreach (PointF l in CDDx.GlintVectorDataForCalibration)
                        {
                            PointF p = GazePointModelSolverDx.SolveScreenPoint(l);
                            p = new PointF(p.X * ScreenSize.Width, p.Y * ScreenSize.Height);
                            GazePointsLine.Add(p);
                        }
                        var lineTest = Utils.GetDistances(GazePointsLine, XYVS_pixel_old, GazePointCorrectOnScreen);
                        // The right eye counts a distance of exactly 1 in the 1 band.
                        CDDx.CalibrationPercentage1cm = ((double)lineTest.Count(v => v <= 1) / lineTest.Length) * 100;
                        CDDx.CalibrationPercentage3cm = ((double)lineTest.Count(v => v > 1 && v < 3) / lineTest.Length) * 100;

                        PointF punto3dVsTest = Utils.GetCenterOfGravity(GazePointsLine);
                        CDDx.ResultantPoint = !punto3dVsTest.IsEmpty ? (Point?)Point.Round(punto3dVsTest) : null;
                    }
                }

                // Prova di homography
                PointF[] EyeVectorMatrixDx = new PointF[CalibrationDataPointsDx.Count];
                PointF[] ScreenCoordMatrixDx = new PointF[CalibrationDataPointsDx.Count];
                for (int i = 0; i < CalibrationDataPointsDx.Count; i++)
                {
                    ScreenCoordMatrixDx[i] = new PointF((float)CalibrationDataPointsDx[i].ScreenCoordinates.X / ScreenSize.Width,
                        (float)CalibrationDataPointsDx[i].ScreenCoordinates.Y / ScreenSize.Height);
                    EyeVectorMatrixDx[i] = new PointF(
                        (float)data_gazeVectorsXY_dx[i][0],
                        (float)data_gazeVectorsXY_dx[i][1]);
                }
                Emgu.CV.Matrix<double> HMatrix_Dx = new Emgu.CV.Matrix<double>(3, 3);
                Emgu.CV.CvInvoke.FindHomography(EyeVectorMatrixDx, ScreenCoordMatrixDx, Emgu.CV.CvEnum.HomographyMethod.LMEDS, 1.0);
                GazePointModelSolverDx.H = HMatrix_Dx;

                PointF[] CalibrationPointsVsDx, EyeVectorPointsVsDx;
                // Same four-point selection as for the left eye.
                _getPointsForPerspectiveTrasform(EyeVectorMatrixDx, ScreenCoordMatrixDx, out EyeVectorPointsVsDx, out CalibrationPointsVsDx);
                Emgu.CV.Mat HMatrixPt_Dx = Emgu.CV.CvInvoke.GetPerspectiveTransform(EyeVectorPointsVsDx, CalibrationPointsVsDx);
                GazePointModelSolverDx.H_pt = HMatrixPt_Dx;
            }
            // Each eye's calibration must produce finite coefficients. With Both, both eyes must
            // pass.
            _isCalibrated = _eyeForCalibration == EyeToBeUsed.Both ? (outcomeDx && outcomeSx) : (_eyeForCalibration == EyeToBeUsed.Left ? outcomeSx : (_eyeForCalibration == EyeToBeUsed.Right ? outcomeDx : false));
            error = _isCalibrated ? null : string.Format("SX:{0} DX:{1}", outcomeSx.ToString(), outcomeDx.ToString());
        }

        /// <summary>
        /// Pairs each point with its farthest neighbour and sorts the pairs by distance, longest
        /// first. It then takes the two points of the first pair and the two of the third pair. For
        /// corners TL, TR, BL, BR of a unit square, every pair is √2 long, the stable sort keeps
        /// the input order, and the result is TL, BL, TR, BR. Fewer than 3 points makes the index
        /// into orderedPoints fail.
        /// </summary>
        void _getPointsForPerspectiveTrasform(PointF[] EyeVectorPoints, PointF[] CalibrationPoints, out PointF[] EyeVectorPointsSelected, out PointF[] CalibrationPointsSelected)
        {
            EyeVectorPointsSelected = new PointF[4];
            CalibrationPointsSelected = new PointF[4];
            List<PointF[]> orderedPoints = new List<PointF[]>();
            foreach (PointF p in CalibrationPoints)
            {
                // The distance of a point to itself is forced to 0, so it is never chosen as its
                // own farthest neighbour.
                orderedPoints.Add(new PointF[] {
                    p,
                    CalibrationPoints.OrderByDescending(q => p != q ? Utils.Distance(p, q) : 0).ToArray()[0]
                });
            }
            orderedPoints = orderedPoints.OrderByDescending(p => Utils.Distance(p[0], p[1])).ToList();
            int p0 = Array.FindIndex(CalibrationPoints, (p) => p.Equals(orderedPoints[0][0])),
                p1 = Array.FindIndex(CalibrationPoints, (p) => p.Equals(orderedPoints[2][0])),
                p2 = Array.FindIndex(CalibrationPoints, (p) => p.Equals(orderedPoints[2][1])),
                p3 = Array.FindIndex(CalibrationPoints, (p) => p.Equals(orderedPoints[0][1]));
            EyeVectorPointsSelected = new PointF[] { EyeVectorPoints[p0], EyeVectorPoints[p1], EyeVectorPoints[p2], EyeVectorPoints[p3] };
            CalibrationPointsSelected = new PointF[] { CalibrationPoints[p0], CalibrationPoints[p1], CalibrationPoints[p2], CalibrationPoints[p3] };
        }

        float _getRateAccordingCalibrationResults(PointF ScreenPointGazeFloatSx, PointF ScreenPointGazeFloatDx, PointF LastGazePoint)
        {
            float rateActualFrame = 0;
            double bestDistSx = double.MaxValue,
                   bestDistDx = double.MaxValue;
            // Finds the calibration target nearest to each eye's point. Each access to
            // CalibrationResults1cm rebuilds the array under the lock.
            for (int i = 0; i < CalibrationResults1cm.Length; i++)
            {
                double distSx = Utils.Distance(CalibrationResults1cm[i].ScreenCoordinates, ScreenPointGazeFloatSx);
                if (distSx < bestDistSx)
                {
                    bestDistSx = distSx;
                    bestCalibrationResultLeft = CalibrationResults1cm[i];
                }
                double distDx = Utils.Distance(CalibrationResults1cm[i].ScreenCoordinates, ScreenPointGazeFloatDx);
                if (distDx < bestDistDx)
                {
                    bestDistDx = distDx;
                    bestCalibrationResultRight = CalibrationResults1cm[i];
                }
            }

            // Chosen when the two eyes map to different targets, or when both score at or above
            // 50, or both below 50. The weighting then depends only on each eye's distance to the
            // last output. A null score makes all these comparisons false.
            if (bestCalibrationResultLeft.ScreenCoordinates != bestCalibrationResultRight.ScreenCoordinates
                ||
                (bestCalibrationResultLeft.ResultLeft >= 50 && bestCalibrationResultRight.ResultRight >= 50)
                ||
                (bestCalibrationResultLeft.ResultLeft < 20 && bestCalibrationResultRight.ResultRight < 20)
                ||
                (bestCalibrationResultLeft.ResultLeft < 50 && bestCalibrationResultRight.ResultRight < 50))
            {
                float distLastLeft = (float)Utils.Distance(LastGazePoint, ScreenPointGazeFloatSx);
                float distLastRight = (float)Utils.Distance(LastGazePoint, ScreenPointGazeFloatDx);
                // The eye nearer the last output gets the larger weight. For example, dL 30 and dR
                // 10 give (30−10)/40 = 0.5, which favours the right. dL 90 and dR 5 give about
                // 0.89, which snaps to 1 and puts all weight on the right. A rate below 0.2 in
                // magnitude becomes 0.
                rateActualFrame = (distLastLeft - distLastRight) / (distLastLeft + distLastRight);
                double threshold = 0.2;
                if (Math.Abs(rateActualFrame) > 1 - threshold)
                {
                    rateActualFrame = Math.Sign(rateActualFrame);
                }
                else if (Math.Abs(rateActualFrame) < threshold) rateActualFrame = 0;
            }
            else
            {
                // Same target, with one eye at or above 50 and the other below. The weaker eye is
                // down-weighted by the tier of its score: below 20 gives ±1, below 50 gives ±0.5.
                if (bestCalibrationResultLeft.ResultLeft < 20) rateActualFrame = 1;
                else if (bestCalibrationResultLeft.ResultLeft < 50) rateActualFrame = 0.5f;
                else if (bestCalibrationResultRight.ResultRight < 20) rateActualFrame = -1;
                else if (bestCalibrationResultRight.ResultRight < 50) rateActualFrame = -0.5f;
            }

            return rateActualFrame;
        }

        void _updateScreeenRectangleInflated()
        {
            // Grows the rectangle by a fifth on each side, then shifts it by a tenth of the new
            // size. For 1000×500 the result is x −340, y −170, width 1400, height 700.
            _screenRectangleInflated = _screenRectangle;
            _screenRectangleInflated.Inflate(_screenRectangleInflated.Width / 5, _screenRectangleInflated.Height / 5);
            _screenRectangleInflated.Offset(-_screenRectangleInflated.Width / 10, -_screenRectangleInflated.Height / 10);
        }

        /// <summary>
        /// Fixed-length queue: the oldest entries are dropped until there is room, then the new
        /// point is appended. With Dimension 2, [a,b] becomes [b,c]. A Dimension of 0 or less never
        /// trims, so the list keeps growing. A null list is created first, through the ref
        /// parameter.
        /// </summary>
        void _adjustPointListDimension(ref List<PointF> PointList, int Dimension, PointF NewPoint)
        {
            if (PointList == null)
            {
                PointList = new List<PointF>();
            }
            if (PointList.Count >= Dimension && PointList.Count > 0 && Dimension > 0)
            {
                while (PointList.Count >= Dimension)
                {
                    PointList.RemoveAt(0);
                }
            }
            PointList.Add(NewPoint);
        }
        #endregion
    }
}
