using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using CameraAcquisitionLib;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using MathNet.Filtering;
using StrutturaDatiEyeTracker;

namespace GlintPulilAnalyzerLib
{
    public class FrameFeaturesExtractor : IDisposable
{
    #region Campi interni...

    #region Private...

        /// <summary>
        /// Se TRUE, nella tecnologia BRIGHT le pupille vengono selezionate in base alla loro bontà.
        /// </summary>
        private static readonly bool DEFINITIVE = true;

        private static int maxDelayMoveRoy = 5;
        private static float kReducer = 0.05f;
        private static UMat imageGaussian = null;
        private static UMat imageGaussianReduced = null;
        private static VectorOfVectorOfPoint contoursVector = new VectorOfVectorOfPoint();
        private static VectorOfPointF[] resultingImgBlobs = null;
        private static Point LocationRelative = new Point(0, 0);
        private static Mat ImmagineThread = null;

        private static MyCircularList<double> eyeValuesList;
        private static OnlineFilter medianFilter;
        private static Point[][] contoursArray;
        private static MyCvBlob[] pupille;
        private static double TH_PUPIL;
        private static List<MyCvBlob[]> coppie;
        private static List<MyCvBlob> glintConSeed;
        private static MyCvBlob[] resultingImgBlobsBLOB;

        private int NumeroCPU;
        private bool UseOpenCL;
        private ParallelOptions OpzioniParallelFor;

        private double ActualDeltaMinThreshold = 1;
        private int delayMoveRoi = maxDelayMoveRoy;
        private UMat.Usage MemoryGPUUsage = UMat.Usage.AllocateHostMemory | UMat.Usage.AllocateSharedMemory;
        private Gray ThresholdGlint_Inf = new Gray(0);
        private Gray ThresholdGlint_Sup = new Gray(0);
        private Gray ThresholdPupil_Inf = new Gray(0);
        private Gray ThresholdPupil_Sup = new Gray(0);
        private Gray ColoreBianco = new Gray(255);
        private Gray ColoreNero = new Gray(0);
        private Gray ColoreMezzaScala = new Gray(150);
        private Gray ColoreMaggioreNero = new Gray(3);
        private Point AnchorPoint = new Point(-1, -1);
        private PointF LastLeftEye = PointF.Empty;
        private PointF LastRightEye = PointF.Empty;
        private PupilGlintClass LastLeftGlintPupil = null;
        private PupilGlintClass LastRightGlintPupil = null;
        private EyeType LastEyeType = EyeType.None;
        private CameraFrameSource _actualCameraType = CameraFrameSource.BaslerWithRefraction;
        private long MaxFramesNoEyes = 36;
        private long FramesNoEyes = 0;
        private Rectangle LastROIRectangle = Rectangle.Empty;
        private Point LastCentroDiMassaViso = Point.Empty;
        private float LastDistance = 0;

        private static Image<Gray, byte> ImmagineFiltrata = null;
        private static PupilGlintClass[] CoppiePupillaGlint = new PupilGlintClass[2];
        private static Size _actualFrameSize = default(Size);
        private static ImageFeaturesClass UscitaFeatures = null;
        private static PupilGlintClass[] CoppiePupilGlintCopy = null;
        private static bool _isBusy = false;

        #endregion

        #region PUBLIC, PROTECTED e INTERNAL ...

            #region Public...

                private float _fps = 24;

                /// <summary>
                /// Imposta/Recupera l'FPS attuale. Questo valore viene utilizzato per settare il numero massimo di frame contigui durante i quali
                /// se non vengono trovati due glint la ROI sarà resettata ad output intero, per poter permettere la ricerca sull'intera immagine.
                /// </summary>
                public float FPS { get { return _fps; } set { _fps = value; MaxFramesNoEyes = (int)(_fps * MaxTimeNoEyes); } }
                private volatile bool _exposureAutoAdapt = false;

                /// <summary>
                /// Recupera/Imposta lo stato dell'adattamento dell'esposizione in automatico.
                /// </summary>
                public bool ExposureAutoAdapt { get { return _exposureAutoAdapt; } set { _exposureAutoAdapt = value; } }
                private volatile bool _enhanceContrast = true;

                /// <summary>
                /// Abilita/Disabilita l'equalizzazione dell'istogramma del frame dopo la ricerca delle glint
                /// </summary>
                public bool EnhanceContrast { get { return _enhanceContrast; } set { _enhanceContrast = value; } }
                private ulong _totalFrames = 0;

                /// <summary>
                /// Recupera il numero totale di frame ricevuti e elaborati dall'istanza
                /// </summary>
                public ulong TotalFrames { get { return _totalFrames; } }
                private double _sumElaborationTime = 0;

                /// <summary>
                /// Recupera il tempo medio di elaborazione di ciascun frame. La sommatoria dei tempi viene azzerata ogni 1000 frame
                /// e la media è calcolata sui frame elaborati dall'ultimo blocco di 1000.
                /// Ritorna int.MaxValue se non ci sono campioni
                /// </summary>
                public double MeanElaborationTime
                {
                    get
                    {
                        if (_totalFrames == 0)
                        {
                            return Int32.MaxValue;
                        }
                        else
                        {
                            var blocksOfFrames = _totalFrames / 1000;
                            if (_totalFrames > 0 && _totalFrames % 1000 == 0)
                            {
                                _sumElaborationTime = 0;
                            }
                            return _sumElaborationTime / ((_totalFrames > 0) ? _totalFrames - (blocksOfFrames * 1000.0d) : 1);
                        }
                    }
                }
                private Size _frameSize = new Size(640, 480);
                public static bool IsBusy { get { return _isBusy; } }

                /// <summary>
                /// Recupera/Imposta la dimensione del frame
                /// </summary>
                public Size FrameSize { get { return _frameSize; } set { _frameSize = value; } }
                private bool _parallelComputation = true;

                /// <summary>
                /// Gestisce il parallelismo delle funzioni interne a questa classe.
                /// Se FALSE forza l'utilizzo di un solo processore durante tutta l'esecuzione da parte di questa classe.
                /// Utilizzare se la libreria in cui lavora questa classe non supporta il multithreading.
                /// </summary>
                public bool ParallelComputation { get { return _parallelComputation; } set { _parallelComputation = value; _setParallelForOptions(); } }

                /// <summary>
                /// Callback per settare l'esposizione della camera se necessario
                /// </summary>
                public Func<bool, bool> ChangeCameraExposureValue_Callback { get; set; }

                /// <summary>
                /// Callback per spostare l'inquadratura della camera se necessario
                /// </summary>
                public Action<int> MoveCameraROI_Callback { get; set; }

                /// <summary>
                /// Callback per impostare la ROI camera a output full sensor
                /// </summary>
                public Action ResetCameraROI_Callback { get; set; }

                /// <summary>
                /// Imposta la ROI camera a output bilanciato sull'altezza delle glint
                /// </summary>
                public Action<int> SetCameraROI_Callback { get; set; }


        #endregion

        #region ... e Internal...

        #endregion

        #endregion

    #endregion
    #region Costruttori...

    public FrameFeaturesExtractor(Size FrameSize, bool ThresholdAutoAdapt = false)
    {
        _frameSize = FrameSize;
        _initInternalVariables();
    }

    #endregion

    #region Statici...
    #endregion

    #region Metodi...

        #region ...Pubblici...

        public unsafe ImageFeaturesClass GetFrameFeatures(BeldaRelRawCameraFrame RawDataFrame, out Parameters PupilGlintParameters, TechnologyType Technology = TechnologyType.DARK, bool ReturnGlint = false, bool RotateFlip = true)
        {
            CvInvoke.UseOpenCL = UseOpenCL;
            _actualCameraType = RawDataFrame.CameraSource;
            if (ReturnGlint) ReturnGlint = false;
            double _elapsedTime = 0;

            if (_isBusy) { return _returnNull(out PupilGlintParameters); }
            else
            {
                _isBusy = true;
                _actualFrameSize = RawDataFrame.FrameSize;
                CoppiePupillaGlint = new PupilGlintClass[2];
                try
                {
                    Rectangle SubrectAnalisi = _getSubrectImage(RawDataFrame, out PupilGlintParameters, out var returnOnMain, Technology);
                    if (returnOnMain) return _returnNull(out PupilGlintParameters);
                    {
                        if ((ImmagineThread == null) || (ImmagineThread.Size != RawDataFrame.FrameSize))
                        {
                            if (ImmagineThread != null) ImmagineThread.Dispose();
                            if (ImmagineFiltrata != null) ImmagineFiltrata.Dispose();
                            ImmagineThread = new Mat(RawDataFrame.FrameSize, DepthType.Cv8U, 1);
                            ImmagineFiltrata = new Image<Gray, byte>(RawDataFrame.FrameSize);
                        }
                        ImmagineThread.SetTo(RawDataFrame.Frame);
                        lock (ImmagineThread)
                        {
                            // Memorizzo in ActualFrameInfo i dati relativi al frame processato
                            ActualFrameInfo.FramePointer = (byte*)ImmagineThread.DataPointer.ToPointer();
                            ActualFrameInfo.CameraSource = RawDataFrame.CameraSource;
                            ActualFrameInfo.FrameTechnology = RawDataFrame.FrameTechnology == CameraAcquisitionLib.Technology.Dark ? TechnologyType.DARK : TechnologyType.BRIGHT;

                            if (Technology == TechnologyType.DARK)
                            {
                                _getGlintCouplesDARK(ReturnGlint, ref ImmagineThread, out TH_PUPIL, out coppie, out PupilGlintParameters, ref ImmagineFiltrata, out var returnOnMain1);
                                if (returnOnMain1) return _returnNull(out PupilGlintParameters);
                                _getPupilsDARK(CoppiePupillaGlint, ImmagineThread, TH_PUPIL, coppie, ReturnGlint,
                                               out pupille, ref ImmagineFiltrata);
                            }
                            else if (Technology == TechnologyType.BRIGHT)
                            {
                                _getGlintBRIGHT(ref ImmagineThread, out glintConSeed, out resultingImgBlobsBLOB, out PupilGlintParameters,
                                                ref ImmagineFiltrata, out var returnOnMain1);
                                if (returnOnMain1) return _returnNull(out PupilGlintParameters);
                                _getPupilsBRIGHT(out CoppiePupillaGlint, ImmagineThread, resultingImgBlobsBLOB, ReturnGlint,
                                                 out pupille, ref ImmagineFiltrata);
                            }
                        }
                        // Incremento il numero di frame elaborati
                        _totalFrames++;
                        _sumElaborationTime += _elapsedTime;
                        bool IsBothEyes = !(CoppiePupillaGlint[0] == null || CoppiePupillaGlint[1] == null);
                        bool IsOneEye = !IsBothEyes && (CoppiePupillaGlint[0] != null || CoppiePupillaGlint[1] != null);

                        CoppiePupilGlintCopy = CoppiePupillaGlint.Where(c => c != null).ToArray();
                        if (IsBothEyes)
                        {
                            var PupilsRatio = ((double)CoppiePupilGlintCopy[0].PupilBlob.Area / CoppiePupilGlintCopy[1].PupilBlob.Area);
                            var PupilsDistance = Utils.Distance(CoppiePupilGlintCopy[0].PupilBlob.Centroid, CoppiePupilGlintCopy[1].PupilBlob.Centroid);
                            if (PupilsRatio < 0.25 || PupilsDistance < AreaGlintMaxStandard)
                            {
                                CoppiePupilGlintCopy = new PupilGlintClass[] { CoppiePupilGlintCopy[0] };
                                IsOneEye = true; IsBothEyes = false;
                            }
                            else if (PupilsRatio > 4 && PupilsDistance < AreaGlintMaxStandard)
                            {
                                CoppiePupilGlintCopy = new PupilGlintClass[] { CoppiePupilGlintCopy[1] };
                                IsOneEye = true; IsBothEyes = false;
                            }
                        }
                        if (IsBothEyes)// Se le due pupille sono state trovate setto le relative variabili di stato
                        {
                            // Ordino le due pupille con le relative glint dalla piu' a sinistra alla piu' a destra
                            CoppiePupilGlintCopy = CoppiePupilGlintCopy.OrderBy(p => p.PupilBlob.Centroid.X).ToArray();
                            // Setto i valori relativi a ciascun occhio
                            CoppiePupilGlintCopy[0].EyeSide = EyeType.Left; CoppiePupilGlintCopy[1].EyeSide = EyeType.Right;
                            CoppiePupilGlintCopy[0].IsMoving = false; CoppiePupilGlintCopy[1].IsMoving = false;
                            // Aggiorno le variabili di stato
                            LastLeftEye = CoppiePupilGlintCopy[0].PupilBlob.Centroid; LastRightEye = CoppiePupilGlintCopy[1].PupilBlob.Centroid;
                            LastLeftGlintPupil = CoppiePupilGlintCopy[0]; LastRightGlintPupil = CoppiePupilGlintCopy[1];
                            LastEyeType = EyeType.Both;
                            FramesNoEyes = 0;
                        }
                        else if (IsOneEye)// Se è stata trovata solo una pupilla setto le relative variabili di stato
                        {
                            if (LastLeftEye != PointF.Empty || LastRightEye != PointF.Empty) // Se non è la prima volta che rilevo una pupilla in single eye tracking
                            {
                                var distanceL = double.MaxValue; var distanceR = double.MaxValue;
                                double minDistance = LastROIRectangle.Width / 6;
                                if (LastLeftEye != PointF.Empty)// Controllo se l'ultima pupilla aveva la componente sinistra con valori non vuoti
                                {
                                    distanceL = Utils.Distance(LastLeftEye, CoppiePupilGlintCopy[0].PupilBlob.Centroid);
                                }
                                if (LastRightEye != PointF.Empty)// Controllo se l'ultima pupilla aveva la componente destra con valori non vuoti
                                {
                                    distanceR = Utils.Distance(LastRightEye, CoppiePupilGlintCopy[0].PupilBlob.Centroid);
                                }
                                var hasLeft = distanceL < minDistance;
                                var hasRight = distanceR < minDistance;
                                if (hasLeft && !hasRight) CoppiePupilGlintCopy[0].EyeSide = EyeType.Left;
                                else if (!hasLeft && hasRight) CoppiePupilGlintCopy[0].EyeSide = EyeType.Right;
                                else CoppiePupilGlintCopy[0].EyeSide = distanceL < distanceR ? EyeType.Left : EyeType.Right;

                                if (CoppiePupilGlintCopy[0].EyeSide == EyeType.Left)
                                {
                                    var coppy = new List<PupilGlintClass>(CoppiePupilGlintCopy); coppy.Add(null);
                                    CoppiePupilGlintCopy = coppy.ToArray();
                                    LastLeftEye = CoppiePupilGlintCopy[0].PupilBlob.Centroid;
                                    LastRightEye = Utils.Distance(LastLeftEye, LastRightEye) > minDistance ? LastRightEye : PointF.Empty;
                                    LastEyeType = EyeType.Left; LastLeftGlintPupil = CoppiePupilGlintCopy[0]; LastRightGlintPupil = null;
                                }
                                else if (CoppiePupilGlintCopy[0].EyeSide == EyeType.Right)
                                {
                                    var coppy = new List<PupilGlintClass>(CoppiePupilGlintCopy); coppy.Insert(0, null);
                                    CoppiePupilGlintCopy = coppy.ToArray();
                                    LastLeftEye = Utils.Distance(LastLeftEye, LastRightEye) > minDistance ? LastLeftEye : PointF.Empty;
                                    LastRightEye = CoppiePupilGlintCopy[1].PupilBlob.Centroid;
                                    LastLeftGlintPupil = null; LastRightGlintPupil = CoppiePupilGlintCopy[1];
                                    LastEyeType = EyeType.Right;
                                }
                            }
                            else // Se è la prima volta che rilevo una pupilla
                            {
                                CoppiePupilGlintCopy[0].EyeSide = EyeType.Left; // Setto di default l'unico elemento a sinistra ma potrebbe anche essere destra
                                LastLeftEye = CoppiePupilGlintCopy[0].PupilBlob.Centroid;
                                LastEyeType = EyeType.Left;
                            }
                            FramesNoEyes = 0;
                        }
                        else
                        {
                            CoppiePupilGlintCopy = new PupilGlintClass[2] { null, null };
                            LastEyeType = EyeType.None;
                            FramesNoEyes++;
                        }
                        // Calcolo la distanza e ne faccio il filtraggio
                        float leftD = 0, rightD = 0;
                        if (CoppiePupilGlintCopy != null && Technology == TechnologyType.DARK)
                        {
                            for (int i = 0; i < CoppiePupilGlintCopy.Length; i++)
                            {
                                var actualItem = CoppiePupilGlintCopy[i];
                                if (actualItem != null)
                                {
                                    var deltaDistance = actualItem.GlintBlob2.Centroid.X - actualItem.GlintBlob1.Centroid.X;
                                    var dist = ActualCameraInfo.GetObjectFromLensDistance(deltaDistance) / 10f;
                                    if (dist > 0)
                                        if (actualItem.EyeSide == EyeType.Left) rightD = dist;
                                        else if (actualItem.EyeSide == EyeType.Right) leftD = dist;
                                }
                            }
                        }
                        else if (CoppiePupilGlintCopy != null && Technology == TechnologyType.BRIGHT)
                        {
                            for (int i = 0; i < CoppiePupilGlintCopy.Length; i++)
                            {
                                var actualItem = CoppiePupilGlintCopy[i];
                                if (actualItem?.EyeSide == EyeType.Left) rightD = 0; else if (actualItem?.EyeSide == EyeType.Right) leftD = 0;
                            }
                        }
                        var distance = 0f;
                        if (leftD > 0 && rightD > 0)
                        {
                            distance = (leftD + rightD) / 2f;
                        }
                        else if (leftD > 0 || rightD > 0)
                        {
                            distance = leftD > 0 ? leftD : rightD;
                        }
                        if (distance > 0)
                        {
                            distance = (float)DistanceFilter.ProcessSample(distance);
                            LastDistance = distance;
                        }
                        else
                        {
                            distance = (float)DistanceFilter.ProcessSample(LastDistance);
                        }

                        // Pulisco le informazioni relative al frame processato
                        ActualFrameInfo.Clear();

                        // Genero i valori in output
                        UscitaFeatures = new ImageFeaturesClass()
                        {
                            Type = Technology,
                            PupilGlints = CoppiePupilGlintCopy,
                            FrameNumber = _totalFrames,
                            Timestamp = DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds,
                            TotalMilliseconds = _elapsedTime,
                            ExternalData = 0,
                            RectangleROI = SubrectAnalisi,
                            Distance = distance
                        };
                        PupilGlintParameters = _imageFeaturesToParametri(UscitaFeatures, Technology);

                        // Rilascio il campo
                        _isBusy = false;
                        return UscitaFeatures;
                    }
                }
                // The flag is also released when the analysis throws.
                finally { _isBusy = false; }
            }
        }

        #endregion

        #region ...eInterni...

        private void _initInternalVariables()
        {
            _frameSize = FrameSize;
            NumeroCPU = System.Environment.ProcessorCount;
            _parallelComputation = NumeroCPU >= MinCPUForParallelism; _setParallelForOptions();
            CvInvoke.UseOptimized = true;
            UseOpenCL = false;
            _initFilterDistanceVariables();

            // inizializzo i vettori di punti da utilizzare come riferimento per il CircleMatchShape
            CircleMatchContour = new VectorOfPointF(Utils.GetPointsFInCircle(new CircleF(new PointF(0f, 0f), 30f), ThresholdPupil));
            Utils.CircleShape = CircleMatchContour; Utils.EllipseShape = CircleMatchContour;
        }

        private void _initFilterDistanceVariables()
        {
            DistanceFilter = OnlineFilter.CreateDenoise(10); LastDistance = 0;
        }

        private const int N_NearGlintMAX = 3;
        private const int N_CoppiePupillaGlintMAX = 2;
        private const double FattoreDiRiduzione = 0.5d;
        private VectorOfPointF CircleMatchContour;
        private const float MaxTimeNoEyes = 1500.0f / 1000; /* Numero di secondi senza occhi prima del reset della ROI */
        private const int MEDIAN_FILTER = 3;
        private const int MEDIAN_FILTER_GLINT = 3;
        private OnlineFilter DistanceFilter;
        // Costanti relative alla ricerca delle glint
        private const double AreaGlintMinStandard = 8; // Pixel - 8 per le nuove lenti
        private const double AreaGlintMaxStandard = 30; // Pixel - 30 per le nuove lenti
        private const int MinCPUForParallelism = 6; // Sotto questa soglia di CPU il parallelismo è SEMPRE disabilitato

        public const int Threshold = 150;
        public const int ThresholdPupil = 50;
        private const int Gamma = 0;

        private const int IntervalChangeTop = 110;
        private const int IntervalChangeBottom = 100;

        /// <summary>
         /// Ritorna la ROI del frame e gestisce lo spostamento o il reset della ROI camera
         /// </summary>
         /// <param name="RawDataFrame">Frame di cui considerare la ROI</param>
         /// <returns>la ROI del frame</returns>
         private Rectangle _getSubrectImage(BeldaRelRawCameraFrame RawDataFrame, out Parameters PupilGlintParameters, out bool returnOnMain, TechnologyType Technology = TechnologyType.DARK)
        {
            returnOnMain = false; PupilGlintParameters = new Parameters();
            var RectangleRoi = RawDataFrame.ROI;
            var _RoiTopLimit = (RectangleRoi.Height / 3);
            var _RoiBottomLimit = RectangleRoi.Height - RectangleRoi.Height / 3;
            var DeltaY = 0;
            bool fullFrame = RawDataFrame.FrameSize.Height == RawDataFrame.FullFrameSize.Height;
            bool lastFrameWasOK = !(LastEyeType == EyeType.None);
            if (FramesNoEyes > MaxFramesNoEyes)
            {
                _initFilterDistanceVariables();
                LastLeftEye = PointF.Empty; LastRightEye = PointF.Empty;
                if (FramesNoEyes % (MaxFramesNoEyes + 1) == 0)
                {
                    ResetCameraROI_Callback();
                }
            }
            else if (lastFrameWasOK)
            {
                var left = LastEyeType == EyeType.Both || LastEyeType == EyeType.Left;
                var right = LastEyeType == EyeType.Both || LastEyeType == EyeType.Right;
                var deltaStep = 0;
                var YCoordinate = left ? LastLeftEye.Y : 0;
                if (right) { YCoordinate += LastRightEye.Y; YCoordinate /= (left ? 2 : 1); }
                DeltaY = (int)Math.Abs(YCoordinate - RectangleRoi.Height / 2);
                if (RectangleRoi.Height == RawDataFrame.FullFrameSize.Height)
                {
                    SetCameraROI_Callback((int)YCoordinate);
                    delayMoveRoi = maxDelayMoveRoy;
                    returnOnMain = true;
                }
                else if (LastLeftEye.Y < _RoiTopLimit & left || LastRightEye.Y < _RoiTopLimit & right) { deltaStep = DeltaY; }
                else if (LastLeftEye.Y > _RoiBottomLimit & left || LastRightEye.Y > _RoiBottomLimit & right) { deltaStep -= DeltaY; }

                if (MoveCameraROI_Callback != null && deltaStep != 0)
                {
                    if (delayMoveRoi == 0)
                    {
                        delayMoveRoi = maxDelayMoveRoy;
                        MoveCameraROI_Callback(deltaStep);
                        returnOnMain = true;
                    }
                    else { delayMoveRoi--; }
                }
            }
            LastROIRectangle = RawDataFrame.ROI;
            return RectangleRoi;
        }

        /// <summary>
        /// Da ImmagineThread produce la ImmagineFiltrata e ricerca le coppie di glint.
        /// </summary>
        /// <param name="ReturnGlint"></param>
        /// <param name="ImmagineThread"></param>
        /// <param name="TH_PUPIL"></param>
        /// <param name="coppie"></param>
        /// <param name="ImmagineFiltrata"></param>
        private unsafe void _getGlintCouplesDARK(bool ReturnGlint, ref Mat ImmagineThread, out double TH_PUPIL,
                                                out List<MyCvBlob[]> coppie, out Parameters PupilGlintParameters, ref Image<Gray, byte> ImmagineFiltrata, out bool returnOnMain)
        {
            PupilGlintParameters = null;
            coppie = null; TH_PUPIL = 0;
            returnOnMain = false;
            double minVal = 0, maxVal = 0;
            if (imageGaussian == null || imageGaussian.Size != ImmagineThread.Size)
            {
                imageGaussian = new UMat(ImmagineThread.Size, DepthType.Cv8U, 1, MemoryGPUUsage);
                imageGaussianReduced = new UMat((int)(ImmagineThread.Size.Width * kReducer), (int)(ImmagineThread.Size.Height * kReducer), DepthType.Cv8U, 1, MemoryGPUUsage);
            }
            CvInvoke.Threshold(ImmagineThread, imageGaussian, 180, 0, ThresholdType.ToZero);
            var res = Point.Empty;
            var lo = Point.Empty;
            CvInvoke.MinMaxLoc(imageGaussian, ref minVal, ref maxVal, ref lo, ref res);
            if (maxVal < 255)
            {
                var mask = new UMat(imageGaussian.Size, DepthType.Cv8U, 1);
                var shiftMat = new UMat(imageGaussian.Size, DepthType.Cv8U, 1);
                var vect = new VectorOfByte(new byte[] { 240 }); CvInvoke.InRange(imageGaussian, vect, new VectorOfByte(new byte[] { 255 }), mask);
                shiftMat.SetTo(new MCvScalar(255 - maxVal), null);
                CvInvoke.Add(imageGaussian, shiftMat, imageGaussian, mask);
            }
            CvInvoke.Resize(imageGaussian, imageGaussianReduced, Size.Empty, kReducer, kReducer, Inter.Cubic);
            CvInvoke.BilateralFilter(imageGaussianReduced.Clone(), imageGaussianReduced, 3, 200, 50, BorderType.Default);
            CvInvoke.MedianBlur(imageGaussianReduced, imageGaussianReduced, 3);
            CvInvoke.Threshold(imageGaussianReduced, imageGaussianReduced, 100, 255, ThresholdType.BinaryInv);
            // FILTRO L'IMMAGINE PER GLINT BRIGHT ATTRAVERSO IL RESIZED
            CvInvoke.Resize(imageGaussianReduced, imageGaussian, ImmagineThread.Size, 1, 1, Inter.Cubic);
            CvInvoke.BitwiseAnd(ImmagineThread, imageGaussian, ImmagineFiltrata);
            CvInvoke.Threshold(ImmagineFiltrata, ImmagineFiltrata, 240, ColoreBianco.Intensity, ThresholdType.Binary);
            var kSize = new Size(3, 3);
            CvInvoke.Blur(ImmagineFiltrata, ImmagineFiltrata, kSize, new Point(-1, -1), BorderType.Default);
            CvInvoke.Threshold(ImmagineFiltrata, ImmagineFiltrata, 20, 255, ThresholdType.Binary);
            #region Trova Contorni
            try // Se non ci sono pixel uguali a 255 la funzione FindContours lancia un'eccezone nel thread che lo contiene generando il Crash Report
            {
                contoursVector = new VectorOfVectorOfPoint();
                CvInvoke.FindContours(ImmagineFiltrata.Clone(), contoursVector, null, RetrType.Ccomp, ChainApproxMethod.ChainApproxNone, LocationRelative);
                contoursArray = contoursVector.ToArrayOfArray();
                resultingImgBlobs = new VectorOfPointF[contoursArray.Length];
            }
            catch (Exception)
            {
                contoursArray = new Point[0][];
                resultingImgBlobs = new VectorOfPointF[0];
            }
            #endregion Trova Contorni
            var Soglia = ImmagineThread.Width * ImmagineThread.Height * 0.005; // La soglia è impostata sullo 0,5% degli elementi considerati limite superiore
            int contoursArrayFoundNumber = -1;
            Parallel.For(0, contoursArray.Length, (i, state) =>
            {
                Point[] pointVectorContour = contoursArray[i];
                VectorOfPointF CircleMatchContourF = new VectorOfPointF(Array.ConvertAll(pointVectorContour, (p) =>
                {
                    return new PointF(p.X, p.Y);
                }));
                int len = pointVectorContour.Length;
                var Area = CvInvoke.ContourArea(CircleMatchContourF);
                if (Area >= 1)
                {
                    var match = CvInvoke.MatchShapes(CircleMatchContourF, Utils.CircleShape, ContoursMatchType.I1, 0);
                    if (Math.Abs(match) < .5)
                    {
                        lock (resultingImgBlobs)
                        {
                            contoursArrayFoundNumber++;
                            resultingImgBlobs[contoursArrayFoundNumber] = CircleMatchContourF;
                        }
                    }
                }
            });
            if (contoursArrayFoundNumber + 1 < 2 || contoursArrayFoundNumber + 1 > 200)
            {// Nel caso non abbia trovato niente o se ne ha trovati troppi restituisce null
                resultingImgBlobs = null;
                returnOnMain = true; return;
            }
            else
            {
                // 1) Prendo i primi contoursArrayFoundNumber + 1 items (quelli che mi interessano)
                // 2) Ordina gli items presi al punto 1 in ordine crescente dal piu' alto al piu' basso nel'immagine (da valore y min a y max)
                // 3) Ordino gli items presi al punto 1 in ordine crescente dal piu' a sinistra al piu' a destra nell'immagine (da valore x min ax x max)
                resultingImgBlobs = resultingImgBlobs.Take(contoursArrayFoundNumber + 1).ToArray()
                                                    .OrderBy(b => CvInvoke.Moments(b).GravityCenter.Y).ThenBy(b => CvInvoke.Moments(b).GravityCenter.X).ToArray();
                // ...trasformando i VectorOfPointF in MyCvBlob
                MyCvBlob[] resultingImgBlobsBLOB = Array.ConvertAll(resultingImgBlobs, (v) => new MyCvBlob(v));
                foreach (var blob in resultingImgBlobsBLOB) { blob.SetContentAndIntensity(ImmagineThread); }
                // ...faccio il refine passando su tutti i possibili pair di blob consecutive
                coppie = new List<MyCvBlob[]>();
                for (int i = 0; i < resultingImgBlobsBLOB.Length - 1; i++)
                {
                    var blob1 = resultingImgBlobsBLOB[i];
                    var blob2 = resultingImgBlobsBLOB[i + 1];
                    var distance = Utils.Distance(blob1.Centroid, blob2.Centroid);
                    var condDistance = distance >= 1;
                    var deltaX = Math.Abs(blob1.Centroid.X - blob2.Centroid.X);
                    var condDeltaX = deltaX < blob1.BoundingBox.Width << 2 && deltaX < blob2.BoundingBox.Width << 2;
                    var condDeltaY = Math.Abs(blob1.Centroid.Y - blob2.Centroid.Y) < blob1.BoundingBox.Height + blob2.BoundingBox.Height;
                    var angle = Utils.GetAngleRadiant(blob2.Centroid, blob1.Centroid, true);
                    var condAngle = angle < Math.PI / 3;
                    var deltaIntensity = (double)Math.Abs(blob1.MeanIntensity * blob1.Area - blob2.MeanIntensity * blob2.Area);
                    double meanIntensity = blob1.MeanIntensity * blob1.Area + blob2.MeanIntensity * blob2.Area;
                    var condIntensity = (deltaIntensity / meanIntensity) <= .5;
                    var matchShape = CvInvoke.MatchShapes(blob1.Contour, blob2.Contour, ContoursMatchType.I1, 0);
                    var condMatchShape = matchShape < 1.5;
                    var deltaDimension = (double)Math.Abs(blob1.Area - blob2.Area) / (blob1.Area + blob2.Area);
                    var condDeltaDimension = deltaDimension < .5;
                    if (condDistance && condAngle && condDeltaX && condDeltaY && condMatchShape && condDeltaDimension)
                    {
                        blob1.Similarity = blob2.Similarity = matchShape;
                        coppie.Add(new MyCvBlob[] { blob1, blob2 });
                    }
                }
                int maxVicini = 4;
                if (coppie.Count > 2)
                { // Se ci sono più di due possibili coppie rimuovo quelle circondate da troppe altre blob
                    PointF[] centers = new PointF[coppie.Count]; double[] maxDistance = new double[coppie.Count];
                    var coppieOK = new List<int>();
                    // creo due array dei centroidi delle coppie e delle massime distanze per ciascuna coppia
                    for (int i = 0; i < coppie.Count; i++)
                    {
                        centers[i] = Utils.GetMeanPoint(coppie[i][0].Centroid, coppie[i][1].Centroid, 1, 1);
                        var actualMax = Utils.Distance(coppie[i][0].Centroid, coppie[i][1].Centroid) * 6;
                        maxDistance[i] = actualMax < 50 ? 50 : actualMax;
                    }
                    // per ciascuna coppia conto quante altre blob sono vicine
                    for (int i = 0; i < coppie.Count; i++)
                    {
                        int isolatedGlints = 0;
                        for (int j = 0; j < coppie.Count; j++)
                            if (i != j)
                            {
                                var actualCoppia = coppie[i];
                                isolatedGlints = resultingImgBlobsBLOB.Where(b => !actualCoppia.Contains(b) && Utils.Distance(centers[i], b.BoundingBox) < maxDistance[i]).Count();
                            }
                        if (isolatedGlints <= maxVicini)
                        {
                            coppieOK.Add(i);
                        }
                    }
                    var coppieToFilter = coppie;
                    coppie = coppieOK.Select(i => coppieToFilter[i]).ToList();
                    // ordino le coppie rimanenti per similarità, angolo, forma e intensità
                    coppie = coppie.OrderBy(c => c[0].Similarity).ThenBy(c => Utils.GetAngleRadiant(c[0].Centroid, c[1].Centroid, true))
                                                                 .ThenBy(c => Math.Abs(CvInvoke.MatchShapes(c[0].Contour, Utils.CircleShape, ContoursMatchType.I1, 0) - CvInvoke.MatchShapes(c[1].Contour, Utils.CircleShape, ContoursMatchType.I1, 0)))
                                                                 .ThenByDescending(c => (c[0].MeanIntensity + c[1].MeanIntensity) / 2).ToList();
                    if (coppie.Count > 2) // se ci sono ancora più di due coppie le taglio per avere solo queste due
                    {
                        coppie = coppie.Take(2).ToList();
                    }
                }
                else if (coppie.Count == 2) { coppie = coppie.OrderBy(c => Utils.GetCenterOfGravity(new PointF[] { c[0].Centroid, c[1].Centroid }).Y).ToList(); if (coppie[0][1].Centroid == coppie[1][0].Centroid) { coppie = coppie.GetRange(0, 1); } }

                // Effettuo a ciascun contorno un filtro convesso e lo arrotondo in un cerchio
                // per ottenere delle glint con i bordi piu' circolari e simmetrici possibili
                for (int i = 0; i < coppie.Count; i++)
                {
                    var ContornoOrdinatoF = CvInvoke.ConvexHull(coppie[i][0].Contour.ToArray(), false);
                    // Creo una VectorOfPointF per l'ApproxPolyDP
                    var ContornoOrdinatoFF = new VectorOfPointF(ContornoOrdinatoF);
                    CvInvoke.ApproxPolyDP(ContornoOrdinatoFF, ContornoOrdinatoFF, .5, true);
                    var FittingCircle = new CircleF();
                    FittingCircle = CvInvoke.MinEnclosingCircle(ContornoOrdinatoFF.ToArray());
                    ContornoOrdinatoF = Utils.GetPointsFInCircle(FittingCircle, 8);
                    coppie[i][0] = new MyCvBlob(new VectorOfPointF(ContornoOrdinatoF), FittingCircle.Center);
                    coppie[i][0].SetContentAndIntensity(ImmagineThread);
                    // Ripeto l'operazione per il secondo elemento della coppia
                    ContornoOrdinatoF = CvInvoke.ConvexHull(coppie[i][1].Contour.ToArray(), false);
                    // Creo una VectorOfPointF per l'ApproxPolyDP
                    var ContornoOrdinatoF2 = new VectorOfPointF(ContornoOrdinatoF);
                    CvInvoke.ApproxPolyDP(ContornoOrdinatoF2, ContornoOrdinatoF2, .5, true);
                    FittingCircle = CvInvoke.MinEnclosingCircle(ContornoOrdinatoF2.ToArray());
                    ContornoOrdinatoF = Utils.GetPointsFInCircle(FittingCircle, 8);
                    coppie[i][1] = new MyCvBlob(new VectorOfPointF(ContornoOrdinatoF), FittingCircle.Center);
                    coppie[i][1].SetContentAndIntensity(ImmagineThread);
                }
                // Elaboro la porzione dell'immagine attorno a ciascuna coppia di glint
                var ImageRoi = new Rectangle(new Point(0, 0), LastROIRectangle.Size);
                var RoiWidth = 90;
                var RoiHWidth = RoiWidth >> 1;
                for (int i = 0; i < coppie.Count; i++)
                {
                    var actualPointsCoppia = Utils.GetMeanPoint(coppie[i][0].Centroid, coppie[i][1].Centroid, 1, 1);
                    var subRective = new Rectangle(Point.Round(actualPointsCoppia), new Size(RoiWidth, RoiWidth));
                    subRective.Offset(-RoiHWidth, -RoiHWidth / 10 * 15);
                    subRective.Intersect(ImageRoi);
                    var matToProcessImg = new Mat(ImmagineThread, subRective);
                    if (_actualCameraType != CameraFrameSource.LucidWithRefraction)
                    {
                        Utils.Sharpen(matToProcessImg.Clone(), matToProcessImg, 3, 3, 3, 3, 2);
                    }
                    var matWithBlob0 = new Mat(ImmagineThread.Clone(), subRective);
                    CvInvoke.Threshold(matWithBlob0, matWithBlob0, 100, 255, ThresholdType.BinaryInv);
                    Point maxLoc = Point.Empty; Point minLoc = Point.Empty;
                    double maxValBlob = 0, minValBlob = 0;
                    CvInvoke.MinMaxLoc(matToProcessImg, ref minValBlob, ref maxValBlob, ref minLoc, ref maxLoc, matWithBlob0);
                    var minThresh = (double)minValBlob * 1.2;
                    var maxToSet = minValBlob + 15;
                    CvInvoke.Threshold(matToProcessImg.Clone(), matToProcessImg, maxToSet, 0, ThresholdType.ToZero);
                }
                if (_enhanceContrast)
                    CvInvoke.EqualizeHist(ImmagineThread.Clone(), ImmagineThread);
            }
        }

        /// <summary>
        /// Restituisce la pupilla corrispondente a ciascuna coppia di glint.
        /// </summary>
        /// <param name="CoppiePupillaGlint"></param>
        /// <param name="ImmagineThread"></param>
        /// <param name="TH_PUPIL"></param>
        /// <param name="coppie"></param>
        /// <param name="ReturnGlint"></param>
        /// <param name="pupille"></param>
        /// <param name="ImmagineFiltrata"></param>
        private void _getPupilsDARK(PupilGlintClass[] CoppiePupillaGlint, Mat ImmagineThread, double TH_PUPIL, List<MyCvBlob[]> coppie,
                                                bool ReturnGlint, out MyCvBlob[] pupille, ref Image<Gray, byte> ImmagineFiltrata)
        {
            pupille = new MyCvBlob[coppie.Count];
            for (int i = 0; i < coppie.Count; i++)
            {
                var glint1 = coppie[i][0]; var glint2 = coppie[i][1];
                var searchArea = new Rectangle(new Point(0, 0), ImmagineThread.Size);
                var widthRatio = 6; var heightRatio = 5;
                int actualWidth = (widthRatio * (glint1.BoundingBox.Width + glint2.BoundingBox.Width) >> 1); int actualHeight = (heightRatio * (glint1.BoundingBox.Height + glint2.BoundingBox.Height) >> 1);
                actualHeight = actualHeight > 10 ? actualHeight : 10; actualWidth = actualWidth > 20 ? actualWidth : 20;
                int actualHeightOffset = -actualHeight - 2; // Ossia ho spostato la ROI verso l'alto di TOT pixel
                int actualWidthOffset = -actualWidth >> 1;
                Point roiCenterPupil = Point.Round(Utils.GetMeanPoint(glint1.Centroid, glint2.Centroid, 1, 1));
                var pupilSearchArea = new Rectangle(roiCenterPupil, new Size(actualWidth, actualHeight));
                pupilSearchArea.Offset(new Point(actualWidthOffset, actualHeightOffset));

                var widthRatioB = 3; var heightRatioB = 1;
                var widthB = (widthRatioB * (glint1.BoundingBox.Width + glint2.BoundingBox.Width) >> 1); var heightB = (heightRatioB * (glint1.BoundingBox.Height + glint2.BoundingBox.Height) >> 1);
                heightB = heightB > 5 ? heightB : 5; widthB = widthB > 0 ? widthB : 5;
                var heightOffsetB = 0; var widthOffsetB = -widthB >> 1;
                var centerB = roiCenterPupil;
                var glintsRoiGlint = new Rectangle(centerB, new Size(widthB, heightB));
                glintsRoiGlint.Offset(new Point(widthOffsetB, heightOffsetB));

                // Verifichiamo se l'area di ricerca della pupilla è contenuta nel bordo immagine, se no ritagliamo l'eccesso dell'area
                if (!searchArea.Contains(pupilSearchArea)) pupilSearchArea.Intersect(searchArea);

                if (pupilSearchArea.Width * pupilSearchArea.Height > 20 && searchArea.Contains(new Point(pupilSearchArea.Left, pupilSearchArea.Top)) && searchArea.Contains(new Point(pupilSearchArea.Right, pupilSearchArea.Bottom)) &&
                    searchArea.Contains(new Point(glintsRoiGlint.Left, glintsRoiGlint.Top)) && searchArea.Contains(new Point(glintsRoiGlint.Right, glintsRoiGlint.Bottom)))
                {
                    var matImageToProcess = new Mat(ImmagineThread.Clone(), pupilSearchArea);
                    double distance = Utils.Distance(glint1.Centroid, glint2.Centroid);
                    PointF glintsCenter = Utils.GetMeanPoint(glint1.Centroid, glint2.Centroid, 1, 1);
                    CvInvoke.Threshold(matImageToProcess.Clone(), matImageToProcess, ActualDeltaMinThreshold, 255, ThresholdType.BinaryInv);
                    var contoursVectorPupil = new VectorOfVectorOfPoint();
                    Point[][] contoursArrayPupil = null;
                    try
                    {
                        CvInvoke.FindContours(matImageToProcess.Clone(), contoursVectorPupil, null, RetrType.List, ChainApproxMethod.ChainApproxNone);
                        contoursArrayPupil = contoursVectorPupil.ToArrayOfArray()
                                             .OrderByDescending(p => CvInvoke.ContourArea(new VectorOfPoint(p), false))
                                             .ThenBy(p => CvInvoke.Moments(new VectorOfPoint(p), false).GravityCenter.Y).ToArray();
                    }
                    catch { }
                    PointF pupilCenter = PointF.Empty;
                    if (contoursArrayPupil != null && contoursArrayPupil.Length != 0)
                    {
                        var gravityCenter = CvInvoke.Moments(new VectorOfPoint(contoursArrayPupil[0]), false).GravityCenter;
                        // Il contorno è accettato solo se il suo centroide è sufficientemente sopra le glint
                        if (glintsCenter.Y - gravityCenter.Y > distance / 2d)
                        {
                            pupilCenter = new PointF((float)gravityCenter.X + pupilSearchArea.Location.X, (float)gravityCenter.Y + pupilSearchArea.Location.Y);
                        }
                    }
                    else
                    {
                        pupilCenter = new PointF(pupilSearchArea.Location.X + pupilSearchArea.Width / 2, (float)(pupilSearchArea.Location.Y + pupilSearchArea.Height / 2));
                    }
                    // Calcolo un secondo punto di partenza per la ricerca della pupilla
                    PointF meanDistanceDivPoints = Utils.GetMeanPoint(glint1.Centroid, glint2.Centroid, 1, 1);
                    float deltaY = pupilCenter.IsEmpty ? 10f : meanDistanceDivPoints.Y - pupilCenter.Y;
                    float deltaX = pupilCenter.IsEmpty ? 10f : meanDistanceDivPoints.X - pupilCenter.X;
                    // y = mx + q ==> m = (y_2 - y_1) / (x_2 - x_1)
                    float aAngularCoefficient = deltaY / (deltaX != 0f ? deltaX : 1f);
                    float YDistancePupilGlintsFloat = deltaY < (glint2.Centroid.X - glint1.Centroid.X) / 2f ? (float)distance : 3f;
                    float XDistancePupilGlintsFloat = (deltaY + aAngularCoefficient * meanDistanceDivPoints.X) / aAngularCoefficient;
                    PointF distanceDivPoints = new PointF(XDistancePupilGlintsFloat, meanDistanceDivPoints.Y + YDistancePupilGlintsFloat);

                    // Ricerca dell'intervallo di luminosità della pupilla
                    double maxPupil = -1;
                    double minPupil = -1;
                    int delta = 20;
                    var rectImmagineThread = new Rectangle(new Point(0, 0), ImmagineThread.Size);
                    for (int trial = 0; trial <= 4; trial++)
                    {
                        _getMinMaxForPupilDetection(ImmagineThread, ImmagineFiltrata, ref maxPupil, ref minPupil, delta, ref rectImmagineThread, coppie[i], trial);
                    }
                    maxPupil = maxPupil != -1 ? maxPupil * 0.5 : minPupil + (delta >> 1);
                    PointF[] pupilContour = null;
                    Point[] seedPoints = new Point[] { Point.Round(pupilCenter) };
                    double thresholdOffset = 5;
                    double[] minValues = new double[] { minPupil };
                    double[] maxValues = new double[] { maxPupil - thresholdOffset };
                    if (rectImmagineThread.Contains(Point.Round(distanceDivPoints)))
                    {
                        seedPoints = new Point[] { Point.Round(pupilCenter), Point.Round(distanceDivPoints) };
                        minValues = new double[] { minPupil, minPupil };
                        maxValues = new double[] { maxPupil - thresholdOffset, maxPupil - thresholdOffset };
                    }
                    var pupil = PupilFinder.FindPupilDark(seedPoints, ImmagineThread, glint1, glint2, minValues, maxValues, out pupilContour, 30);
                    if (pupil != null)
                    {
                        pupille[i] = pupil;
                        CoppiePupillaGlint[i] = new PupilGlintClass()
                        {
                            GlintBlob1 = glint1,
                            GlintBlob2 = glint2,
                            PupilBlob = pupil,
                            PupilDiameter = (int)(CvInvoke.ArcLength(pupil.Contour, true) / Math.PI),
                            PupilContour = pupil.Contour
                        };
                    }
                    else
                    {
                        pupille[i] = null;
                        CoppiePupillaGlint[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Campiona la luminosità attorno alla coppia di glint (su una linea sopra le glint al trial 0, su una circonferenza
        /// spostata verticalmente in funzione del trial negli altri casi) e aggiorna gli estremi dell'intervallo di luminosità della pupilla.
        /// Delta è il salto minimo di luminosità che individua un estremo dell'intervallo.
        /// </summary>
        /// <param name="ImmagineThread"></param>
        /// <param name="ImmagineFiltrata"></param>
        /// <param name="MaxPupil"></param>
        /// <param name="MinPupil"></param>
        /// <param name="Delta"></param>
        /// <param name="rectImmagineThread"></param>
        /// <param name="coppia"></param>
        /// <param name="trials"></param>
        private unsafe void _getMinMaxForPupilDetection(Mat ImmagineThread, Image<Gray, byte> ImmagineFiltrata, ref double MaxPupil, ref double MinPupil, int Delta, ref Rectangle rectImmagineThread, MyCvBlob[] coppia, int trials)
        {
            PointF center = Utils.GetMeanPoint(coppia[0].Centroid, coppia[1].Centroid, 1, 1);
            double glintsDistance = Utils.Distance(coppia[0].Centroid, coppia[1].Centroid);
            float radius = (float)glintsDistance * 3f;
            int deltaY = 0;
            if (trials == 2) deltaY = (int)(radius / 2f);
            else if (trials == 3) deltaY = (int)(radius / 3f);
            else if (trials == 4) deltaY = -(int)(radius / 5f);
            center = PointF.Add(center, new Size(0, deltaY));
            Point[] points = null;
            if (trials > 0)
            {
                points = Utils.GetPointsInCircle(new CircleF(center, radius), 20);
            }
            else
            {
                // Campiono una linea orizzontale sopra le glint
                points = new Point[25];
                int lineWidth = (int)(radius * 2.5);
                int step = lineWidth / points.Length;
                int y = (int)(center.Y - glintsDistance * 0.75);
                int index = 0;
                for (int x = -points.Length >> 1; x < points.Length >> 1; x++)
                {
                    points[index] = new Point((int)center.X + step * x, y);
                    index++;
                }
            }
            var values = new List<double>();
            int intMin = -4;
            medianFilter = OnlineFilter.CreateDenoise(7);
            double minLuminance = double.PositiveInfinity; int indexOfMin = -1;
            for (int i = 0; i < points.Length; i++)
            {
                if (rectImmagineThread.Contains(points[i]))
                {
                    byte verifyVal = ActualFrameInfo.FramePointer[points[i].Y * ImmagineThread.Width + points[i].X];
                    if (verifyVal < 200) // Evita che riflessi alterino la ricerca
                    {
                        values.Add(verifyVal);
                        if (verifyVal < minLuminance) { minLuminance = verifyVal; indexOfMin = values.Count; }
                    }
                }
            }
            if (values.Count > 0)
            {
                values = medianFilter.ProcessSamples(values.ToArray()).ToList();
                eyeValuesList = new MyCircularList<double>(values);
                eyeValuesList.ApplyOffset(intMin);
                var index4 = indexOfMin; var index5 = indexOfMin;
                int deltaDyn = 0;
                while (eyeValuesList[indexOfMin + deltaDyn + 1] - eyeValuesList[indexOfMin + deltaDyn] < Delta)
                {
                    deltaDyn++;
                    if (deltaDyn > values.Count / 2) { deltaDyn = 0; break; }
                }
                index5 = indexOfMin + deltaDyn + 1;
                deltaDyn = 0;
                while (eyeValuesList[indexOfMin - deltaDyn - 1] - eyeValuesList[indexOfMin - deltaDyn] < Delta)
                {
                    deltaDyn++;
                    if (deltaDyn > values.Count / 2) { deltaDyn = 0; break; }
                }
                index4 = indexOfMin - deltaDyn - 1;
                if (!(Math.Abs(index4 - index5) < 3))
                {
                    var maxCandidate = eyeValuesList[index4] < eyeValuesList[index5] ? eyeValuesList[index4] : eyeValuesList[index5];
                    if (MaxPupil == -1) MaxPupil = maxCandidate;
                    else if (maxCandidate < MaxPupil) MaxPupil = maxCandidate;
                    if (MinPupil == -1) MinPupil = minLuminance;
                    else if (minLuminance < MinPupil) MinPupil = minLuminance;
                }
            }
        }

        private unsafe void _getGlintBRIGHT(ref Mat ImmagineThread, out List<MyCvBlob> glintConSeed, out MyCvBlob[] resultingImgBlobsBLOB, out Parameters PupilGlintParameters, ref Image<Gray, byte> ImmagineFiltrata, out bool returnOnMain)
        {
            PupilGlintParameters = null;
            glintConSeed = null;
            resultingImgBlobsBLOB = new MyCvBlob[0];
            returnOnMain = false;
            var TH_BRIGHT = 200d;
            CvInvoke.Threshold(ImmagineThread, ImmagineFiltrata, 250, ColoreBianco.Intensity, ThresholdType.Binary);
            CvInvoke.GaussianBlur(ImmagineFiltrata, ImmagineFiltrata, new Size(3, 3), 2, 0, BorderType.Default);
            CvInvoke.Threshold(ImmagineThread, ImmagineFiltrata, 230, ColoreBianco.Intensity, ThresholdType.Binary);

            try // Perchè se non trova nessun punto FindContours() lancia un'eccezione (ad esempio se la soglia è più alta della luminosità dell'ambiente)
            {
                contoursVector = new VectorOfVectorOfPoint();
                CvInvoke.FindContours(ImmagineFiltrata.Clone(), contoursVector, null, RetrType.Ccomp, ChainApproxMethod.ChainApproxNone, LocationRelative);
                contoursArray = contoursVector.ToArrayOfArray();
                resultingImgBlobs = new VectorOfPointF[contoursArray.Length];
            }
            catch (Exception)
            {
                contoursArray = new Point[0][];
                resultingImgBlobs = new VectorOfPointF[0];
            }
            int contoursArrayFoundNumber = -1;
            Parallel.ForEach(contoursArray, pointVectorContour =>
            {
                var CircleMatchContourF = new VectorOfPointF(Array.ConvertAll(pointVectorContour, (p) =>
                {
                    return new PointF(p.X, p.Y);
                }));
                VectorOfPointF tempPointVectorContourF = new VectorOfPointF();
                int len = pointVectorContour.Length;
                // Gli si passa l'array di coordinate PointF dei blobs e si verificano area e forma circolare
                var Area = CvInvoke.ContourArea(CircleMatchContourF);
                CvInvoke.ConvexHull(CircleMatchContourF, tempPointVectorContourF, clockwise: false, returnPoints: true);
                var match = CvInvoke.MatchShapes(tempPointVectorContourF, Utils.CircleShape, ContoursMatchType.I1, 0);
                if (Area >= 2 && match < .2)
                {
                    lock (resultingImgBlobs)
                    {
                        contoursArrayFoundNumber++;
                        resultingImgBlobs[contoursArrayFoundNumber] = CircleMatchContourF;
                    }
                }
            });
            contoursVector.Dispose();

            // Il presente controllo logico serve a capire se le glint presenti in immagine sono nessuna o più di 10: in tal caso
            // la SOGLIA è troppo alta o troppo bassa e il metodo segnala di tornare al thread chiamante
            if (contoursArrayFoundNumber + 1 < 1 || contoursArrayFoundNumber > 10)
            {
                returnOnMain = true;
            }
            resultingImgBlobs = resultingImgBlobs
                .Take(contoursArrayFoundNumber + 1).OrderBy(b => CvInvoke.Moments(b).GravityCenter.Y)
                .ThenBy(b => CvInvoke.Moments(b).GravityCenter.X).ToArray();
            resultingImgBlobsBLOB = Array.ConvertAll(resultingImgBlobs, (v) =>
            {
                // Ottengo il convexhull dei punti del contorno
                var ContornoOrdinatoF = CvInvoke.ConvexHull(v.ToArray(), false);
                // Creo una VectorOfPointF per l'ApproxPolyDP
                var ContornoOrdinatoFF = new VectorOfPointF(ContornoOrdinatoF);
                // Setto un errore massimo e ottengo un vettore semplificato
                CvInvoke.ApproxPolyDP(ContornoOrdinatoFF, ContornoOrdinatoFF, .5, true);
                // Fitto un cerchio ai punti del contorno per ottenere il cerchio che lo contiene
                var FittingCircle = new CircleF();
                FittingCircle = CvInvoke.MinEnclosingCircle(ContornoOrdinatoFF.ToArray());
                ContornoOrdinatoF = Utils.GetPointsFInCircle(FittingCircle, 8);
                var blob = new MyCvBlob(new VectorOfPointF(ContornoOrdinatoF), FittingCircle.Center);
                return blob;
            });
            for (int i = 0; i < resultingImgBlobsBLOB.Length; i++)
            {
                resultingImgBlobsBLOB[i].SetContentAndIntensity(ImmagineThread);
                if (resultingImgBlobsBLOB[i].MaxIntensity < TH_BRIGHT) resultingImgBlobsBLOB[i] = null;
            }
            resultingImgBlobsBLOB = resultingImgBlobsBLOB.Where(b => b != null).ToArray();

            if (resultingImgBlobsBLOB.Length > 3)
            {
                List<int> indexToKeep = new List<int>();
                double distanceFromBorder = ImmagineFiltrata.Width / 4;
                for (int i = 1; i < resultingImgBlobsBLOB.Length - 1; i++)
                {
                    if (Utils.Distance(resultingImgBlobsBLOB[i - 1].Centroid, resultingImgBlobsBLOB[i].Centroid) > distanceFromBorder && Utils.Distance(resultingImgBlobsBLOB[i].Centroid, resultingImgBlobsBLOB[i + 1].Centroid) > distanceFromBorder)
                    {
                        indexToKeep.Add(i);
                    }
                }
                resultingImgBlobsBLOB = resultingImgBlobsBLOB.Where((b, i) => indexToKeep.Contains(i)).ToArray();
            }

            var ImageRoi = new Rectangle(new Point(0, 0), LastROIRectangle.Size);
            var RoiWidth = 90;
            var RoiHWidth = RoiWidth >> 1;
            for (int i = 0; i < resultingImgBlobsBLOB.Length; i++)
            {
                var actualPointsCoppia = resultingImgBlobsBLOB[i].Centroid;
                var subRective = new Rectangle(Point.Round(actualPointsCoppia), new Size(RoiWidth, RoiWidth));
                subRective.Offset(-RoiHWidth, -RoiHWidth / 10 * 15);
                subRective.Intersect(ImageRoi);
                var matToProcessImg = new Mat(ImmagineThread, subRective);
                CvInvoke.EqualizeHist(matToProcessImg.Clone(), matToProcessImg);
                CvInvoke.BilateralFilter(matToProcessImg.Clone(), matToProcessImg, 5, 10, 10);
            }
        }

        private unsafe void _getPupilsBRIGHT(out PupilGlintClass[] CoppiePupillaGlint, Mat ImmagineThread, MyCvBlob[] resultingImgBlobsBLOB, bool ReturnGlint, out MyCvBlob[] pupille, ref Image<Gray, byte> ImmagineFiltrata)
        {
            pupille = new MyCvBlob[resultingImgBlobsBLOB.Length]; CoppiePupillaGlint = new PupilGlintClass[resultingImgBlobsBLOB.Length > 2 ? resultingImgBlobsBLOB.Length : 2];
            double maxVal = 0; double minVal = 0; double[] valuesArray = new double[resultingImgBlobsBLOB.Length];
            for (int i = 0; i < resultingImgBlobsBLOB.Length; i++)
            {
                var blob = resultingImgBlobsBLOB[i];
                blob.Contour = _findBestContour(blob, out var circle, false, 8);
                blob.BoundingBox = CvInvoke.BoundingRectangle(blob.Contour);
                var point = PointF.Empty;
                var widthRatio = 4; var heightRatio = 5;
                var minimums = 20;
                var actualWidth = widthRatio * blob.BoundingBox.Width; var actualHeight = heightRatio * blob.BoundingBox.Height;
                actualHeight = actualHeight > minimums ? actualHeight : minimums; actualWidth = actualWidth > minimums ? actualWidth : minimums;
                var actualHeightOffset = -actualHeight / 4 * 3 - 10; var actualWidthOffset = -actualWidth / 2;
                Point roiCenterPupil = Point.Round(blob.Centroid);
                var roiGlintSearchArea = new Rectangle(roiCenterPupil, new Size(actualWidth, actualHeight));
                roiGlintSearchArea.Offset(new Point(actualWidthOffset, actualHeightOffset));
                var searchArea = new Rectangle() { Size = ImmagineThread.Size };
                if (roiGlintSearchArea.IntersectsWith(searchArea))
                {
                    roiGlintSearchArea.Intersect(searchArea);
                    var matToProcessThread = new Mat(ImmagineThread.Clone(), roiGlintSearchArea);
                    var imageWithBlob = new Mat(ImmagineThread.Clone(), roiGlintSearchArea);
                    var roiGlintAreaRestrictedDilate = blob.BoundingBox;
                    roiGlintAreaRestrictedDilate.Inflate(2, 2);
                    roiGlintAreaRestrictedDilate.Offset(-1, -1);
                    var buf = matToProcessThread.GetData(); var bufx = new List<int>();

                    // Rimozione dei pixel saturi dall'area di ricerca...
                    byte* pointerToMat = (byte*)matToProcessThread.DataPointer.ToPointer();
                    for (int row = 0; row < roiGlintSearchArea.Height; row++)
                    {
                        for (int col = 0; col < roiGlintSearchArea.Width; col++)
                        {
                            var value = pointerToMat[row * matToProcessThread.Step + col];
                            if (value > 240)
                            {
                                buf[row * roiGlintSearchArea.Width + col] = 0;
                            }
                        }
                    }

                    matToProcessThread.SetTo(buf);
                    CvInvoke.Threshold(imageWithBlob.Clone(), imageWithBlob, 150, 255, ThresholdType.Binary);
                    var contoursVectorPupil = new VectorOfVectorOfPoint();
                    Point[][] contoursArrayPupil = null;
                    try
                    {
                        CvInvoke.FindContours(imageWithBlob.Clone(), contoursVectorPupil, null, RetrType.List, ChainApproxMethod.ChainApproxNone);
                        contoursArrayPupil = contoursVectorPupil.ToArrayOfArray()
                                             .OrderByDescending(p => CvInvoke.ContourArea(new VectorOfPoint(p), false))
                                             .ThenBy(p => CvInvoke.Moments(new VectorOfPoint(p), false).GravityCenter.Y).ToArray();
                    }
                    catch { }
                    if (contoursArrayPupil != null && contoursArrayPupil.Length != 0)
                    {
                        var gravityCenter = CvInvoke.Moments(new VectorOfPoint(contoursArrayPupil[0]), false).GravityCenter;
                        point = new PointF((float)gravityCenter.X + roiGlintSearchArea.Location.X, (float)gravityCenter.Y + roiGlintSearchArea.Location.Y);
                    }
                    else
                    {
                        point = new PointF(roiGlintSearchArea.Location.X + roiGlintSearchArea.Width / 2, (float)(roiGlintSearchArea.Location.Y + roiGlintSearchArea.Height / 2));
                    }
                    matToProcessThread.MinMax(out double[] minVall, out double[] maxVall, out Point[] minLocc, out Point[] maxLocc);
                    minVal = minVall[0];
                    maxVal = maxVall[0];
                }
                var seedPoint = Point.Round(point);
                if (roiGlintSearchArea.Contains(seedPoint))
                {
                    PointF[] pupilContour = null;
                    valuesArray[i] = 0;
                    var pupil = PupilFinder.FindPupilBright(seedPoint, ImmagineThread.Clone(), blob, minVal, maxVal, out pupilContour, out valuesArray[i], 30);
                    if (pupil != null)
                    {
                        var diameter = (int)(CvInvoke.ArcLength(pupil.Contour, true) / Math.PI);
                        pupil.SetContentAndIntensity(ImmagineThread.Clone());
                        pupille[i] = pupil;
                        CoppiePupillaGlint[i] = new PupilGlintClass()
                        {
                            Type = TechnologyType.BRIGHT,
                            PupilBlob = pupil,
                            GlintBlob1 = blob,
                            PupilDiameter = diameter,
                            GlintBlob2 = null,
                            PupilContour = pupil.Contour
                        };
                        CoppiePupillaGlint[i].Goodness = valuesArray[i];
                    }
                    else
                    {
                        pupille[i] = null;
                        CoppiePupillaGlint[i] = null;
                    }
                }
            }
            if (DEFINITIVE)
            {
                var _maxGoodness = 0.025;
                if (CoppiePupillaGlint.Where(c => c != null && c.Goodness < _maxGoodness).Count() > 2) CoppiePupillaGlint = CoppiePupillaGlint.Where(c => c != null && c.Goodness < _maxGoodness).OrderBy(c => c.Goodness).Take(2).ToArray();
                else
                {
                    CoppiePupillaGlint = CoppiePupillaGlint.Where(c => c != null && c.Goodness < _maxGoodness).OrderBy(c => c.Goodness).ToArray();
                    if (CoppiePupillaGlint.Length < 2) Array.Resize(ref CoppiePupillaGlint, 2);
                }
            }
            else CoppiePupillaGlint = CoppiePupillaGlint.Take(2).ToArray();
        }

        private Compilazione _compilazioneAttuale
        {
            get
            {
                #if DEBUG
                return Compilazione.Debug;
                #else
                return Compilazione.Release;
                #endif
            }
        }

        internal enum Compilazione
        {
            Debug,
            Stage,
            Release
        }

        private ImageFeaturesClass _returnNull(out Parameters PupilGlintParametri)
        {
            PupilGlintParametri = new Parameters()
            {
                LeftEye = null,
                RightEye = null,
                Distance = 0
            };
            FramesNoEyes++; _totalFrames++;
            return new ImageFeaturesClass()
            {
                PupilGlints = null,
                FrameNumber = _totalFrames,
                Timestamp = DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds,
                TotalMilliseconds = 0,
                ExternalData = 0,
                RectangleROI = Rectangle.Empty
            };
        }

        private Parameters _imageFeaturesToParametri(ImageFeaturesClass In, TechnologyType Technology = TechnologyType.DARK)
        {
            var _return = new Parameters();
            _return.LeftEye = null; _return.RightEye = null;
            var g = In.PupilGlints.Where(p => p != null).ToArray();
            if (g.Length == 0) return _return;
            _return.Distance = (int)In.Distance;
            var PupilsAvaible = g.Where(p => p.EyeSide == EyeType.Left || p.EyeSide == EyeType.None).ToArray();
            var Q = PupilsAvaible.Length != 0 ? PupilsAvaible[0] : null;
            PupilsAvaible = g.Where(p => p.EyeSide == EyeType.Right).ToArray();
            var R = PupilsAvaible.Length != 0 ? PupilsAvaible[0] : null;
            _return.Type = Technology == TechnologyType.DARK ? ParametersTechnologyType.DARK : ParametersTechnologyType.BRIGHT;
            if (Q != null) _return.LeftEye = new Eye()
            {
                Glint0 = new Glint() { Coordinates = Q.GlintBlob1.Centroid, Area = Q.GlintBlob1.Area, Diameter = Q.GlintBlob1.BoundingBox.Width },
                Glint1 = Technology == TechnologyType.DARK ? new Glint() { Coordinates = Q.GlintBlob2.Centroid, Area = Q.GlintBlob2.Area, Diameter = Q.GlintBlob2.BoundingBox.Width } : null,
                Pupil = new Pupil() { Coordinates = Q.PupilBlob.Centroid, Area = Q.PupilBlob.Area, Diameter = Q.PupilDiameter },
                IsMoving = Q.IsMoving
            };
            if (R != null) _return.RightEye = new Eye()
            {
                Glint0 = new Glint() { Coordinates = R.GlintBlob1.Centroid, Area = R.GlintBlob1.Area, Diameter = R.GlintBlob1.BoundingBox.Width },
                Glint1 = Technology == TechnologyType.DARK ? new Glint() { Coordinates = R.GlintBlob2.Centroid, Area = R.GlintBlob2.Area, Diameter = R.GlintBlob2.BoundingBox.Width } : null,
                Pupil = new Pupil() { Coordinates = R.PupilBlob.Centroid, Area = R.PupilBlob.Area, Diameter = R.PupilDiameter },
                IsMoving = R.IsMoving
            };
            return _return;
        }

        private void _setParallelForOptions()
        {
            OpzioniParallelFor = new ParallelOptions();
            OpzioniParallelFor.MaxDegreeOfParallelism = (NumeroCPU < 6 || !_parallelComputation) ? 1 : NumeroCPU - 2;
        }

        private VectorOfPointF _findBestContour(MyCvBlob blob, out CircleF Circle, bool IsPupil = true, int NPuntiContorno = 25)
        {
            var c = blob.Contour;
            Circle = new CircleF();
            if (blob.Contour.Size > 4)
            {
                ContornoOrdinatoFConvex = CvInvoke.ConvexHull(blob.Contour.ToArray(), true);
                FitCircleClass.FindFitCircleF(ContornoOrdinatoFConvex, out Circle);
                FittingPointCollection = Utils.GetPointsFInCircle(Circle, NPuntiContorno);
                c = new VectorOfPointF(FittingPointCollection);
            }
            return c;
        }

        private void WriteOnConsole(string Testo)
        {
            if (_compilazioneAttuale == Compilazione.Debug) Console.WriteLine(Testo);
        }

        private static PointF[] ContornoOrdinatoFConvex;
        private static PointF[] FittingPointCollection;

        #endregion

        #region IDisposable Support

        void IDisposable.Dispose() { }

        #endregion

    #endregion
}
}
