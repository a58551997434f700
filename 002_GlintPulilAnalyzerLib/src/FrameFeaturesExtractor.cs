/*
 * Extracts glint and pupil features from eye-tracker camera frames. GetFrameFeatures is the entry
 * point. First, _getSubrectImage decides whether the camera ROI must be set, moved or reset
 * through callbacks. Then the frame is copied, cropped to its ROI and mirrored, and either the
 * DARK path (_getGlintCouplesDARK then _getPupilsDARK) or the BRIGHT path (_getGlintBRIGHT then
 * _getPupilsBRIGHT) finds glints and pupils. The results get left/right sides from remembered eye
 * positions, a smoothed distance comes from the glint spacing, and everything is packed into an
 * ImageFeaturesClass and a Parameters object. Most image buffers and intermediate results are
 * static fields shared by every instance, and the static _isBusy flag turns away a frame that
 * arrives while another is being processed.
 */
using CameraAcquisitionLib;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using MathNet.Filtering;
using StrutturaDatiEyeTracker;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Filtering.Median;
using Emgu.Util;
using System.Runtime.InteropServices;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Instances keep the per-eye tracking state, while image buffers, contour scratch and the busy
    /// flag are static and shared.
    /// </summary>
    public class FrameFeaturesExtractor : IDisposable
    {
        #region COSTANTI/VARIABILI

        private const float MaxTimeNoEyes = 1.500f; //[s], timeout fino alla quale i dati degli ultimi occhi rimangono validi

        /// <summary>
        /// Threshold for the BinaryInv step in _getPupilsDARK: only pixels at 0 or 1 turn white
        /// there, such as the ones the DARK reduction step has forced to 0 around each glint pair.
        /// </summary>
        private double ActualDeltaMinThreshold = 1;
        /// <summary>
        /// Selects the Goodness-based filtering at the end of _getPupilsBRIGHT; with false, the
        /// first two entries are kept as they are.
        /// </summary>
        private static bool DEFINITIVE = true;

        /// <summary>
        /// Requested width of the UI image returned with each frame; a zero width or height is
        /// replaced by the processed image size on first use. Only downscaling is applied.
        /// </summary>
        public Size RequestedImageUIRes { get; set; }

        /// <summary>
        /// Number of frames a pending ROI move waits; delayMoveRoi counts down from it and is reset
        /// after each move or ROI set.
        /// </summary>
        private static int maxDelayMoveRoi = 5;
        private int delayMoveRoi = maxDelayMoveRoi;

        /// <summary>
        /// Shared by all instances and rebuilt by each GetMinMaxForPupilDetection call from the
        /// median-filtered samples.
        /// </summary>
        private static MyCircularList<double> eyeValuesList;
        /// <summary>
        /// Recreated with order 7 on every GetMinMaxForPupilDetection call, so no filter state
        /// carries between calls.
        /// </summary>
        private static OnlineFilter medianFilter;

        #region METODI PER TRACKING OCCHI DECENTRATI

        /// <summary>
        /// Haar cascade settings used by DetectMultiScale in the DARK path: minimum neighbours 0,
        /// scale step 1.15 and minimum window 100×100 pixels.
        /// </summary>
        private int minNeigh = 0;
        /// <summary>
        /// Counts DARK frames to schedule the eye detector every detectionInterval frames; it is
        /// wrapped to 0 near int.MaxValue to stay positive.
        /// </summary>
        private int frameCounter = 0;
        /// <summary>
        /// Scale of the reduced copy in the DARK glint mask: a 1280×300 frame becomes 192×45
        /// pixels.
        /// </summary>
        static float kReducer = 0.15f;
        private int dilatationK = 1;
        private double scale = 1.15f;
        private Size minSize = new Size(100, 100);

        #endregion

        #region FILTRAGGIO IMMAGINE

        private const int detectionInterval = 5; // Run detection every N frames
        /// <summary>
        /// Last combined eye mask. Frames between detections reuse it, so the cascade runs only
        /// every detectionInterval frames.
        /// </summary>
        private Mat lastComputedMask;

        /// <summary>
        /// Static working buffers for the DARK glint mask, allocated on the first DARK frame with
        /// that frame's size and kept for later frames and instances.
        /// </summary>
        static UMat imageGaussian = null;
        static UMat imageGaussianReduced = null;
        /// <summary>
        /// Allocation flags for the two static UMat buffers.
        /// </summary>
        UMat.Usage MemoryGPUUsage = UMat.Usage.AllocateHostMemory | UMat.Usage.AllocateSharedMemory;

        /// <summary>
        /// Created lazily from eyeCascadePath on the first DARK frame.
        /// </summary>
        private CascadeClassifier eyeDetector;
        /// <summary>
        /// Pupil blobs of the last frame. They are index-aligned with coppie in the DARK path and
        /// with the glint array in the BRIGHT path.
        /// </summary>
        public static MyCvBlob[] pupille;

        #endregion

        #region BLOB LIST

        #region DARK PROCEDURE
        /// <summary>
        /// Contour-search scratch shared by the DARK and BRIGHT glint methods; because these are
        /// static, any instance overwrites them on every frame.
        /// </summary>
        static VectorOfVectorOfPoint contoursVector = new VectorOfVectorOfPoint();
        static System.Drawing.Point[][] contoursArray;
        static VectorOfPointF[] resultingImgBlobs = null;
        static System.Drawing.Point LocationRelative = new System.Drawing.Point(0, 0);

        /// <summary>
        /// Written as an out argument by _getGlintCouplesDARK, which sets it to 0.
        /// </summary>
        private static double TH_PUPIL = 0;
        /// <summary>
        /// ImmagineThread holds the ROI-cropped, mirrored grey frame that every analysis step reads
        /// and some steps change in place. ImmagineFiltrata receives binary intermediate images.
        /// ImageUI is the copy on which result crosses are drawn.
        /// </summary>
        static Mat ImmagineThread = null;
        static Image<Gray, byte> ImmagineFiltrata = null;
        static Image<Gray, byte> ImageUI = null;

        /// <summary>
        /// Glint pairs from the last DARK frame, each a two-element array in the order the blobs
        /// were sorted (by Y, then X).
        /// </summary>
        static List<MyCvBlob[]> coppie;
        /// <summary>
        /// Set to null by _getGlintBRIGHT.
        /// </summary>
        private static List<MyCvBlob> glintConSeed;

        /// <summary>
        /// Per-eye results of the current frame; GetFrameFeatures replaces it with a new
        /// two-element array at the start of each frame.
        /// </summary>
        static PupilGlintClass[] CoppiePupillaGlint = new PupilGlintClass[2];
        #endregion

        #region BRIGHT PROCEDURE

        /// <summary>
        /// Single glint blobs found by _getGlintBRIGHT and passed to _getPupilsBRIGHT.
        /// </summary>
        private static MyCvBlob[] resultingImgBlobsBLOB;

        #endregion

        /// <summary>
        /// Size of the last frame taken in by GetFrameFeatures.
        /// </summary>
        private static Size _actualFrameSize = new Size();
        /// <summary>
        /// UscitaFeatures is the last result built. CoppiePupilGlintCopy holds the non-null pairs
        /// of the frame after side assignment, padded to two slots when one eye is placed.
        /// </summary>
        private static ImageFeaturesClass UscitaFeatures = null;
        private static PupilGlintClass[] CoppiePupilGlintCopy = null;
        /// <summary>
        /// CPU count read at construction; UseOpenCL is copied into CvInvoke.UseOpenCL at the start
        /// of each frame.
        /// </summary>
        private int NumeroCPU;
        private bool UseOpenCL;

        #endregion

        #region GLINT

        /// <summary>
        /// Scratch for _findBestContour: the convex hull of a blob and the points sampled on its
        /// fitted circle.
        /// </summary>
        private static PointF[] ContornoOrdinatoFConvex;
        private static PointF[] FittingPointCollection;

        #region COPPIA GLINT/PUPILLA

        /// <summary>
        /// Rebuilt by _setParallelForOptions whenever ParallelComputation changes.
        /// </summary>
        private ParallelOptions OpzioniParallelFor;
        /// <summary>
        /// Static, so one busy flag spans every instance: while any instance is processing a frame,
        /// GetFrameFeatures on any instance returns the empty result.
        /// </summary>
        private static bool _isBusy = false;
        #endregion

        #endregion

        #region EYES VARIABLES

        private const int N_NearGlintMAX = 3;
        private const int N_CoppiePupillaGlintMAX = 2;
        private const double FattoreDiRiduzione = 0.5;

        /// <summary>
        /// Circle of radius 30 sampled with ThresholdPupil points and installed as
        /// Utils.CircleShape and Utils.EllipseShape; the roundness tests with MatchShapes compare
        /// against it.
        /// </summary>
        private VectorOfPointF CircleMatchContour;

        #region NUOVA GESTIONE ROI

        /// <summary>
        /// Last accepted pair per side; the side that is not seen is set to null when only one eye
        /// is placed.
        /// </summary>
        private PupilGlintClass LastLeftGlintPupil;
        private PupilGlintClass LastRightGlintPupil;

        #endregion

        Point LastCentroDiMassaViso = Point.Empty;
        /// <summary>
        /// Camera source of the current frame; the DARK reduction step skips sharpening for
        /// CameraFrameSource.GenericLight.
        /// </summary>
        private CameraFrameSource _actualCameraType;

        # region VARIABILI FILTERING
        /// <summary>
        /// MaxFramesNoEyes is recomputed from FPS as FPS × MaxTimeNoEyes. FramesNoEyes counts
        /// frames without eyes, including early exits through _returnNull. Once it exceeds the
        /// limit, remembered eye positions and the distance filter are reset.
        /// </summary>
        private long MaxFramesNoEyes = 36;
        private long FramesNoEyes = 0;
        /// <summary>
        /// Last positive eye distance. On frames where no distance is measured it is fed to
        /// DistanceFilter, so the output holds steady.
        /// </summary>
        float LastDistance;

        /// <summary>
        /// Aperture of the median blur in the DARK glint mask.
        /// </summary>
        private const int MEDIAN_FILTER = 3;
        private const int MEDIAN_FILTER_GLINT = 3;
        /// <summary>
        /// Denoise filter of order 10 over eye distance. It is recreated, dropping its history,
        /// when eyes are lost for too long.
        /// </summary>
        OnlineFilter DistanceFilter;
        /// <summary>
        /// ROI of the previous frame. Its width sets the side-matching radius, and its size bounds
        /// the 90-pixel reduction boxes.
        /// </summary>
        Rectangle LastROIRectangle = Rectangle.Empty;
        /// <summary>
        /// AreaGlintMaxStandard (30) serves as a pixel distance limit between two pupils in
        /// GetFrameFeatures and as the percentage of width and height that ReduceRectangle keeps
        /// for eye detections.
        /// </summary>
        const double AreaGlintMinStandard = 8;
        const double AreaGlintMaxStandard = 30;
        #endregion

        /// <summary>
        /// Which eyes were found in the previous frame; this drives ROI tracking in
        /// _getSubrectImage.
        /// </summary>
        EyeType LastEyeType = EyeType.None;

        /// <summary>
        /// Last pupil centroids per side; PointF.Empty means unknown.
        /// </summary>
        PointF LastLeftEye = PointF.Empty;
        PointF LastRightEye = PointF.Empty;


        /// <summary>
        /// Restarts eye distance smoothing with a fresh order-10 denoise filter and no remembered
        /// distance.
        /// </summary>
        private void _initFilterDistanceVariables()
        {
            DistanceFilter = OnlineFilter.CreateDenoise(10);
            LastDistance = 0;
        }

        /// <summary>
        /// The cascade file is loaded from the application's base directory.
        /// </summary>
        private string eyeCascadePath = AppDomain.CurrentDomain.BaseDirectory + @"haarcascade_eye.xml";
        

        #region FILTRAGGIO
        /// <summary>
        /// Parallel options allow more than one worker only with at least this many logical
        /// processors.
        /// </summary>
        private const int MinCPUForParallelism = 6;
        public const int Threshold = 150;
        private Gray ThresholdGlint_Inf = new Gray(0);
        private Gray ThresholdGlint_Sup = new Gray(0);
        /// <summary>
        /// Also used as the point count (50) of the reference circle built in
        /// _initInternalVariables.
        /// </summary>
        public const int ThresholdPupil = 50;
        private Gray ThresholdPupil_Inf = new Gray(0);
        private Gray ThresholdPupil_Sup = new Gray(0);
        const int Gamma = 0;

        private Gray ColoreBianco = new Gray(255);
        private Gray ColoreNero = new Gray(0);
        private Gray ColoreMezzaScala = new Gray(150);
        private Gray ColoreMaggioreNero = new Gray(3);

        private Point AnchorPoint = new Point(-1, -1);

        const int IntervalChangeTop = 110;
        const int IntervalChangeBottom = 100;

        #endregion

        #endregion

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Sets up state through _initInternalVariables: CPU-based parallel options, OpenCL use,
        /// the distance filter and the reference circle shape.
        /// </summary>
        public FrameFeaturesExtractor(Size FrameSize, bool ThresholdAutoAdapt = false)
        {
            _initInternalVariables();
        }

        /// <summary>
        /// Processes one frame and returns its features, with PupilGlintParameters carrying the
        /// same data as left/right Eye objects. It returns the _returnNull result when busy, when
        /// the ROI is being set or moved, or when glint search gives up. Technology picks the DARK
        /// or BRIGHT path.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public unsafe ImageFeaturesClass GetFrameFeatures(CameraFrame RawDataFrame, out StrutturaDatiEyeTracker.Parameters PupilGlintParameters, TechnologyType Technology = TechnologyType.DARK, bool ReturnGlint = false, bool RotateFlip = true)
        {
            // Applied per frame, so the choice in UseOpenCL takes effect for all CvInvoke calls of
            // this frame.
            Emgu.CV.CvInvoke.UseOpenCL = UseOpenCL;

            // Stored for the DARK reduction step, which depends on the camera source.
            _actualCameraType = RawDataFrame.CameraSource;

            if (ReturnGlint)
            {
                ReturnGlint = false;
            }

            // The busy check comes before any frame state is touched, so a rejected frame only
            // moves the counters in _returnNull.
            if (_isBusy)
                return _returnNull(out PupilGlintParameters);
            _isBusy = true;
            try
            {
            _actualFrameSize = RawDataFrame.FrameSize;

            // Fresh per-frame array; the DARK path writes into it by index, and the BRIGHT path
            // replaces it.
            CoppiePupillaGlint = new PupilGlintClass[2];
            double SearchTime = 0;
        
            bool returnOnMain = false;
            // May call camera ROI callbacks. When it sets returnOnMain, the ROI is about to change
            // and this frame is dropped.
            Rectangle halfRect = _getSubrectImage(RawDataFrame, out PupilGlintParameters, out returnOnMain, Technology);
            if (returnOnMain)
            {
                return _returnNull(out PupilGlintParameters);
            }

            #region MODIFICA
            // Buffers are reallocated only when the size changes. At this point ImmagineThread is
            // the ROI view made on the previous frame, so its size here is the last ROI size.
            if (ImmagineThread == null || ImmagineThread.Size != RawDataFrame.FrameSize)
            {
                ImmagineThread?.Dispose();
                ImmagineFiltrata?.Dispose();
                ImageUI?.Dispose();
                ImmagineThread = new Mat(RawDataFrame.FrameSize, DepthType.Cv8U, 1);
                ImmagineFiltrata = new Image<Gray, byte>(RawDataFrame.FrameSize);
                ImageUI = new Image<Gray, byte>(RawDataFrame.FrameSize);
            }
            // Copies the raw frame into the buffer before the ROI view is taken.
            ImmagineThread.SetTo(RawDataFrame.Frame);

            // A view restricted to RawDataFrame.ROI that shares data with the buffer it was cut
            // from, so later in-place steps write into that buffer.
            ImmagineThread = new Mat(ImmagineThread, RawDataFrame.ROI);
            // Mirrors the image left to right; all coordinates reported afterwards are in this
            // mirrored ROI frame.
            CvInvoke.Flip(ImmagineThread, ImmagineThread, FlipType.Horizontal);
            ImageUI = ImmagineThread.ToImage<Gray, byte>(false); // Fatta copia
            #endregion

            lock (ImmagineThread)
            {
                // ActualFrameInfo.FramePointer exposes the pixel data of ImmagineThread to
                // GetMinMaxForPupilDetection, which reads it by raw index; ActualFrameInfo.Clear
                // runs once the results are gathered.
                IntPtr intPtr = ImmagineThread.DataPointer;
                ActualFrameInfo.FramePointer = (byte*)intPtr.ToPointer();
                ActualFrameInfo.CameraSource = RawDataFrame.CameraSource;
                ActualFrameInfo.FrameTechnology = (RawDataFrame.FrameTechnology == CameraAcquisitionLib.Technology.DARK ? TechnologyType.DARK : TechnologyType.BRIGHT);
                if (Technology == TechnologyType.DARK)
                {
                    // DARK path: glint pairs come first; returnOnMain means the count of round
                    // blobs was outside 2 to 200.
                    _getGlintCouplesDARK(ReturnGlint, ref ImmagineThread, out TH_PUPIL, out coppie, out PupilGlintParameters, ref ImmagineFiltrata, out returnOnMain);
                    if (returnOnMain)
                    {
                        return _returnNull(out PupilGlintParameters);
                    }
                    // pupille and CoppiePupillaGlint come back index-aligned with coppie.
                    _getPupilsDARK(CoppiePupillaGlint, ImmagineThread, TH_PUPIL, coppie, ReturnGlint, out pupille, ref ImmagineFiltrata);
                    // Draws a 40-pixel cross on each pupil and 7-pixel crosses on its two glints,
                    // only for pairs whose pupil was found.
                    for (int d = 0; d < coppie.Count; d++)
                    {
                        if (coppie[d] != null && pupille[d] != null)
                        {
                            PointF p = coppie[d][0].Centroid;
                            PointF p2 = coppie[d][1].Centroid;
                            PointF p3 = pupille[d].Centroid;
                            ImageUI.Draw(new Cross2DF(p3, 40f, 40f), ColoreBianco, 3);
                            ImageUI.Draw(new Cross2DF(p, 7, 7), ColoreBianco, 3);
                            ImageUI.Draw(new Cross2DF(p2, 7, 7), ColoreBianco, 3);
                        }
                    }
                }
                else if (Technology == TechnologyType.BRIGHT)
                {
                    // BRIGHT path: single glints; returnOnMain is set when there are no round
                    // blobs or more than 11.
                    _getGlintBRIGHT(ref ImmagineThread, out glintConSeed, out resultingImgBlobsBLOB, out PupilGlintParameters, ref ImmagineFiltrata, out returnOnMain);
                    if (returnOnMain)
                    {
                        return _returnNull(out PupilGlintParameters);
                    }

                    _getPupilsBRIGHT(out CoppiePupillaGlint, ImmagineThread, resultingImgBlobsBLOB, ReturnGlint, out pupille, ref ImmagineFiltrata);
                }
            }

            // The frame counter also numbers the output; _returnNull increments it too.
            _totalFrames++;
            _sumElaborationTime += SearchTime;

            bool TwoEyesPupilsFound = (CoppiePupillaGlint[0] != null && CoppiePupillaGlint[1] != null); // Eye Tracker, Pupilla trovata
            bool OneEyePupilFound = ((CoppiePupillaGlint[0] != null || CoppiePupillaGlint[1] != null) && !TwoEyesPupilsFound);

            CoppiePupilGlintCopy = CoppiePupillaGlint.Where(c => c != null).ToArray();
            if (TwoEyesPupilsFound)
            {
                #region NEW
                // When the first pupil's area is under a quarter of the second's, or the two
                // pupils are closer than 30 pixels, only the first pair is kept and the frame
                // counts as one eye. Example: areas 100 and 500 give a ratio of 0.2, so only the
                // first pair stays.
                double ratioArea = (double)CoppiePupilGlintCopy[0].PupilBlob.Area / CoppiePupilGlintCopy[1].PupilBlob.Area;
                double Distance = Utils.Distance(CoppiePupilGlintCopy[0].PupilBlob.Centroid, CoppiePupilGlintCopy[1].PupilBlob.Centroid);

                if (ratioArea < 0.25 || Distance < AreaGlintMaxStandard)
                {
                    CoppiePupilGlintCopy = new PupilGlintClass[] { CoppiePupilGlintCopy[0] };
                    OneEyePupilFound = true;
                    TwoEyesPupilsFound = false;
                }
                else if (ratioArea > 4 && Distance < AreaGlintMaxStandard)
                {
                    CoppiePupilGlintCopy = new PupilGlintClass[] { CoppiePupilGlintCopy[1] };
                    OneEyePupilFound = true;
                    TwoEyesPupilsFound = false;
                }
                #endregion
            }

            #region SET CORRECT EYES POSITIONS

            if (TwoEyesPupilsFound)
            {

                // With both eyes found, the smaller X in the mirrored image is labelled Left.
                CoppiePupilGlintCopy = CoppiePupilGlintCopy.OrderBy(p => p.PupilBlob.Centroid.X).ToArray();
                CoppiePupilGlintCopy[0].EyeSide = EyeType.Left;
                CoppiePupilGlintCopy[1].EyeSide = EyeType.Right;
           
                CoppiePupilGlintCopy[0].IsMoving = false;
                CoppiePupilGlintCopy[1].IsMoving = false;

                LastLeftEye = CoppiePupilGlintCopy[0].PupilBlob.Centroid;
                LastRightEye = CoppiePupilGlintCopy[1].PupilBlob.Centroid;

                LastLeftGlintPupil = CoppiePupilGlintCopy[0];
                LastRightGlintPupil = CoppiePupilGlintCopy[1];

                LastEyeType = EyeType.Both;
                FramesNoEyes = 0;
            }
            else if (OneEyePupilFound)
            {
                // One eye: its side is chosen by comparing the pupil with the remembered eye
                // positions.
                if (LastLeftEye != PointF.Empty || LastRightEye != PointF.Empty)
                {

                    double DistLeft = double.MaxValue;
                    double DistRight = double.MaxValue;
                    // The matching radius is a sixth of the previous ROI width, using integer
                    // division; a 1280-pixel ROI gives 213 pixels.
                    double DistMax = LastROIRectangle.Width / 6;

                    if (LastLeftEye != PointF.Empty)
                        DistLeft = Utils.Distance(LastLeftEye, CoppiePupilGlintCopy[0].PupilBlob.Centroid);
                    if (LastRightEye != PointF.Empty)
                        DistRight = Utils.Distance(LastRightEye, CoppiePupilGlintCopy[0].PupilBlob.Centroid);

                    // If only one remembered eye lies within the radius, that side wins. Otherwise
                    // the nearer remembered eye wins, and ties go Right.
                    bool closerToLeft = DistLeft < DistMax;
                    bool closerToRight = DistRight < DistMax;
                    if (closerToLeft && !closerToRight)
                        CoppiePupilGlintCopy[0].EyeSide = EyeType.Left;
                    else if (!closerToLeft && closerToRight)
                        CoppiePupilGlintCopy[0].EyeSide = EyeType.Right;
                    else
                        CoppiePupilGlintCopy[0].EyeSide = (DistLeft < DistRight ? EyeType.Left : EyeType.Right);

                    if (CoppiePupilGlintCopy[0].EyeSide == EyeType.Left)
                    {
                        // Pads the array to two slots with the left eye first. The remembered
                        // right eye is kept only if it lies farther than the radius from the new
                        // left eye, so a position that coincides with this pupil is dropped.
                        List<PupilGlintClass> lis = new List<PupilGlintClass>(CoppiePupilGlintCopy);
                        lis.Add(null);
                        CoppiePupilGlintCopy = lis.ToArray();
                        LastLeftEye = CoppiePupilGlintCopy[0].PupilBlob.Centroid;
                        LastRightEye = Utils.Distance(LastLeftEye, LastRightEye) > DistMax ? LastRightEye : PointF.Empty;
                        LastEyeType = EyeType.Left;
                        LastLeftGlintPupil = CoppiePupilGlintCopy[0];
                        LastRightGlintPupil = null;
                    }
                    else if (CoppiePupilGlintCopy[0].EyeSide == EyeType.Right)
                    {
                        // Mirror case: null goes in slot 0 and the right eye in slot 1, with the
                        // same rule for keeping the remembered left eye.
                        List<PupilGlintClass> lis = new List<PupilGlintClass>(CoppiePupilGlintCopy);
                        lis.Insert(0, null);
                        CoppiePupilGlintCopy = lis.ToArray();
                        LastLeftEye = Utils.Distance(LastLeftEye, LastRightEye) > DistMax ? LastLeftEye : PointF.Empty;
                        LastRightEye = CoppiePupilGlintCopy[1].PupilBlob.Centroid;
                        LastLeftGlintPupil = null;
                        LastRightGlintPupil = CoppiePupilGlintCopy[1];
                        LastEyeType = EyeType.Right;
                    }
                }
                else
                {
                    // Without any remembered eye, a lone pupil is labelled Left and the array
                    // stays at one element.
                    CoppiePupilGlintCopy[0].EyeSide = EyeType.Left;
                    LastLeftEye = CoppiePupilGlintCopy[0].PupilBlob.Centroid;
                    LastEyeType = EyeType.Left;
                }

                FramesNoEyes = 0;
            }
            else // Ho perso entrambi gli occhi
            {
                // No eye: two empty slots, and the no-eye counter grows toward the ROI reset.
                CoppiePupilGlintCopy = new PupilGlintClass[2];
                LastEyeType = EyeType.None;
                FramesNoEyes++;
            }

            #endregion

            #region CALCULATE DISTANCE OF EYES FROM CAMERA
            float Dist = 0;
            float Dist0 = 0;
            float Dist1 = 0;
            if (CoppiePupilGlintCopy != null && Technology == TechnologyType.DARK)
            {
                for (int i = 0; i < CoppiePupilGlintCopy.Length; i++)
                {
                    PupilGlintClass p = CoppiePupilGlintCopy[i];
                    if (p != null)
                    {
                        // The DARK distance comes from the horizontal spacing of the two glints,
                        // converted by ActualCameraInfo.GetObjectFromLensDistance and divided by
                        // 10; non-positive results are ignored.
                        float Distanza_pixel = p.GlintBlob2.Centroid.X - p.GlintBlob1.Centroid.X;
                        float valDist = ActualCameraInfo.GetObjectFromLensDistance(Distanza_pixel) / 10;
                        if (valDist > 0)
                        {
                            if (p.EyeSide == EyeType.Left)
                                Dist0 = valDist;
                            else if (p.EyeSide == EyeType.Right)
                                Dist1 = valDist;
                        }
                    }
                }
            }
            else if (CoppiePupilGlintCopy != null && Technology == TechnologyType.BRIGHT)
            {
                for (int i = 0; i < CoppiePupilGlintCopy.Length; i++)
                {
                    PupilGlintClass p = CoppiePupilGlintCopy[i];
                    if (p != null && p.EyeSide == EyeType.Left)
                        Dist0 = 0;
                    else if (p?.EyeSide == EyeType.Right)
                        Dist1 = 0;
                }
            }

            // Averages both sides when both are measured, else takes the one present. Example: 60
            // and 64 give 62.
            if (Dist0 > 0 && Dist1 > 0)
                Dist = (Dist0 + Dist1) / 2;
            else
            {
                if (Dist0 > 0 || Dist1 > 0)
                    Dist = Dist0 > 0 ? Dist0 : Dist1;
            }

            // Each frame feeds the filter exactly one sample, either the new distance or the last
            // one, so the filter advances at frame rate.
            if (Dist > 0)
            {
                Dist = (float)DistanceFilter.ProcessSample(Dist);
                LastDistance = Dist;
            }
            else
                Dist = (float)DistanceFilter.ProcessSample(LastDistance);
            #endregion
            #region RETURN INTERFACE & REDUCTION

            ActualFrameInfo.Clear();

            // On the first call with no requested size, the size is fixed to the native UI image
            // size.
            if (RequestedImageUIRes.Width == 0 || RequestedImageUIRes.Height == 0)
                RequestedImageUIRes = new Size(ImageUI.Width, ImageUI.Height);

            // Scale factor taken from the requested width; only shrinking is done. Example: a
            // request of 640 for a 1280-wide image gives 0.5 and a cubic resize, while a request
            // of 1920 gives 1 and the image unchanged.
            double kRatio = (double)RequestedImageUIRes.Width / ImageUI.Width;
            Image<Gray, byte> ImmagineOut = null;

            if (kRatio < 1)
                ImmagineOut = ImageUI.Resize(kRatio, Inter.Cubic);
            else
            {
                kRatio = 1;
                ImmagineOut = ImageUI;
            }

            Size minImageSize = new Size(ImmagineOut.Width, ImmagineOut.Height);

            // PupilGlints carries the side-assigned array, which may hold nulls or have a single
            // element.
            UscitaFeatures = new ImageFeaturesClass()
            {
                Type = Technology,
                PupilGlints = CoppiePupilGlintCopy,
                ImageUICrosses = ImmagineOut.Bytes,
                UIResolution = minImageSize,
                ReducedImgRatio = kRatio,
                FrameNumber = _totalFrames,
                Distance = Dist
            };
            // Builds the Parameters view from the same result object.
            PupilGlintParameters = _imageFeaturesToParametri(UscitaFeatures, Technology);

            return UscitaFeatures;
            #endregion
            }
            // The flag is released on every exit, also when the analysis throws.
            finally { _isBusy = false; }
        }


        #endregion

        #region METODI PER CONTROLLO VARIABILI

        /// <summary>
        /// Camera ROI control hooks. ResetCameraROI_Callback and SetCameraROI_Callback are called
        /// without a null check, so they must be assigned before frames that trigger them;
        /// MoveCameraROI_Callback is skipped when null.
        /// </summary>
        public System.Func<bool, bool> ChangeCameraExposureValue_Callback { get; set; }
        public Action<int> MoveCameraROI_Callback { get; set; }
        public Action ResetCameraROI_Callback { get; set; }
        public Action<int> SetCameraROI_Callback { get; set; }

        internal enum Compilazione
        {
            Debug = 0,
            Stage = 1,
            Release = 2
        }

        /// <summary>
        /// Fixed to Release, so WriteOnConsole prints nothing.
        /// </summary>
        private FrameFeaturesExtractor.Compilazione _compilazioneAttuale
        {
            get
            {
                return Compilazione.Release;
            }
        }

        /// <summary>
        /// Rolling buffer of the last maskBufferSize eye masks. Their union keeps an eye region
        /// from the previous detection when the current one misses it.
        /// </summary>
        private Queue<Mat> maskBuffer = new Queue<Mat>();
        private int maskBufferSize = 2; // Number of previous frames to keep

        /// <summary>
        /// Setting FPS recomputes the no-eye limit: 30 fps × 1.5 s gives 45 frames.
        /// </summary>
        public float FPS
        {
            get => _fps;
            set
            {
                _fps = value;

                MaxFramesNoEyes = (int)(_fps * MaxTimeNoEyes);
            }
        }

        private volatile bool _exposureAutoAdapt = false;
        public bool ExposureAutoAdapt { get => _exposureAutoAdapt; set => _exposureAutoAdapt = value; }

        /// <summary>
        /// When set, the DARK path equalizes the histogram of ImmagineThread in place before any
        /// thresholding.
        /// </summary>
        private volatile bool _enhanceContrast = false;
        public bool EnhanceContrast { get => _enhanceContrast; set => _enhanceContrast = value; }

        #region VALUTAZIONE PERFORMANCE

        ulong _totalFrames = 0; //Conta il numero di frame totali
        double _sumElaborationTime = 0; //Conta la quantità di tempo impiegata per l'elaborazione dei frame precedenti
        public ulong TotalFrames { get => _totalFrames; }
        /// <summary>
        /// Average of _sumElaborationTime over the frames since the last multiple of 1000, or
        /// int.MaxValue when no frame has been processed. Example: after 2500 frames the divisor is
        /// 500. Reading it on an exact multiple of 1000 clears the running sum.
        /// </summary>
        public double MeanElaborationTime
        {
            get
            {
                if (_totalFrames == 0) return int.MaxValue;
                double IntDiv = _totalFrames / 1000;
                if (_totalFrames > 0 && _totalFrames % 1000 == 0)
                    _sumElaborationTime = 0;
                return _sumElaborationTime / ((_totalFrames > 0 ? _totalFrames - IntDiv * 1000 : 1));
            }
        }

        #endregion

        /// <summary>
        /// Reflects the static flag shared by all instances.
        /// </summary>
        public static bool IsBusy { get => _isBusy; }
        public Size FrameSize { get => _frameSize; set => _frameSize = value; }

        private float _fps = 24;
        private Size _frameSize = new Size(640, 480);
        private bool _parallelComputation = true;

        /// <summary>
        /// Changing it rebuilds OpzioniParallelFor.
        /// </summary>
        public bool ParallelComputation
        {
            get => _parallelComputation;
            set
            {
                _parallelComputation = value;
                _setParallelForOptions();
            }
        }



        #endregion

        #region METODI PRIVATI

        #region METODI IMAGE PROCESSING MAIN

        /// <summary>
        /// Keeps the eyes inside the camera ROI band through the callbacks and returns the current
        /// ROI unchanged. It sets returnOnMain when it has just asked the camera for a new ROI, so
        /// the caller drops this frame.
        /// </summary>
        private Rectangle _getSubrectImage(CameraFrame RawDataFrame, out StrutturaDatiEyeTracker.Parameters PupilGlintParameters, out bool returnOnMain, TechnologyType Technology = TechnologyType.DARK)
        {
            returnOnMain = false;
            PupilGlintParameters = new StrutturaDatiEyeTracker.Parameters();
            Rectangle result = RawDataFrame.ROI;
            // Eyes are kept in the middle third of the ROI height; for a 300-pixel ROI the band
            // runs from 100 to 200.
            int UpriserMinLimit = result.Height / 3;
            int UpriserMaxLimit = result.Height - result.Height / 3;

            bool IsFirstFrame = (RawDataFrame.FrameSize.Height == RawDataFrame.FullFrameSize.Height);
            bool SomeEyeFound = (LastEyeType != EyeType.None);

            // Eyes lost beyond the timeout: positions are forgotten and distance smoothing
            // restarts on every such frame, and a full ROI reset is requested once every
            // MaxFramesNoEyes + 1 frames. With 36, the reset fires at 37, 74, and so on.
            if (FramesNoEyes > MaxFramesNoEyes)
            {
                _initFilterDistanceVariables();
                LastLeftEye = PointF.Empty;
                LastRightEye = PointF.Empty;

                if (FramesNoEyes % (MaxFramesNoEyes + 1) == 0)
                    ResetCameraROI_Callback();
            }
            else if (SomeEyeFound)
            {
                bool sxFound = LastEyeType == EyeType.Both || LastEyeType == EyeType.Left;
                bool dxFound = LastEyeType == EyeType.Both || LastEyeType == EyeType.Right;

                if (sxFound || dxFound)
                {
                    int deltaY = 0;

                    // Average Y of the remembered eyes, or of the single known one.
                    float MediumEyeHeight = sxFound ? LastLeftEye.Y : 0;
                    if (dxFound)
                    {
                        MediumEyeHeight += LastRightEye.Y;
                        MediumEyeHeight /= sxFound ? 2 : 1;
                    }
                    int newEyeDistanceFromROI = (int)Math.Abs(MediumEyeHeight - result.Height / 2);

                    // A ROI as tall as the full frame means no band is set yet. The eye height
                    // goes to SetCameraROI_Callback at once, without the move delay, and the frame
                    // is dropped.
                    if (result.Height == RawDataFrame.FullFrameSize.Height)
                    {
                        SetCameraROI_Callback((int)MediumEyeHeight);
                        delayMoveRoi = maxDelayMoveRoi;
                        returnOnMain = true;
                    }
                    else if ((LastLeftEye.Y < UpriserMinLimit) & sxFound || (LastRightEye.Y < UpriserMinLimit) & dxFound)
                    {
                        deltaY = newEyeDistanceFromROI;
                    }
                    else if ((LastLeftEye.Y > UpriserMaxLimit) & sxFound || (LastRightEye.Y > UpriserMaxLimit) & dxFound)
                    {
                        deltaY -= newEyeDistanceFromROI;
                    }

                    // Moves are throttled: a pending move counts down maxDelayMoveRoi frames, then
                    // fires and restarts the count.
                    if (MoveCameraROI_Callback != null && deltaY != 0)
                    {
                        if (delayMoveRoi == 0)
                        {
                            delayMoveRoi = maxDelayMoveRoi;
                            MoveCameraROI_Callback(deltaY);
                            returnOnMain = true;
                        }
                        else
                            delayMoveRoi--;
                    }
                }
            }

            LastROIRectangle = RawDataFrame.ROI;

            return result;
        }

        /// <summary>
        /// Finds glint pairs in a DARK frame. It builds a mask of small bright spots, optionally
        /// limited to detected eye regions, and extracts round contours. It pairs neighbours in
        /// Y-then-X order under geometric tests, keeps at most two pairs, and redraws each glint as
        /// a fitted circle. Finally it darkens the pupil area around each pair inside
        /// ImmagineThread. returnOnMain is set when the round-contour count is outside 2 to 200.
        /// </summary>
        private unsafe void _getGlintCouplesDARK(bool ReturnGlint, ref Mat ImmagineThread, out double TH_PUPIL, out List<MyCvBlob[]> coppie, out StrutturaDatiEyeTracker.Parameters PupilGlintParameters, ref Image<Gray, byte> ImmagineFiltrata, out bool returnOnMain)
        {
            frameCounter++;
            if (frameCounter >= int.MaxValue - 100)
                frameCounter = 0;

            if (eyeDetector == null)
            {
                eyeDetector = new CascadeClassifier(eyeCascadePath);
            }
            PupilGlintParameters = null;
            coppie = null;
            TH_PUPIL = 0;
            returnOnMain = false;

            double minValue = 0;
            double maxValue = 0;

            Mat resultOfMask = new Mat(ImmagineThread.Size, DepthType.Cv8U, 1);
            Mat combinedMask = null;

            #region Ottimizzazione 12_FPS

            if (EnhanceContrast)
                CvInvoke.EqualizeHist(ImmagineThread, ImmagineThread);

            // The cascade runs only on 1280×300 frames, and only every detectionInterval frames or
            // when no mask is cached; other frames reuse the cached mask.
            if (frameCounter % detectionInterval == 0 || lastComputedMask == null)
            {
                
                if (ImmagineThread.Size.Equals(new Size(1280, 300)))
                {
                    Rectangle[] eyeRect = eyeDetector.DetectMultiScale(ImmagineThread, scale, minNeigh, minSize);

                    //filter
                    double AreaRef = AreaGlintMaxStandard;
                    for (int b = 0; b < eyeRect.Length; b++)
                    {
                        // Each detection is cut down to its central 30% in width and height.
                        eyeRect[b] = ReduceRectangle(eyeRect[b], AreaRef);
                    }

                    Mat maskCorrente = new Mat(ImmagineThread.Size, DepthType.Cv8U, 1);

                    maskCorrente.SetTo(new MCvScalar(0));
                    foreach (Rectangle eye in eyeRect)
                    {
                        CvInvoke.Rectangle(maskCorrente, eye, new MCvScalar(255), -1);
                    }


                    // The mask enters the buffer as a clone, and the oldest mask drops out once
                    // more than maskBufferSize are held.
                    maskBuffer.Enqueue(maskCorrente.Clone()); // Aggiungi la nuova maschera alla coda
                    if (maskBuffer.Count > maskBufferSize)
                    {
                        maskBuffer.Dequeue(); // Rimuovi la maschera più vecchia se supera la dimensione massima
                    }
                    combinedMask = CombineMasks(maskBuffer);

                    // The cache is stored before the area test, so frames that reuse it apply the
                    // union even when it fell under the limit here.
                    lastComputedMask = combinedMask.Clone();

                    if (combinedMask != null)
                    {
                        // Masks covering fewer than 7000 pixels are not applied. With 200×200
                        // detections cut to 60×60 (3600 pixels), one eye is not enough, while two
                        // non-overlapping eyes (7200) are.
                        double AreaClip = 7000;

                        double AreaCombined = CvInvoke.CountNonZero(combinedMask);

                        if (AreaCombined < AreaClip)
                        {
                            combinedMask = null;
                        }
                    }
                }
                else
                {
                    combinedMask = null;
                }

            }
            else
            {
                combinedMask = lastComputedMask != null ? lastComputedMask.Clone() : null;
            }

            // Sized from the first frame that reaches this point.
            if (imageGaussian == null)
            {
                imageGaussian = new UMat(ImmagineThread.Size, DepthType.Cv8U, 1, MemoryGPUUsage);
                imageGaussianReduced = new UMat((int)(ImmagineThread.Size.Width * kReducer), (int)(ImmagineThread.Size.Height * kReducer), DepthType.Cv8U, 1, MemoryGPUUsage);
            }

            // Pixels at or below 180 are set to 0.
            CvInvoke.Threshold(ImmagineThread, imageGaussian, 180, 0, ThresholdType.ToZero);
            Point minLoc = Point.Empty;
            Point maxLoc = Point.Empty;


            CvInvoke.MinMaxLoc(imageGaussian, ref minValue, ref maxValue, ref minLoc, ref maxLoc);

            // Stretches the brightest spots up to 255: pixels from 240 upward get 255 − max added.
            // Example: a max of 250 adds 5, so values 240 to 250 become 245 to 255. If the max is
            // below 240, no pixel is in range and nothing changes.
            if (maxValue < 255)
            {
                UMat onesImage = new UMat(imageGaussian.Size, DepthType.Cv8U, 1);
                UMat mask = new UMat(imageGaussian.Size, DepthType.Cv8U, 1);

                CvInvoke.InRange(imageGaussian, new VectorOfByte(new byte[] { 240 }), new VectorOfByte(new byte[] { 255 }), mask);
                onesImage.SetTo(new MCvScalar(255 - maxValue));
                CvInvoke.Add(imageGaussian, onesImage, imageGaussian, mask);
            }

            // Shrinking to 15% and smoothing average small spots into their surroundings, while
            // large bright areas stay above 100. The inverted threshold then sets large bright
            // areas to 0 and everything else to 255, so the upscaled result removes broad
            // reflections and keeps small spots.
            CvInvoke.Resize(imageGaussian, imageGaussianReduced, Size.Empty, kReducer, kReducer, Inter.Cubic);

            CvInvoke.BilateralFilter(imageGaussianReduced.Clone(), imageGaussianReduced, 3, 200, 50);

            CvInvoke.MedianBlur(imageGaussianReduced, imageGaussianReduced, MEDIAN_FILTER);
            CvInvoke.Threshold(imageGaussianReduced, imageGaussianReduced, 100, 255, ThresholdType.BinaryInv);

            CvInvoke.Resize(imageGaussianReduced, imageGaussian, ImmagineThread.Size, 1, 1, Inter.Cubic);


            Mat tempImage = ImmagineThread.Clone();

            // The eye mask is applied only on 1280×300 frames, the same size the detector runs on.
            if (ImmagineThread.Size.Equals(new Size(1280, 300)))
            {
                if(combinedMask != null)
                    CvInvoke.BitwiseAnd(tempImage, combinedMask, tempImage);
            }

            #endregion


            // Keeps the frame pixels that pass both masks, then only those above 240 as white; the
            // 3×3 blur softens the binary edges before the contour search.
            CvInvoke.BitwiseAnd(tempImage, imageGaussian, ImmagineFiltrata);
            CvInvoke.Threshold(ImmagineFiltrata, ImmagineFiltrata, 240, ColoreBianco.Intensity, ThresholdType.Binary);
            CvInvoke.GaussianBlur(ImmagineFiltrata, ImmagineFiltrata, new Size(3, 3), 0);

            #region Find Contours Filtering

            try
            {
                contoursVector = new VectorOfVectorOfPoint();
                // Any failure of the contour search yields empty arrays, which then fail the
                // minimum-count test.
                CvInvoke.FindContours(ImmagineFiltrata, contoursVector, null, RetrType.Ccomp, ChainApproxMethod.ChainApproxNone, LocationRelative);

                contoursArray = contoursVector.ToArrayOfArray();
                resultingImgBlobs = new VectorOfPointF[contoursArray.Length];
            }
            catch (Exception)
            {
                contoursArray = new System.Drawing.Point[][] { };
                resultingImgBlobs = new VectorOfPointF[] { };
            }

            double AddFactor = ((ImmagineThread.Width * ImmagineThread.Height) * 0.005);

            int contoursArrayFoundNumber = -1;

            // Parallel contour test: it keeps contours with area of at least 1 whose I1 shape
            // distance to the reference circle is under 0.5. contoursArrayFoundNumber holds the
            // last filled index and is bumped under a lock, so the count is that value + 1 and the
            // stored order depends on thread timing.
            ParallelLoopResult prContourHuMatch = Parallel.For(0, contoursArray.Length, (int i, ParallelLoopState state) =>
            {
                System.Drawing.Point[] pointVectorContour = contoursArray[i];
                VectorOfPointF contour = new VectorOfPointF(Array.ConvertAll(pointVectorContour, new Converter<System.Drawing.Point, System.Drawing.PointF>(p => new PointF(p.X, p.Y))));
                int count = pointVectorContour.Length;

                double j_ContourArea = CvInvoke.ContourArea(contour);

                if (j_ContourArea >= 1)
                {
                    double d_Match = CvInvoke.MatchShapes(contour, Utils.CircleShape, ContoursMatchType.I1);
                    if (Math.Abs(d_Match) < 0.5)
                    {
                        if (contour != null)
                            lock (resultingImgBlobs)
                                resultingImgBlobs[++contoursArrayFoundNumber] = contour;
                    }
                }
            });

            if (contoursArrayFoundNumber + 1 < 2 || contoursArrayFoundNumber + 1 > 200)
            {
                resultingImgBlobs = null;
                returnOnMain = true;
                return;
            }

            resultingImgBlobs = resultingImgBlobs.Take(contoursArrayFoundNumber + 1).ToArray();
            // Sorting by centroid Y, then X makes pair candidates adjacent, because each blob is
            // compared only with the next one.
            resultingImgBlobs = resultingImgBlobs.OrderBy(b => CvInvoke.Moments(b).GravityCenter.Y).ThenBy(b => CvInvoke.Moments(b).GravityCenter.X).ToArray();
            MyCvBlob[] resultingImgBlobsBLOB = Array.ConvertAll<VectorOfPointF, MyCvBlob>(resultingImgBlobs, new Converter<VectorOfPointF, MyCvBlob>(v => new MyCvBlob(v)));

            for (int i = 0; i < resultingImgBlobsBLOB.Length; i++)
            {
                resultingImgBlobsBLOB[i].SetContentAndIntensity(ImmagineThread);
            }
            #endregion



            #region Choice Couple
            coppie = new List<MyCvBlob[]>();
            // Tests for a pair: distinct centroids, an angle under 60°, a horizontal gap under
            // four times each glint width (widths 5 and 6 allow under 20 pixels), a vertical gap
            // under the sum of their heights, and a contour shape distance under 1.5.
            for (int i = 0; i < resultingImgBlobsBLOB.Length - 1; i++)
            {
                MyCvBlob blob1 = resultingImgBlobsBLOB[i];
                MyCvBlob blob2 = resultingImgBlobsBLOB[i + 1];

                #region model1
                double Distanza = Utils.Distance(blob1.Centroid, blob2.Centroid);
                bool DistanzaCondition = Distanza >= 1;

                float differenzaX = Math.Abs(blob1.Centroid.X - blob2.Centroid.X);
                bool AlmenoUnoTiene = (differenzaX < (blob1.BoundingBox.Width << 2)) && (differenzaX < (blob2.BoundingBox.Width << 2));
                bool differenzaYCondition = Math.Abs(blob1.Centroid.Y - blob2.Centroid.Y) < (blob1.BoundingBox.Height + blob2.BoundingBox.Height);

                double AngleRad = Utils.GetAngleRadiant(blob2.Centroid, blob1.Centroid);
                bool AngleCondition = AngleRad < (Math.PI / 3);

                double peakVolumeDifference = Math.Abs(blob1.MeanIntensity * blob1.Area - blob2.MeanIntensity * blob2.Area);
                double peakVolumeSum = blob1.MeanIntensity * blob1.Area + blob2.MeanIntensity * blob2.Area;
                bool PeakVolumeMeanCondition = (peakVolumeDifference / peakVolumeSum) <= 0.5;

                double Cond_By_MatchShapes = CvInvoke.MatchShapes(blob1.Contour, blob2.Contour, ContoursMatchType.I1);
                bool matchShapesCondition = Cond_By_MatchShapes < 1.5;

                int areaRapporto = (Math.Abs(blob1.Area - blob2.Area)) / (blob1.Area + blob2.Area);
                bool areaPareggiata = areaRapporto < 0.5;

                if (DistanzaCondition && AngleCondition &&
                       AlmenoUnoTiene && differenzaYCondition &&
                       matchShapesCondition &&
                       areaPareggiata)
                {
                    // The shape distance is stored on both blobs and is later used to rank pairs.
                    blob1.Similarity = blob2.Similarity = Cond_By_MatchShapes;
                    coppie.Add(new MyCvBlob[] { blob1, blob2 });
                }
                #endregion
            }
            #region Sort Couple & Take # PUPIL GLINT

            int NblobCoupleCoroundingMax = 4;

            // More than two pairs: pairs in cluttered areas are dropped, then the rest are ranked.
            // The radius is six times the glint spacing, at least 50 pixels; glints 10 apart give
            // 60. A pair is kept when at most 4 other blobs lie within that radius of its
            // midpoint.
            if (coppie.Count > 2)
            {
                PointF[] centers = new PointF[coppie.Count];
                double[] maxDistance = new double[coppie.Count];
                List<int> indexCondition = new List<int>();

                for (int i = 0; i < coppie.Count; i++)
                {
                    centers[i] = Utils.GetMeanPoint(coppie[i][0].Centroid, coppie[i][1].Centroid);
                    double maxdist = Utils.Distance(coppie[i][0].Centroid, coppie[i][1].Centroid) * 6;
                    maxDistance[i] = maxdist < 50 ? 50 : maxdist;
                }

                for (int i = 0; i < coppie.Count; i++)
                {
                    int c = 0;
                    for (int j = 0; j < coppie.Count; j++)
                    {
                        if (i != j)
                        {
                            MyCvBlob[] actualCoppia = coppie[i];
                            c = resultingImgBlobsBLOB.Where(b => !actualCoppia.Contains(b) && Utils.Distance(centers[i], b.BoundingBox) < maxDistance[i]).Count();
                        }
                    }

                    if (c <= NblobCoupleCoroundingMax)
                        indexCondition.Add(i);
                }

                List<MyCvBlob[]> coppieToFilter = coppie;
                coppie = indexCondition.Select(i => coppieToFilter[i]).ToList();
                #region Match descending ordering
                // Ranking: lower shape distance first, then smaller angle, then closer roundness
                // of the two glints, then higher mean brightness; the first two survive.
                coppie = coppie.OrderBy(c => c[0].Similarity).ThenBy(c => Utils.GetAngleRadiant(c[0].Centroid, c[1].Centroid)).ThenBy(c => Math.Abs(CvInvoke.MatchShapes(c[0].Contour, Utils.CircleShape, ContoursMatchType.I1) - CvInvoke.MatchShapes(c[1].Contour, Utils.CircleShape, ContoursMatchType.I1))).ThenByDescending(c => (c[0].MeanIntensity + c[1].MeanIntensity) / 2).ToList();
                if (coppie.Count > 2)
                    coppie = coppie.Take(2).ToList();
                #endregion
            }
            else if (coppie.Count == 2)
            {
                #region Pupil Choice from z
                // Exactly two pairs: they are ordered by vertical position. Consecutive pairs can
                // share a blob (i with i+1 and i+1 with i+2); in that case only the upper pair is
                // kept.
                coppie = coppie.OrderBy(c => Utils.GetCenterOfGravity(new PointF[] { c[0].Centroid, c[1].Centroid }).Y).ToList();
                if (coppie[0][1].Centroid == coppie[1][0].Centroid)
                    coppie = coppie.GetRange(0, 1);
                #endregion
            }
            #endregion

            #endregion


            #region HOUNGHROUND GLINT

            // Each glint is rebuilt as 8 points on the minimum enclosing circle of its simplified
            // convex hull. The circle centre becomes its centroid, and its intensity data is
            // refreshed from the frame.
            for (int i = 0; i < coppie.Count; i++)
            {
                PointF[] p = CvInvoke.ConvexHull(coppie[i][0].Contour.ToArray(), false);
                VectorOfPointF c = new VectorOfPointF(p);
                CvInvoke.ApproxPolyDP(c, c, 0.5, true);
                CircleF Cir = new CircleF();
                Cir = CvInvoke.MinEnclosingCircle(c.ToArray());
                p = Utils.GetPointsFInCircle(Cir, 8);
                coppie[i][0] = new MyCvBlob(new VectorOfPointF(p), Cir.Center);
                coppie[i][0].SetContentAndIntensity(ImmagineThread);

                PointF[] p2 = CvInvoke.ConvexHull(coppie[i][1].Contour.ToArray(), false);
                VectorOfPointF c2 = new VectorOfPointF(p2);
                CvInvoke.ApproxPolyDP(c2, c2, 0.5, true);
                CircleF Cir2 = new CircleF();
                Cir2 = CvInvoke.MinEnclosingCircle(c2.ToArray());
                p2 = Utils.GetPointsFInCircle(Cir2, 8);
                coppie[i][1] = new MyCvBlob(new VectorOfPointF(p2), Cir2.Center);
                coppie[i][1].SetContentAndIntensity(ImmagineThread);
            }
            #endregion


            #region Reducing

            // For each pair, a 90×90 box starts 45 pixels left of and 60 pixels above the pair
            // midpoint (45 / 10 × 15 in integer math) and is clipped to the ROI size.
            System.Drawing.Rectangle Limits = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), LastROIRectangle.Size);
            int ReductionBounding = 90;
            int halfRed = ReductionBounding >> 1;
            for (int i = 0; i < coppie.Count; i++)
            {
                PointF MeanPoint = Utils.GetMeanPoint(coppie[i][0].Centroid, coppie[i][1].Centroid);
                Rectangle RiquadroOcchi = new Rectangle(Point.Round(MeanPoint), new System.Drawing.Size(ReductionBounding, ReductionBounding));
                RiquadroOcchi.Offset(-halfRed, -halfRed / 10 * 15);
                RiquadroOcchi.Intersect(Limits);
                // Reduce is a view into ImmagineThread, so the sharpen and threshold below change
                // the frame that the pupil search reads next.
                Mat Reduce = new Mat(ImmagineThread, RiquadroOcchi);
                if (_actualCameraType != CameraFrameSource.GenericLight)
                {
                    Utils.Sharpen(Reduce.Clone(), Reduce, 3, 3, 3d, 3d, 2);
                }
                // The mask comes from a copy: pixels at or below 100 in the unchanged box become
                // 255.
                Mat ReduceProto = new Mat(ImmagineThread.Clone(), RiquadroOcchi);

                CvInvoke.Threshold(ReduceProto, ReduceProto, 100, 255, ThresholdType.BinaryInv);
                Point Centroide_min = Point.Empty;
                Point Centroide_max = Point.Empty;
                double minimo = 0;
                double massimo = 0;

                // Finds the darkest value among the dark pixels of the box; everything up to 15
                // levels above it is set to 0 in the frame. Example: a minimum of 20 zeroes all
                // pixels at or below 35, which the BinaryInv at ActualDeltaMinThreshold in
                // _getPupilsDARK then picks up.
                CvInvoke.MinMaxLoc(Reduce, ref minimo, ref massimo, ref Centroide_min, ref Centroide_max, ReduceProto);
                double MaxPupil = minimo * 1.2, MinPupil = minimo + 15;
                CvInvoke.Threshold(Reduce.Clone(), Reduce, MinPupil, ColoreNero.Intensity, ThresholdType.ToZero);
            }
            #endregion

            return;
        }
        #endregion

        /// <summary>
        /// Union of all masks in the queue, sized from the oldest one; returns null for an empty
        /// queue.
        /// </summary>
        private Mat CombineMasks(Queue<Mat> masks)
        {
            if (masks.Count == 0) return null;

            Mat combinedMask = new Mat(masks.Peek().Size, DepthType.Cv8U, 1);
            combinedMask.SetTo(new MCvScalar(0));

            foreach (Mat mask in masks)
            {
                CvInvoke.BitwiseOr(combinedMask, mask, combinedMask); // Esegue OR logico su una maschera
            }

            return combinedMask;
        }

        /// <summary>
        /// Shrinks a rectangle about its centre so that the given percentage of width and height
        /// remains. Example: 200×200 at (100, 50) with 30 loses 70 on each side and becomes 60×60
        /// at (170, 120).
        /// </summary>
        private Rectangle ReduceRectangle(Rectangle originalRect, double percentage)
        {
            int widthReduction = (int)(originalRect.Width * (1 - percentage / 100.0) / 2);
            int heightReduction = (int)(originalRect.Height * (1 - percentage / 100.0) / 2);

            Rectangle reducedRect = new Rectangle(
                originalRect.X + widthReduction,
                originalRect.Y + heightReduction,
                originalRect.Width - 2 * widthReduction,
                originalRect.Height - 2 * heightReduction
            );

            return reducedRect;
        }

        /// <summary>
        /// For each glint pair, looks for a pupil above the glints and fills pupille and
        /// CoppiePupillaGlint at the pair's index. Pairs whose search boxes leave the image keep
        /// their slots as they were, and pairs where PupilFinder.FindPupilDark returns null get
        /// null.
        /// </summary>
        private unsafe void _getPupilsDARK(
            PupilGlintClass[] CoppiePupillaGlint,
            Mat ImmagineThread,
            double TH_PUPIL,
            List<MyCvBlob[]> coppie,
            bool ReturnGlint,
            out MyCvBlob[] pupille, ref Image<Gray, byte> ImmagineFiltrata)
        {
            pupille = new MyCvBlob[coppie.Count];
            for (int i = 0; i < coppie.Count; i++)
            {
                MyCvBlob b1 = coppie[i][0];
                MyCvBlob b2 = coppie[i][1];
                System.Drawing.Rectangle Limit = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), ImmagineThread.Size);
                const int DeltaHor = 6;
                const int DeltaVer = 5;
                // Search box for the dark core: width 6 × mean glint width and height 5 × mean
                // glint height, at least 20 × 10, centred horizontally and ending 2 pixels above
                // the glint midpoint. Example: 4×4 glints at midpoint (300, 150) give a 24×20 box
                // at (288, 128).
                int deltaLarghezza = (DeltaHor * (b1.BoundingBox.Width + b2.BoundingBox.Width)) >> 1;
                int deltaAltezza = (DeltaVer * (b1.BoundingBox.Height + b2.BoundingBox.Height)) >> 1;
                deltaAltezza = deltaAltezza > 10 ? deltaAltezza : 10;
                deltaLarghezza = deltaLarghezza > 20 ? deltaLarghezza : 20;

                int deltaSopra = -deltaAltezza - 2;
                int dHor = -deltaLarghezza >> 1;
                Point p = Point.Round(Utils.GetMeanPoint(b1.Centroid, b2.Centroid));
                Rectangle RectExplosion = new Rectangle(p, new System.Drawing.Size(deltaLarghezza, deltaAltezza));
                RectExplosion.Offset(new System.Drawing.Point(dHor, deltaSopra));
                #region Find Pupil

                const int DeltaHorPupilla = 3;
                const int DeltaVerPupilla = 1;

                #region MODIFICA DIAMETRO PUPILLA*****************************
                // A narrower box hanging below the midpoint: width 3 × mean glint width and height
                // the mean glint height, at least 5. The same glints give 12×5 at (294, 150). It
                // is used only in the bounds check below.
                int deltaLarghezzaPupilla = (DeltaHorPupilla * (b1.BoundingBox.Width + b2.BoundingBox.Width)) >> 1;
                int deltaAltezzaPupilla = (DeltaVerPupilla * (b1.BoundingBox.Height + b2.BoundingBox.Height)) >> 1;
                deltaAltezzaPupilla = deltaAltezzaPupilla > 5 ? deltaAltezzaPupilla : 5;
                deltaLarghezzaPupilla = deltaLarghezzaPupilla > 0 ? deltaLarghezzaPupilla : 5;
                #endregion

                int deltaSopraPupilla = 0; //(abbassa centro)
                int dHorPupilla = -deltaLarghezzaPupilla >> 1;
                Point pPupilla = Point.Round(Utils.GetMeanPoint(b1.Centroid, b2.Centroid));
                Rectangle RectExplosionPupilla = new Rectangle(pPupilla, new System.Drawing.Size(deltaLarghezzaPupilla, deltaAltezzaPupilla));
                RectExplosionPupilla.Offset(new System.Drawing.Point(dHorPupilla, deltaSopraPupilla));
                if (!Limit.Contains(RectExplosion))
                    RectExplosion.Intersect(Limit);
                // The pair is processed only if the clipped box has more than 20 pixels and the
                // corners of both boxes lie inside the frame.
                if (RectExplosion.Width * RectExplosion.Height > 20 && Limit.Contains(new Point(RectExplosion.Left, RectExplosion.Top)) && Limit.Contains(new Point(RectExplosion.Right, RectExplosion.Bottom)) && Limit.Contains(new Point(RectExplosionPupilla.Left, RectExplosionPupilla.Top)) && Limit.Contains(new Point(RectExplosionPupilla.Right, RectExplosionPupilla.Bottom)))
                {
                    Mat matExplosion = new Mat(ImmagineThread.Clone(), RectExplosion);
                    double glintDistance = Utils.Distance(b1.Centroid, b2.Centroid);
                    PointF glintMidPoint = Utils.GetMeanPoint(b1.Centroid, b2.Centroid);
                    // Only pixels at 0 or 1 become white, such as those zeroed by the DARK
                    // reduction step.
                    CvInvoke.Threshold(matExplosion.Clone(), matExplosion, ActualDeltaMinThreshold, 255, ThresholdType.BinaryInv);
                    VectorOfVectorOfPoint contoursTemp = new VectorOfVectorOfPoint();
                    System.Drawing.Point[][] contoursArray = null;

                    try
                    {
                        CvInvoke.FindContours(matExplosion.Clone(), contoursTemp, null, RetrType.List, ChainApproxMethod.ChainApproxNone, Point.Empty);
                        // The largest contour comes first, with ties going to the higher one.
                        contoursArray = contoursTemp.ToArrayOfArray()
                        .OrderByDescending(ct => CvInvoke.ContourArea(new VectorOfPoint(ct)))
                        .ThenBy(ct => CvInvoke.Moments(new VectorOfPoint(ct)).GravityCenter.Y).ToArray();

                    }
                    catch { }

                    PointF tempCentroid = Point.Empty;
                    if (contoursArray != null && contoursArray.Length != 0)
                    {
                        System.Drawing.Point[] contour = contoursArray[0];
                        MCvMoments mom = CvInvoke.Moments(new Emgu.CV.Util.VectorOfPoint(contour));
                        MCvPoint2D64f moment = mom.GravityCenter;
                        // The contour centre becomes the seed only when this test against the
                        // glint midpoint passes; otherwise tempCentroid stays empty. With no
                        // contour at all, the box centre is used.
                        if (glintMidPoint.Y - moment.Y > glintDistance / 2)
                            tempCentroid = new PointF((float)moment.X + RectExplosion.Location.X, (float)moment.Y + RectExplosion.Location.Y);
                    }
                    else
                        tempCentroid = new PointF(RectExplosion.Location.X + RectExplosion.Width / 2, RectExplosion.Location.Y + RectExplosion.Height / 2);

                    PointF targetPupil = PointF.Empty;

                    // targetPupil is tempCentroid mirrored horizontally about the glint midpoint.
                    // Example: midpoint (300, 150) and seed (296, 140) give deltaX 4, deltaY 10,
                    // slope 2.5 and x = 760 / 2.5 = 304. Its Y is the midpoint Y plus the glint
                    // distance when deltaY is under half the glint gap, else plus 3. An empty seed
                    // uses deltaX = deltaY = 10, giving x = midpoint X + 10.
                    float deltaX = tempCentroid.IsEmpty ? 10f : glintMidPoint.X - tempCentroid.X, deltaY = tempCentroid.IsEmpty ? 10f : glintMidPoint.Y - tempCentroid.Y;
                    float slope = deltaY / (deltaX != 0 ? deltaX : 1);
                    float deltaOrizzontale = deltaY < (coppie[i][1].Centroid.X - coppie[i][0].Centroid.X) / 2 ? (float)glintDistance : 3;
                    float x = (deltaY + slope * glintMidPoint.X) / slope;
                    targetPupil = new PointF(x, glintMidPoint.Y + deltaOrizzontale);


                    double MaxPupilOut = -1, MinPupilOut = -1;
                    const int Trail = 20;
                    Rectangle Limits = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), ImmagineThread.Size);

                    // Five sampling passes, a horizontal row and four circles, narrow MaxPupilOut
                    // and MinPupilOut; both start at −1, meaning not yet set.
                    GetMinMaxForPupilDetection(ImmagineThread, ImmagineFiltrata, ref MaxPupilOut, ref MinPupilOut, Trail, ref Limits, coppie[i], 0);
                    GetMinMaxForPupilDetection(ImmagineThread, ImmagineFiltrata, ref MaxPupilOut, ref MinPupilOut, Trail, ref Limits, coppie[i], 1);
                    GetMinMaxForPupilDetection(ImmagineThread, ImmagineFiltrata, ref MaxPupilOut, ref MinPupilOut, Trail, ref Limits, coppie[i], 2);
                    GetMinMaxForPupilDetection(ImmagineThread, ImmagineFiltrata, ref MaxPupilOut, ref MinPupilOut, Trail, ref Limits, coppie[i], 3);
                    GetMinMaxForPupilDetection(ImmagineThread, ImmagineFiltrata, ref MaxPupilOut, ref MinPupilOut, Trail, ref Limits, coppie[i], 4);

                    // The upper bound is halved when any pass found edges, else it is set to the
                    // minimum plus 10. Example: an edge value of 80 gives 40, and the finder's
                    // upper limit becomes 35 after subtracting div.
                    MaxPupilOut = MaxPupilOut != -1 ? MaxPupilOut * 0.5 : MinPupilOut + (Trail >> 1);
                    PointF[] outPointSx;
                    Point[] point = new Point[] { Point.Round(tempCentroid) };

                    double div = 5d;
                    double[] minimoVal = new double[1] { MinPupilOut };
                    double[] massimoVal = new double[1] { MaxPupilOut - div };

                    // The mirrored point is added as a second seed only if it lies inside the
                    // frame, and each seed gets the same limits.
                    if (Limits.Contains(Point.Round(targetPupil)))
                    {
                        point = new Point[] { Point.Round(tempCentroid), Point.Round(targetPupil) };
                        minimoVal = new double[2] { MinPupilOut, MinPupilOut };
                        massimoVal = new double[2] { MaxPupilOut - div, MaxPupilOut - div };
                    }

                    // A null result clears both slots for this pair.
                    MyCvBlob Pupilla2 = PupilFinder.FindPupilDark(point, ImmagineThread, b1, b2, minimoVal, massimoVal, out outPointSx, 30);
                    if (Pupilla2 != null)
                    {
                        pupille[i] = Pupilla2;
                        // The diameter is derived from the contour perimeter as perimeter / π.
                        PupilGlintClass Result = new PupilGlintClass()
                        {
                            GlintBlob1 = b1,
                            GlintBlob2 = b2,
                            PupilBlob = Pupilla2,
                            PupilDiameter = (int)(CvInvoke.ArcLength(Pupilla2.Contour, true) / Math.PI),
                            PupilContour = Pupilla2.Contour
                        };

                        CoppiePupillaGlint[i] = Result;
                    }
                    else
                    {
                        pupille[i] = null;
                        CoppiePupillaGlint[i] = null;
                    }
                }
                #endregion
            }

        }
        /// <summary>
        /// Samples pixel values on a path around a glint pair and narrows MaxPupil and MinPupil,
        /// which the caller carries through all passes. trials 0 uses a horizontal row of 25
        /// points, 0.75 × glint distance above the midpoint, spanning 7.5 × glint distance. trials
        /// 1 to 4 use 20 points on a circle of radius 3 × glint distance whose centre moves down by
        /// 0, 1/2 or 1/3 of that radius, or up by 1/5.
        /// </summary>
        private unsafe void GetMinMaxForPupilDetection(Mat ImmagineThread, Image<Gray, byte> ImmagineFiltrata, ref double MaxPupil, ref double MinPupil, int Delta, ref System.Drawing.Rectangle rectImmagineThread, MyCvBlob[] coppia, int trials)
        {
            PointF pEllipse = Utils.GetMeanPoint(coppia[0].Centroid, coppia[1].Centroid);
            double dist = Utils.Distance(coppia[0].Centroid, coppia[1].Centroid);
            // Example: glints 20 apart give a radius of 60, and the centre shifts by 0, 0, +30,
            // +20 and −12 pixels for trials 0 to 4.
            float distanze = (float)dist * 3;
            int offsetY = 0;

            if (trials != 0)
            {
                if (trials == 1)
                {
                    offsetY = 0;
                }
                else if (trials == 2)
                {
                    offsetY = (int)(distanze / 2);
                }
                else if (trials == 3)
                {
                    offsetY = (int)(distanze / 3);
                }
                else if (trials == 4)
                {
                    offsetY = -(int)(distanze / 5);
                }
            }

            pEllipse = PointF.Add(pEllipse, new Size(0, offsetY));
            CircleF pupilEllipse = new CircleF();
            System.Drawing.Point[] pointEllipse = null;

            if (trials > 0)
            {
                pupilEllipse = new CircleF(pEllipse, distanze);
                pointEllipse = Utils.GetPointsInCircle(pupilEllipse, 20);
            }
            else
            {
                // With 25 points, i runs from −13 to 11 because −25 >> 1 is −13, so all 25 slots
                // fill. For glints 20 apart the step is 150 / 25 = 6, giving X offsets from −78 to
                // +66.
                pointEllipse = new Point[25];
                int val = ((int)(distanze * 2.5));
                int passo = val / pointEllipse.Length;
                int height = (int)(pEllipse.Y - dist * 0.75);
                int k = 0;

                for (int i = -pointEllipse.Length >> 1; i < pointEllipse.Length >> 1; i++)
                {
                    pointEllipse[k] = new Point((int)pEllipse.X + passo * i, height);
                    k++;
                }
            }

            List<double> eyeValues = new List<double>();
            int offset = -4;

            medianFilter = OnlineFilter.CreateDenoise(7);
            bool rad = false;

            double minimo = double.PositiveInfinity;
            int minimoIndice = -1;
            // Only in-frame samples darker than 200 are kept, each read straight from
            // ActualFrameInfo.FramePointer at Y × width + X. minimoIndice records the list count
            // right after the darkest sample is added.
            for (int i = 0; i < pointEllipse.Length; i++)
            {
                if (rectImmagineThread.Contains(pointEllipse[i]))
                {
                    byte val = ActualFrameInfo.FramePointer[pointEllipse[i].Y * ImmagineThread.Width + pointEllipse[i].X];

                    if (val < 200)
                    {
                        eyeValues.Add(val);

                        if (val < minimo)
                        {
                            minimo = val;
                            minimoIndice = eyeValues.Count;
                        }
                    }
                }
            }

            if (!rad && eyeValues.Count > 0)
            {
                // The median-smoothed samples get an offset of −4 through
                // MyCircularList.ApplyOffset before the edge walk.
                eyeValues = medianFilter.ProcessSamples(eyeValues.ToArray()).ToList();
                eyeValuesList = new MyCircularList<double>(eyeValues);
                eyeValuesList.ApplyOffset(offset);
                int primo = minimoIndice;
                int ultimo = minimoIndice;
                int delta1 = 0;

                // Walks forward from the darkest sample while each step rises by less than Delta.
                // If the walk goes past half the sample count, it is abandoned and counts as zero
                // steps. The same walk then runs backward.
                while (eyeValuesList[minimoIndice + delta1 + 1] - eyeValuesList[minimoIndice + delta1] < Delta)
                {
                    delta1++;

                    if (delta1 > eyeValues.Count / 2)
                    {
                        delta1 = 0;
                        break;
                    }
                }

                ultimo = minimoIndice + delta1 + 1;
                delta1 = 0;

                while (eyeValuesList[minimoIndice - delta1 - 1] - eyeValuesList[minimoIndice - delta1] < Delta)
                {
                    delta1++;

                    if (delta1 > eyeValues.Count / 2)
                    {
                        delta1 = 0;
                        break;
                    }
                }

                primo = minimoIndice - delta1 - 1;

                // Only a dark run at least 3 samples wide counts. MaxPupil keeps the lowest edge
                // value seen, and MinPupil the lowest minimum seen across passes.
                if (Math.Abs(primo - ultimo) >= 3)
                {
                    double edgeValue;

                    if (MaxPupil == -1)
                    {
                        MaxPupil = eyeValuesList[primo] < eyeValuesList[ultimo] ? eyeValuesList[primo] : eyeValuesList[ultimo];
                    }
                    else
                    {
                        edgeValue = eyeValuesList[primo] < eyeValuesList[ultimo] ? eyeValuesList[primo] : eyeValuesList[ultimo];

                        if (edgeValue < MaxPupil)
                        {
                            MaxPupil = edgeValue;
                        }
                    }

                    if (MinPupil == -1)
                    {
                        MinPupil = minimo;
                    }
                    else
                    {
                        if (minimo < MinPupil)
                        {
                            MinPupil = minimo;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds single round glints in a BRIGHT frame: bright contours that match the reference
        /// circle, rebuilt as 8-point circles and filtered by peak brightness and, when crowded, by
        /// spacing. It also equalizes and smooths a box above each glint inside ImmagineThread.
        /// returnOnMain is set when there are no round contours or more than 11, but processing
        /// still runs to the end.
        /// </summary>
        private void _getGlintBRIGHT(ref Mat ImmagineThread, out List<MyCvBlob> glintConSeed, out MyCvBlob[] resultingImgBlobsBLOB, out StrutturaDatiEyeTracker.Parameters PupilGlintParameters, ref Image<Gray, byte> ImmagineFiltrata, out bool returnOnMain)
        {
            PupilGlintParameters = null;
            glintConSeed = null;
            resultingImgBlobsBLOB = new MyCvBlob[] { };
            returnOnMain = false;
            const int NumeroBrightPointContour = 8;
            const double PixelBianchi = 200;

            CvInvoke.Threshold(ImmagineThread, ImmagineFiltrata, 250, ColoreBianco.Intensity, ThresholdType.Binary);
            CvInvoke.GaussianBlur(ImmagineFiltrata, ImmagineFiltrata, new System.Drawing.Size(3, 3), 2, 0);
            // The contour search reads this image, in which pixels above 230 are white.
            CvInvoke.Threshold(ImmagineThread, ImmagineFiltrata, 230, ColoreBianco.Intensity, ThresholdType.Binary);

            #region Find Contours Filtering

            try
            {
                contoursVector = new VectorOfVectorOfPoint();
                CvInvoke.FindContours(ImmagineFiltrata.Clone(), contoursVector, null, RetrType.Ccomp, ChainApproxMethod.ChainApproxNone, LocationRelative);

                contoursArray = contoursVector.ToArrayOfArray();
                resultingImgBlobs = new VectorOfPointF[contoursArray.Length];
            }
            catch (Exception)
            {
                contoursArray = new System.Drawing.Point[][] { };
                resultingImgBlobs = new VectorOfPointF[] { };
            }
            int contoursArrayFoundNumber = -1;

            double Area = 0;

            // Each contour's convex hull must match the reference circle with an I1 distance under
            // 0.2, and its area must be at least 2.
            ParallelLoopResult prContourHuMatch = Parallel.ForEach(contoursArray, (System.Drawing.Point[] pointVectorContour) =>
            {
                VectorOfPointF contour = new VectorOfPointF(Array.ConvertAll(pointVectorContour, new Converter<System.Drawing.Point, System.Drawing.PointF>(p => new PointF(p.X, p.Y))));
                VectorOfPointF j_Convex = new VectorOfPointF();
                int count = pointVectorContour.Length;
                Area = CvInvoke.ContourArea(contour);
                CvInvoke.ConvexHull(contour, j_Convex, false, true);
                double d_Match = CvInvoke.MatchShapes(j_Convex, Utils.CircleShape, ContoursMatchType.I1);
                if (Area >= 2)
                {
                    if (d_Match < 0.2)
                    {
                        lock (resultingImgBlobs)
                            resultingImgBlobs[++contoursArrayFoundNumber] = contour;
                    }
                }
            });
            contoursVector.Dispose();
            if ((contoursArrayFoundNumber + 1 < 1 || contoursArrayFoundNumber > 10))
            {
                returnOnMain = true;
            }
            // The kept contours are ordered by centroid Y, then X.
            resultingImgBlobs = resultingImgBlobs.Take(contoursArrayFoundNumber + 1).OrderBy(b => CvInvoke.Moments(b).GravityCenter.Y).ThenBy(b => CvInvoke.Moments(b).GravityCenter.X).ToArray();
            // Each blob becomes 8 points on the minimum enclosing circle of its simplified convex
            // hull.
            resultingImgBlobsBLOB = Array.ConvertAll<VectorOfPointF, MyCvBlob>(resultingImgBlobs, new Converter<VectorOfPointF, MyCvBlob>(v =>
            {
                PointF[] p = CvInvoke.ConvexHull(v.ToArray(), false);
                VectorOfPointF c = new VectorOfPointF(p);
                CvInvoke.ApproxPolyDP(c, c, 0.5, true);
                CircleF Cir = new CircleF();
                Cir = CvInvoke.MinEnclosingCircle(c.ToArray());
                p = Utils.GetPointsFInCircle(Cir, NumeroBrightPointContour);
                return new MyCvBlob(new VectorOfPointF(p), Cir.Center);
            }));

            for (int i = 0; i < resultingImgBlobsBLOB.Length; i++)
            {
                resultingImgBlobsBLOB[i].SetContentAndIntensity(ImmagineThread);
                // Blobs whose brightest pixel is under 200 are dropped.
                if (resultingImgBlobsBLOB[i].MaxIntensity < PixelBianchi)
                {
                    resultingImgBlobsBLOB[i] = null;
                }
            }

            resultingImgBlobsBLOB = resultingImgBlobsBLOB.Where(b => b != null).ToArray();
            // With more than 3 blobs, only inner blobs (never the first or last in order) that lie
            // farther than a quarter of the image width from both neighbours are kept; a 1280-wide
            // image gives 320 pixels.
            if (resultingImgBlobsBLOB.Length > 3)
            {
                List<int> indexToKeep = new List<int>();
                double RangeBand = ((ImmagineFiltrata.Width) / 4);
                for (int i = 1; i < resultingImgBlobsBLOB.Length - 1; i++)
                {
                    if (Utils.Distance(resultingImgBlobsBLOB[i - 1].Centroid, resultingImgBlobsBLOB[i].Centroid) > RangeBand && Utils.Distance(resultingImgBlobsBLOB[i].Centroid, resultingImgBlobsBLOB[i + 1].Centroid) > RangeBand)
                    {
                        indexToKeep.Add(i);
                    }
                }
                resultingImgBlobsBLOB = resultingImgBlobsBLOB.Where((b, i) => indexToKeep.Contains(i)).ToArray();
            }
            #endregion

            #region Reducing

            System.Drawing.Rectangle Limits = new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), LastROIRectangle.Size);
            int ReductionBounding = 90; int halfRed = ReductionBounding >> 1;

            for (int i = 0; i < resultingImgBlobsBLOB.Length; i++)
            {
                PointF MeanPoint = resultingImgBlobsBLOB[i].Centroid;

                #region Reduction Image Glint
                Rectangle RiquadroOcchio = new Rectangle(Point.Round(MeanPoint), new System.Drawing.Size(ReductionBounding, ReductionBounding));
                RiquadroOcchio.Offset(-halfRed, -(halfRed / 10) * 15);
                RiquadroOcchio.Intersect(Limits);
                // Reduce is a view into ImmagineThread, so histogram equalization and the
                // bilateral filter change the frame around each glint before the pupil search. The
                // box is 90×90 and starts 45 pixels left of and 60 pixels above the glint.
                Mat Reduce = new Mat(ImmagineThread, RiquadroOcchio);
                CvInvoke.EqualizeHist(Reduce.Clone(), Reduce);
                CvInvoke.BilateralFilter(Reduce.Clone(), Reduce, 5, 10, 10);
                #endregion
            }
            #endregion
        }



        /// <summary>
        /// Looks for a pupil near each bright glint and stores each result with its fit quality as
        /// Goodness. It then reduces the list to at most two entries.
        /// </summary>
        private unsafe void _getPupilsBRIGHT(out PupilGlintClass[] CoppiePupillaGlint, Mat ImmagineThread, MyCvBlob[] resultingImgBlobsBLOB, bool ReturnGlint, out MyCvBlob[] pupille, ref Image<Gray, byte> ImmagineFiltrata)
        {
            pupille = new MyCvBlob[resultingImgBlobsBLOB.Length];
            CoppiePupillaGlint = new PupilGlintClass[resultingImgBlobsBLOB.Length > 2 ? resultingImgBlobsBLOB.Length : 2];
            double massimo = 0, minimo = 0;
            double[] diff = new double[resultingImgBlobsBLOB.Length];
            for (int i = 0; i < resultingImgBlobsBLOB.Length; i++)
            {
                MyCvBlob GlintBlob = resultingImgBlobsBLOB[i];
                // The glint is refit to an 8-point circle, and its bounding box is recomputed from
                // that contour.
                GlintBlob.Contour = _findBestContour(GlintBlob, out CircleF Cir2, false, 8);
                GlintBlob.BoundingBox = CvInvoke.BoundingRectangle(GlintBlob.Contour);
                PointF Seed = PointF.Empty;
                const int ReductionK = 4;
                const int TrialK = 5;
                const int TrialMin = 20;
                const int ReductionMin = 20;
                // Search box above the glint: width 4 × glint width and height 5 × glint height,
                // each at least 20, centred horizontally and raised by (height >> 2) × 3 + 10.
                // Example: a 6×6 glint gives a 24×30 box whose top is 31 pixels above the
                // centroid, so it ends one pixel above it.
                int actualTrailX = ReductionK * GlintBlob.BoundingBox.Width;
                int actualTrailY = TrialK * GlintBlob.BoundingBox.Height;
                actualTrailY = actualTrailY > TrialMin ? actualTrailY : TrialMin;
                actualTrailX = actualTrailX > ReductionMin ? actualTrailX : ReductionMin;
                int deltaSopra = -(actualTrailY >> 2) * 3 - 10;
                int dSx = -actualTrailX / 2;

                System.Drawing.Point p = System.Drawing.Point.Round(GlintBlob.Centroid);
                System.Drawing.Rectangle RectRiduzione = new System.Drawing.Rectangle(p, new System.Drawing.Size(actualTrailX, actualTrailY));
                RectRiduzione.Offset(new System.Drawing.Point(dSx, deltaSopra));

                System.Drawing.Rectangle boundImageRect = new System.Drawing.Rectangle() { Size = ImmagineThread.Size };

                if (RectRiduzione.IntersectsWith(boundImageRect))
                {
                    RectRiduzione.Intersect(boundImageRect);
                    // Both images are views on a copy, so the edits below leave ImmagineThread
                    // untouched.
                    Mat First = new Mat(ImmagineThread.Clone(), RectRiduzione);
                    Mat FirstOtzu = new Mat(ImmagineThread.Clone(), RectRiduzione);
                    System.Drawing.Rectangle PupillaVera = GlintBlob.BoundingBox;
                    PupillaVera.Inflate(2, 2);
                    PupillaVera.Offset(-1, -1);



                    #region Sostituzione per impedimento ESCAPE-PIXEL
                    // Pixels above 240 are set to 0 in First, so they cannot become the maximum
                    // found below.
                    byte[] array = First.GetData();
                    List<int> lis = new List<int>();
                    byte* ip = (byte*)First.DataPointer.ToPointer();
                    for (int j = 0; j < RectRiduzione.Height; j++)
                    {
                        for (int k = 0; k < RectRiduzione.Width; k++)
                        {
                            byte val = *(ip + j * First.Step + k);
                            if (val > 240)
                            {
                                array[j * RectRiduzione.Width + k] = 0;
                            }
                        }
                    }
                    First.SetTo(array);


                    // The seed is the centre of the largest region above 150 in the box, with ties
                    // going to the higher one, or the box centre when there is no such region.
                    CvInvoke.Threshold(FirstOtzu.Clone(), FirstOtzu, 150, 255, ThresholdType.Binary);
                    VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint();
                    System.Drawing.Point[][] sortedContours = null;
                    try
                    {
                        CvInvoke.FindContours(FirstOtzu.Clone(), contours, null, RetrType.List, ChainApproxMethod.ChainApproxNone);
                        sortedContours = contours.ToArrayOfArray().OrderByDescending(ct => CvInvoke.ContourArea(new VectorOfPoint(ct))).ThenBy(ct => CvInvoke.Moments(new VectorOfPoint(ct)).GravityCenter.Y).ToArray();
                    }
                    catch
                    {

                    }
                    if (sortedContours != null && sortedContours.Length > 0)
                    {


                        MCvMoments mom = CvInvoke.Moments(new Emgu.CV.Util.VectorOfPoint(sortedContours[0]));
                        MCvPoint2D64f moment = mom.GravityCenter;
                        Seed = new PointF((float)moment.X + RectRiduzione.X, (float)moment.Y + RectRiduzione.Y);
                    }
                    else
                    {
                        Seed = new PointF(RectRiduzione.X + RectRiduzione.Width / 2, RectRiduzione.Y + RectRiduzione.Height / 2);
                    }

                    double[] minVal, maxVal;
                    Point[] minLoc, maxLoc;
                    // The minimum and maximum of the box, after saturated pixels were zeroed, give
                    // the intensity range for PupilFinder.FindPupilBright.
                    First.MinMax(out minVal, out maxVal, out minLoc, out maxLoc);
                    minimo = minVal[0];
                    massimo = maxVal[0];
                    #endregion
                }

                // Seed stays empty when the box is outside the image. In that case it is ignored
                // unless the box contains (0,0).
                if (RectRiduzione.Contains(System.Drawing.Point.Round(Seed)))
                {
                    PointF[] tempOut = null;
                    diff[i] = 0;
                    // diff[i] receives the fit quality, which is later stored as Goodness.
                    MyCvBlob Pupilla2 = PupilFinder.FindPupilBright(System.Drawing.Point.Round(Seed), ImmagineThread.Clone(), GlintBlob, minimo, massimo, out tempOut, out diff[i], 30);
                    if (Pupilla2 != null)
                    {
                        int DiametroPupilla = (int)(CvInvoke.ArcLength(Pupilla2.Contour, true) / Math.PI);
                        Pupilla2.SetContentAndIntensity(ImmagineThread.Clone());

                        pupille[i] = Pupilla2;
                        PupilGlintClass Result = new PupilGlintClass()
                        {
                            Type = TechnologyType.BRIGHT,
                            PupilBlob = Pupilla2,
                            GlintBlob1 = GlintBlob,
                            PupilDiameter = DiametroPupilla,
                            GlintBlob2 = null,
                            PupilContour = Pupilla2.Contour
                        };
                        CoppiePupillaGlint[i] = Result;
                        CoppiePupillaGlint[i].Goodness = diff[i];

                    }
                    else
                    {
                        pupille[i] = null;
                        CoppiePupillaGlint[i] = null;
                    }
                }
            }
            // A pupil fit counts as good when Goodness is below 0.025. When more than two are
            // good, the best two good ones are kept. Otherwise the
            // good ones are sorted, and the array is padded back to length 2 with nulls.
            if (DEFINITIVE)
            {
                double maxGoodness = 0.025;
                if (CoppiePupillaGlint.Where(c => c != null && c.Goodness < maxGoodness).Count() > 2)
                    CoppiePupillaGlint = CoppiePupillaGlint.Where(c => c != null && c.Goodness < maxGoodness).OrderBy(c => c.Goodness).Take(2).ToArray();
                else
                {
                    CoppiePupillaGlint = CoppiePupillaGlint.Where(c => c != null && c.Goodness < maxGoodness).OrderBy(c => c.Goodness).ToArray();
                    if (CoppiePupillaGlint.Length < 2)
                    {
                        Array.Resize(ref CoppiePupillaGlint, 2);
                    }
                }
            }
            else
                CoppiePupillaGlint = CoppiePupillaGlint.Take(2).ToArray();
        }




        #endregion

        #region OTHER METHODS

        /// <summary>
        /// Reads the CPU count and derives parallel options, turns on optimized and OpenCL code,
        /// starts the distance filter and installs the reference circle for all shape matching.
        /// </summary>
        private void _initInternalVariables()
        {
            _frameSize = FrameSize;
            NumeroCPU = Environment.ProcessorCount;
            // Parallelism is on by default only with at least 6 logical processors.
            _parallelComputation = NumeroCPU >= MinCPUForParallelism;
            _setParallelForOptions();
            CvInvoke.UseOptimized = true;
            UseOpenCL = true;
            _initFilterDistanceVariables();
            CircleMatchContour = new VectorOfPointF(Utils.GetPointsFInCircle(new CircleF(new PointF(0, 0), 30), ThresholdPupil));
            Utils.CircleShape = CircleMatchContour;
            Utils.EllipseShape = CircleMatchContour;
        }

        private void _setParallelForOptions()
        {
            OpzioniParallelFor = new ParallelOptions();
            // Example: 8 processors give 6 workers, while fewer than 6 processors, or parallelism
            // turned off, give 1.
            OpzioniParallelFor.MaxDegreeOfParallelism = (NumeroCPU >= MinCPUForParallelism && _parallelComputation) ? NumeroCPU - 2 : 1;
        }
        /// <summary>
        /// Replaces a blob's contour with NPuntiContorno points on a circle fitted to its convex
        /// hull. Contours of 4 or fewer points come back unchanged, with an empty circle.
        /// </summary>
        private VectorOfPointF _findBestContour(MyCvBlob blob, out CircleF Circle, bool IsPupil = true, int NPuntiContorno = 25)
        {
            VectorOfPointF result = blob.Contour;
            Circle = new CircleF();
            if (blob.Contour.Size > 4)
            {
                ContornoOrdinatoFConvex = CvInvoke.ConvexHull(blob.Contour.ToArray(), true);
                FitCircleClass.FindFitCircleF(ContornoOrdinatoFConvex, out Circle);
                FittingPointCollection = Utils.GetPointsFInCircle(Circle, NPuntiContorno);
                result = new VectorOfPointF(FittingPointCollection);
            }
            return result;
        }
        /// <summary>
        /// Prints only when _compilazioneAttuale is Debug.
        /// </summary>
        private void WriteOnConsole(string Testo)
        {
            if (_compilazioneAttuale == Compilazione.Debug)
            {
                Console.WriteLine(Testo);
            }
        }
        /// <summary>
        /// Builds the no-result output: empty Parameters, the UI image scaled as in
        /// GetFrameFeatures, and null PupilGlints. It counts the frame as a frame without eyes, so
        /// early exits also feed the timeout that resets the ROI.
        /// </summary>
        private ImageFeaturesClass _returnNull(out StrutturaDatiEyeTracker.Parameters PupilGlintParametri)
        {
            PupilGlintParametri = new StrutturaDatiEyeTracker.Parameters() { LeftEye = null, RightEye = null, Distance = 0 };

            if (RequestedImageUIRes.Width == 0 || RequestedImageUIRes.Height == 0)
                RequestedImageUIRes = new Size(ImageUI.Width, ImageUI.Height);

            double kRatio = (double)RequestedImageUIRes.Width / ImageUI.Width;
            Image<Gray, byte> ImmagineOut = null;

            if (kRatio < 1)
                ImmagineOut = ImageUI.Resize(kRatio, Inter.Cubic);
            else
            {
                kRatio = 1;
                ImmagineOut = ImageUI;
            }

            Size minImageSize = new Size(ImmagineOut.Width, ImmagineOut.Height);

            FramesNoEyes++;
            _totalFrames++;

            return new ImageFeaturesClass()
            {
                PupilGlints = null,
                ImageUICrosses = ImmagineOut.Bytes,
                UIResolution = minImageSize,
                ReducedImgRatio = kRatio,
                FrameNumber = _totalFrames
            };
        }

        /// <summary>
        /// Releases nothing; the static buffers stay allocated.
        /// </summary>
        void IDisposable.Dispose()
        {
        }

        #endregion
        /// <summary>
        /// Converts side-assigned pairs into Parameters. The first pair marked Left or None becomes
        /// LeftEye and the first marked Right becomes RightEye. Glint1 is filled only for DARK,
        /// because BRIGHT pairs carry a single glint. Distance is truncated to an integer. With no
        /// non-null pairs, both eyes stay null and Distance is not assigned.
        /// </summary>
        private StrutturaDatiEyeTracker.Parameters _imageFeaturesToParametri(ImageFeaturesClass In, TechnologyType Technology = TechnologyType.DARK)
        {
            StrutturaDatiEyeTracker.Parameters Par = new StrutturaDatiEyeTracker.Parameters();
            Par.LeftEye = null; Par.RightEye = null;
            PupilGlintClass[] FoundPairs = In.PupilGlints.Where(p => p != null).ToArray();
            if (FoundPairs.Length == 0)
                return Par;

            Par.Distance = (int)In.Distance;
            PupilGlintClass Sx = FoundPairs.Where(p => p.EyeSide == EyeType.Left || p.EyeSide == EyeType.None).Count() != 0 ? FoundPairs.Where(p => p.EyeSide == EyeType.Left || p.EyeSide == EyeType.None).ToArray()[0] : null;
            PupilGlintClass Dx = FoundPairs.Where(p => p.EyeSide == EyeType.Right).Count() != 0 ? FoundPairs.Where(p => p.EyeSide == EyeType.Right).ToArray()[0] : null;
            Par.Type = Technology == TechnologyType.DARK ? ParametersTechnologyType.DARK : ParametersTechnologyType.BRIGHT;
            if (Sx != null)
            {
                Par.LeftEye = new Eye()
                {
                    Glint0 = new Glint()
                    {
                        Coordinates = new PointF(Sx.GlintBlob1.Centroid.X, Sx.GlintBlob1.Centroid.Y),
                        Area = Sx.GlintBlob1.Area,
                        Diameter = Sx.GlintBlob1.BoundingBox.Width,
                    },
                    Glint1 = Technology == TechnologyType.DARK ? new Glint()
                    {
                        Coordinates = new PointF(Sx.GlintBlob2.Centroid.X, Sx.GlintBlob2.Centroid.Y),
                        Area = Sx.GlintBlob2.Area,
                        Diameter = Sx.GlintBlob2.BoundingBox.Width,
                    } : null,
                    Pupil = new Pupil()
                    {
                        Coordinates = new PointF(Sx.PupilBlob.Centroid.X, Sx.PupilBlob.Centroid.Y),
                        Area = Sx.PupilBlob.Area,
                        Diameter = Sx.PupilDiameter,
                    },
                    IsMoving = Sx.IsMoving
                };
            }
            if (Dx != null)
            {
                Par.RightEye = new Eye()
                {
                    Glint0 = new Glint()
                    {
                        Coordinates = new PointF(Dx.GlintBlob1.Centroid.X, Dx.GlintBlob1.Centroid.Y),
                        Area = Dx.GlintBlob1.Area,
                        Diameter = Dx.GlintBlob1.BoundingBox.Width,
                    },
                    Glint1 = Technology == TechnologyType.DARK ? new Glint()
                    {
                        Coordinates = new PointF(Dx.GlintBlob2.Centroid.X, Dx.GlintBlob2.Centroid.Y),
                        Area = Dx.GlintBlob2.Area,
                        Diameter = Dx.GlintBlob2.BoundingBox.Width,
                    } : null,
                    Pupil = new Pupil()
                    {
                        Coordinates = new PointF(Dx.PupilBlob.Centroid.X, Dx.PupilBlob.Centroid.Y),
                        Area = Dx.PupilBlob.Area,
                        Diameter = Dx.PupilDiameter,
                    },
                    IsMoving = Dx.IsMoving
                };
            }
            return Par;
        }

    }
}
