/*
 * Stores the samples gathered while the user looks at one calibration target and reduces them to a
 * single representative glint vector. AddGlintVector appends a glint vector, an eye position and a
 * raw camera timestamp to three parallel lists. Model reads the global CalibrationSettings to skip
 * the first StartTime seconds and take a window of about MinCalibrationPoints samples. It then
 * median-filters that window and averages it by the configured modality, returning X, Y and their
 * squares. IsCalibrationOK uses the same time settings to judge whether enough samples arrived
 * after the start time. CalibrationDataResults carries per-target results for the left and right
 * eye, and ModelCoordinates is the value that Model returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization.Formatters.Binary;

using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

using System.Drawing;

using GlintPulilAnalyzerLib;

namespace GlintPupilAnalyzerLibV2
{
    /// <summary>
    /// Per-target result record; the nullable members let a missing left or right value be stored
    /// as null rather than as zero.
    /// </summary>
    [Serializable]
    public class CalibrationDataResults
    {
        public Point ScreenCoordinates
        {
            get;
            set;
        }


        public double? ResultLeft
        {
            get;
            set;
        }


        public double? ResultRight
        {
            get;
            set;
        }


        public Point? ResultantPointLeft
        {
            get;
            set;
        }


        public Point? ResultantPointRight
        {
            get;
            set;
        }
    }




    /// <summary>
    /// GlintVectorData, EyePositions and SampleTimes are parallel lists that are filled only
    /// together by AddGlintVector, so index i in each refers to the same frame.
    /// </summary>
    [Serializable]
    internal class CalibrationData
    {

        #region Eye Position Data

        /// <summary>
        /// Mantiene i dati dei glint vector
        /// </summary>
        public List<PointF> GlintVectorData = new List<PointF>();

        /// <summary>
        /// Tengo i campioni con il timestamp. I campioni con timestamps sono utilizzati 
        /// per fissare l'ultimo sample (maggiore) che possiede il maglior contributo.
        /// </summary>
        private List<double> SampleTimes = new List<double>();

        /// <summary>
        /// Tengo i campioni della posizione dell'occhio con il timestamp. La posizione dell'occhio può essere mediata
        /// sovrapponendo alla posizione attuale della posizione precencente registrata per quella calibrazione
        /// </summary>
        private List<PointF> EyePositions = new List<PointF>();

        /// <summary>
        /// Mantiene le posizioni del glint vector utilizzate per la calibrazione
        /// </summary>
        public List<PointF> GlintVectorDataForCalibration = null;


        /// <summary>
        /// Mantiene le posizioni del glint vector filtrate
        /// </summary>
        public List<PointF> GlintVectorDataFiltered = null;
        
        #endregion


        private float dpiX = 1.0f;

        private float dpiY = 1.0f;




        public Point ScreenCoordinates
        {
            get;
            set;
        }



        /// <summary>
        /// Selects which Utils timestamp conversion IsCalibrationOK and Model apply to SampleTimes.
        /// </summary>
        public CameraAcquisitionLib.CameraFrameSource _cameraSource = CameraAcquisitionLib.CameraFrameSource.Do3ThinkCamSyncEyeTracker;
        public CameraAcquisitionLib.CameraFrameSource CameraSource
        {
            get { return _cameraSource; }
        }



        public CalibrationData(Point ScreenCoordinates, float dpiX = 1.0f, float dpiY = 1.0f, CameraAcquisitionLib.CameraFrameSource CameraSource = CameraAcquisitionLib.CameraFrameSource.Do3ThinkCamSyncEyeTracker)
        {
            this._cameraSource = CameraSource;

            this.ScreenCoordinates = ScreenCoordinates;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }





        /// <summary>
        /// Appending to all three lists in one call keeps them the same length; SampleTime is a raw
        /// camera timestamp that is later taken relative to the first sample.
        /// </summary>
        public void AddGlintVector( PointF GlintVector , PointF EyePosition , double SampleTime )
        {
            GlintVectorData.Add(GlintVector);
            EyePositions.Add(EyePosition);
            SampleTimes.Add(SampleTime);
        }


        public void ClearCalibrationData()
        {
            GlintVectorData.Clear();
            EyePositions.Clear();
            SampleTimes.Clear();
            _calibrationPercentage1cm = null;
            _calibrationPercentage3cm = null;
        }



        /// <summary>
        /// PointF.Empty marks "not yet computed", so an average that really is (0,0) is recomputed
        /// on every read.
        /// </summary>
        private PointF _averageEyePosition = PointF.Empty;

        public PointF AverageEyePosition
        {
            get
            {
                // Computed lazily on first read once samples exist, then cached.
                if (_averageEyePosition == PointF.Empty && N > 0)
                {
                    double mx = 0, my = 0;
                    List<double> xy = new List<double>();
                    List<double> xx = new List<double>();

                    foreach (var p in EyePositions)
                    {
                        mx += p.X;
                        my += p.Y;
                        xy.Add(p.X);
                        xx.Add(p.Y);
                    }

                    var OutX = MathNet.Numerics.Statistics.StreamingStatistics.MeanStandardDeviation(xy);
                    var OutY = MathNet.Numerics.Statistics.StreamingStatistics.MeanStandardDeviation(xx);

                    // Each axis is trimmed on its own to values within one sample standard
                    // deviation of its mean; e.g. X = 10, 12, 14, 40 gives mean 19 and std about
                    // 14.1, so 40 is dropped and the average is 12.
                    xy = xy.Where(v => v <= OutX.Item1 + OutX.Item2 && v >= OutX.Item1 - OutX.Item2).ToList();
                    xx = xx.Where(v => v <= OutY.Item1 + OutY.Item2 && v >= OutY.Item1 - OutY.Item2).ToList();
                    
                    _averageEyePosition = new PointF { X = (float)MathNet.Numerics.Statistics.StreamingStatistics.Mean(xy), Y = (float)MathNet.Numerics.Statistics.StreamingStatistics.Mean(xx) };
                }
                return _averageEyePosition;
            }
        }



        /// <summary>
        /// Counts GlintVectorData only, relying on the lists staying parallel.
        /// </summary>
        public int N
        {
            get
            {
                return GlintVectorData.Count;
            }
        }




        /// <summary>
        /// Counts samples whose time since the first sample, in seconds, exceeds StartTime; on an
        /// empty list the filter never runs, the count is 0 and the result is false because
        /// MinCalibrationPoints is at least 15.
        /// </summary>
        public bool IsCalibrationOK
        {
            get
            {
                int L = 0;

                if (_cameraSource != CameraAcquisitionLib.CameraFrameSource.Do3ThinkCamSyncEyeTracker)
                    L = SampleTimes.Where(v => Utils.Do3ThinkCameraTimestampToSeconds(v - SampleTimes[0]) - CalibrationSettings.StartTime > 0).Count();
                else
                    L = SampleTimes.Where(v => Utils.PGRCameraTimestampToSeconds(v - SampleTimes[0]) - CalibrationSettings.StartTime > 0).Count();

                return L >= CalibrationSettings.MinCalibrationPoints;
            }
        }



        /// <summary>
        /// Set only from outside; ClearCalibrationData resets it to null together with the 3 cm
        /// value.
        /// </summary>
        private double? _calibrationPercentage1cm = null;

        public double? CalibrationPercentage1cm
        {
            get { return _calibrationPercentage1cm; }
            set { _calibrationPercentage1cm = value; }
        }



        private double? _calibrationPercentage3cm = null;
        public double? CalibrationPercentage3cm
        {
            get { return _calibrationPercentage3cm; }
            set { _calibrationPercentage3cm = value; }
        }



        /// <summary>
        /// The getter maps both null and (0,0) to null, so a result exactly at the screen origin
        /// reads as no result.
        /// </summary>
        private Point? _resultantPoint = Point.Empty;

        public Point? ResultantPoint
        {
            get { return (!_resultantPoint.HasValue || _resultantPoint.Value.IsEmpty) ? null : _resultantPoint; }
            set { _resultantPoint = value; }
        }



        /// <summary>
        /// Every read recomputes the value and overwrites GlintVectorDataForCalibration, and it
        /// throws when fewer than 80% of MinCalibrationPoints fall in the window.
        /// </summary>
        public  ModelCoordinates Model
        {
            get
            {
                double x = 0.0, y = 0.0;
             
                int minPoints = CalibrationSettings.MinCalibrationPoints;
                double startTime = CalibrationSettings.StartTime;
                double sampleTimes = CalibrationSettings.RealSampleTime;

                int PPOS = 0;

                // PPOS is the index of the last sample at or before StartTime; it is -1 only for
                // an empty list, because the first sample is always at 0 seconds.
                if (_cameraSource != CameraAcquisitionLib.CameraFrameSource.Do3ThinkCamSyncEyeTracker)
                    PPOS = SampleTimes.FindLastIndex(dt => Utils.Do3ThinkCameraTimestampToSeconds(dt - SampleTimes[0]) <= startTime);
                else
                    PPOS = SampleTimes.FindLastIndex(dt => Utils.PGRCameraTimestampToSeconds(dt - SampleTimes[0]) <= startTime);



                // Example: 30 samples, PPOS 5 and minPoints 20 give POS 25, so Take(25).Skip(5)
                // keeps indices 5 to 24, i.e. 20 points; with 22 samples POS is clamped to 21 and
                // 16 points remain.
                int POS = PPOS + minPoints;
                POS = (POS >= SampleTimes.Count) ? SampleTimes.Count - 1 : POS;
                

                var validPointsArray = GlintVectorData.Take(POS).Skip(PPOS).ToArray();

                // With minPoints 20 the threshold is 16 points; an empty list clamps POS to -1,
                // Take yields nothing and this throws.
                if(validPointsArray.Length < minPoints * 0.8)
                    throw new Exception("Not enough points for calibration");

                List<double> listX = new List<double>();
                List<double> listY = new List<double>();

                foreach (var p in validPointsArray)
                {
                    x += p.X;
                    y += p.Y;

                    listX.Add(p.X);
                    listY.Add(p.Y);
                }


                // A window-3 median filter per axis removes single-sample spikes; Mode2 runs a
                // second pass over the already filtered output.
                MathNet.Filtering.Median.OnlineMedianFilter md__x, md__y;
                md__x = new MathNet.Filtering.Median.OnlineMedianFilter(3);
                md__y = new MathNet.Filtering.Median.OnlineMedianFilter(3);

                var outX = md__x.ProcessSamples(listX.ToArray());
                var outY = md__y.ProcessSamples(listY.ToArray());


                if (CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mode2)
                {
                    MathNet.Filtering.Median.OnlineMedianFilter md_2_x, md_2_y;
                    md_2_x = new MathNet.Filtering.Median.OnlineMedianFilter(3);
                    md_2_y = new MathNet.Filtering.Median.OnlineMedianFilter(3);

                    outX = md_2_x.ProcessSamples(outX);
                    outY = md_2_y.ProcessSamples(outY);
                }


                GlintVectorDataForCalibration = validPointsArray.ToList();


                // Mode-like estimate: the filtered values go into Count/3 buckets, the fullest
                // bucket is picked, and only its values are averaged. Because at least 12 points
                // reach here, there are at least 4 buckets.
                if (CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mode1 || CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mode2)
                {
                    #region MODALITA 1 O 2

                    var Out_Std_x = MathNet.Numerics.Statistics.StreamingStatistics.MeanStandardDeviation(listX);
                    var Out_Std_y = MathNet.Numerics.Statistics.StreamingStatistics.MeanStandardDeviation(listY);

                    int Buckets = validPointsArray.Count() / 3;


                    MathNet.Numerics.Statistics.Histogram histX = new MathNet.Numerics.Statistics.Histogram(outX, Buckets);
                    MathNet.Numerics.Statistics.Histogram histY = new MathNet.Numerics.Statistics.Histogram(outY, Buckets);

                    List<MathNet.Numerics.Statistics.Bucket> bucketsX = new List<MathNet.Numerics.Statistics.Bucket>();
                    List<MathNet.Numerics.Statistics.Bucket> bucketsY = new List<MathNet.Numerics.Statistics.Bucket>();

                    for (int i = 0; i < Buckets; i++)
                    {
                        bucketsX.Add(histX[i]);
                        bucketsY.Add(histY[i]);
                    }


                    // OrderByDescending is stable, so among buckets with equal counts the
                    // lowest-range one wins.
                    var maxXBucket = bucketsX.OrderByDescending(b => b.Count).ToArray()[0];
                    var maxYBucket = bucketsY.OrderByDescending(b => b.Count).ToArray()[0];

                    var validXCollection = outX.Where(v => v >= maxXBucket.LowerBound && v <= maxXBucket.UpperBound).ToArray();
                    var validYCollection = outY.Where(v => v >= maxYBucket.LowerBound && v <= maxYBucket.UpperBound).ToArray();

                    
                    x = MathNet.Numerics.Statistics.StreamingStatistics.Mean(validXCollection);
                    y = MathNet.Numerics.Statistics.StreamingStatistics.Mean(validYCollection);
                    #endregion
                }
                else if (CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mean)
                {
                    #region METODO MEDIO
                    // The Mean modality averages the raw window, not the median-filtered values.
                    x = MathNet.Numerics.Statistics.StreamingStatistics.Mean(listX);
                    y = MathNet.Numerics.Statistics.StreamingStatistics.Mean(listY);
                    #endregion
                }


                // X2 and Y2 are the squares used by the x² and y² terms of GazePointModel's
                // five-coefficient polynomial.
                return new ModelCoordinates { X = x, Y = y , X2 = x * x, Y2 = y * y };
            }
        }
    }

    class ModelCoordinates
    {
        public double X
        {
            get;
            set;
        }


        public double Y
        {
            get;
            set;
        }


        public double X2
        {
            get;
            set;
        }


        public double Y2
        {
            get;
            set;
        }
    }
}
