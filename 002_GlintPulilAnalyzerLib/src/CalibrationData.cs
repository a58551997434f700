/*
 * Collects the samples recorded while one screen fixation point is shown and reduces them to one
 * calibration value for that point. AddGlintVector appends a glint vector, an eye position and a
 * camera timestamp to three parallel lists, which ClearCalibrationData empties together.
 * IsCalibrationOK and the Model getter both measure time from the first timestamp, using the
 * conversion that matches the camera source. Both skip the settling period set in the static
 * CalibrationSettings. Model then median-filters the window that follows and averages it by the
 * chosen modality, while AverageEyePosition caches a one-sigma trimmed mean of the eye positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using MathNet.Numerics.Statistics;
using MathNet.Filtering;
using MathNet.Filtering.Median;
using CameraAcquisitionLib;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Marked serializable so instances can be stored in GazePointStatusToSaveModel.
    /// </summary>
    [Serializable]
    class CalibrationData
    {
        /// <summary>
        /// Contiene la lista associata ad ogni singolo punto di calibrazione del dataset in questione
        /// </summary>
        private List<PointF> EyePositions = new List<PointF>();
        /// <summary>
        /// Raw camera timestamps, one per glint vector. Only differences from the first entry are
        /// converted to seconds, so their absolute origin does not matter.
        /// </summary>
        private List<double> SampleTimes = new List<double>();
        public List<PointF> GlintVectorData = new List<PointF>();
        /// <summary>
        /// Set by the Model getter to the window of glint vectors it averaged, and null until Model
        /// has been read.
        /// </summary>
        public List<PointF> GlintVectorDataForCalibration;
        public List<PointF> GlintVectorDataFiltered;

        /// <summary>
        /// Decides which timestamp conversion IsCalibrationOK and Model use.
        /// </summary>
        public CameraFrameSource _cameraSource = CameraFrameSource.SideCamNoIR;
        #region Initialization methods

        float dpiX = 1;
        float dpiY = 1;
        


        /// <summary>
        /// Constructor of the data list
        /// </summary>
        /// <param name="ScreenCoordinates">the point's screen coordinates</param>
        public CalibrationData(Point ScreenCoordinates, float dpiX = 1, float dpiY = 1, CameraFrameSource CameraSource = CameraFrameSource.SideCamNoIR)
        {
            this._cameraSource = CameraSource;
            this.ScreenCoordinates = ScreenCoordinates;
            this.dpiX = dpiX;
            this.dpiY = dpiY;
        }

        /// <summary>
        /// add data in the form of glint vector
        /// </summary>
        /// <param name="GlintVector">the glint vector measured</param>
        /// <param name="EyePosition">the eye position measured</param>
        public void AddGlintVector(PointF GlintVector, PointF EyePosition, double SampleTime)
        {
            // The three Add calls keep index i of each list describing the same sample.
            // IsCalibrationOK and Model rely on SampleTimes and GlintVectorData lining up this
            // way.
            GlintVectorData.Add(GlintVector);
            EyePositions.Add(EyePosition);
            SampleTimes.Add(SampleTime);
        }

        /// <summary>
        /// The cached average eye position is kept.
        /// </summary>
        public void ClearCalibrationData()
        {
            GlintVectorData.Clear();
            EyePositions.Clear();
            SampleTimes.Clear();
            // The percentages describe the samples being removed, so they are reset with them.
            _calibrationPercentage1cm = null;
            _calibrationPercentage3cm = null;
        }

        #endregion

        #region properties
        /// <summary>
        /// Gets or sets the coordinates of the fixation point on the screen
        /// </summary>
        public Point ScreenCoordinates
        {
            get;
            set;
        }

        public CameraFrameSource CameraSource
        {
            get
            {
                return _cameraSource;
            }
        }

        /// <summary>
        /// Gets the average eye position 
        /// </summary>
        public PointF AverageEyePosition
        {
            get
            {
                // The cache is rebuilt only while it still equals PointF.Empty (0,0) and samples
                // exist, so a true average of exactly (0,0) is recomputed on every read.
                if (_averageEyePosition == PointF.Empty && N > 0)
                {
                    double sumdx = 0;
                    double sumdy = 0;
                    List<double> allx = new List<double>();
                    List<double> ally = new List<double>();

                    foreach (var gv in EyePositions)
                    {
                        sumdx += gv.X;
                        sumdy += gv.Y;
                        allx.Add(gv.X);
                        ally.Add(gv.Y);
                    }

                    var meanX = MathNet.Numerics.Statistics.StreamingStatistics.MeanStandardDeviation(allx);
                    var meanY = MathNet.Numerics.Statistics.StreamingStatistics.MeanStandardDeviation(ally);

                    // Each axis is trimmed on its own to values within one standard deviation of
                    // its mean. For example, X values 1, 2, 3, 10 have mean 4 and a deviation of
                    // about 4.1, so 10 is dropped and the X result is 2.
                    allx = allx.Where(v => v <= meanX.Item1 + meanX.Item2 && v >= meanX.Item1 - meanX.Item2).ToList();
                    ally = ally.Where(v => v <= meanY.Item1 + meanY.Item2 && v >= meanY.Item1 - meanY.Item2).ToList();

                    _averageEyePosition = new PointF() { X = (float)allx.Mean(), Y = (float)ally.Mean() };
                }

                return _averageEyePosition;
            }
        }

        private PointF _averageEyePosition = PointF.Empty;

        /// <summary>
        /// Gets the events recorded
        /// </summary>
        public int N
        {
            get
            {
                // Counts glint vectors. EyePositions and SampleTimes hold the same count as long
                // as only AddGlintVector and ClearCalibrationData change the lists.
                return GlintVectorData.Count;
            }
        }

        /// <summary>
        /// Get if the calibration go well
        /// </summary>
        public bool IsCalibrationOK
        {
            get
            {
                int count = 0;

                // SideCamNoIR timestamps go through PGRCameraTimestampToSeconds, and every other
                // source through Do3ThinkCameraTimestampToSeconds.
                if (_cameraSource != CameraFrameSource.SideCamNoIR)
                {
                    // Counts samples taken strictly after StartTime seconds from the first one.
                    // With the defaults, at least 20 samples must arrive after the first 0.3 s,
                    // and an empty list gives a count of 0 and so false.
                    count = SampleTimes.Where(v => Utils.Do3ThinkCameraTimestampToSeconds(v - SampleTimes[0]) - CalibrationSettings.StartTime > 0).Count();
                }
                else
                {
                    count = SampleTimes.Where(v => Utils.PGRCameraTimestampToSeconds(v - SampleTimes[0]) - CalibrationSettings.StartTime > 0).Count();
                }

                return count >= CalibrationSettings.MinCalibrationPoints;
            }
        }

        private double? _calibrationPercentage1cm = null;

        public double? CalibrationPercentage1cm
        {
            get
            {
                return _calibrationPercentage1cm;
            }

            set
            {
                _calibrationPercentage1cm = value;
            }
        }


        private double? _calibrationPercentage3cm = null;

        public double? CalibrationPercentage3cm
        {
            get
            {
                return _calibrationPercentage3cm;
            }

            set
            {
                _calibrationPercentage3cm = value;
            }
        }



        /// <summary>
        /// Empty until a result is set; the getter gives null for Empty as for null.
        /// </summary>
        private Point? _resultantPoint = Point.Empty; 

        public Point? ResultantPoint
        {
            get
            {
                if (_resultantPoint?.IsEmpty == false)
                {
                    return _resultantPoint;
                }

                return null;
            }

            set
            {
                _resultantPoint = value;
            }
        }

        public ModelCoordinates Model
        {
            get
            {
                #region Get Point coordinates as Model from various glintVectors

                double sumX = 0;
                double sumY = 0;
                int SetSizeFromSettingsFile = CalibrationSettings.MinCalibrationPoints;
                double startTime = CalibrationSettings.StartTime;
                double realSampleTime = CalibrationSettings.RealSampleTime;
                

                int index = 0;

                if (_cameraSource != CameraFrameSource.SideCamNoIR)
                {
                    // index is the last sample still inside the settling period. The first sample
                    // is 0 s from itself, so index is at least 0 whenever samples exist, because
                    // the StartTime setter never stores a negative value.
                    index = SampleTimes.FindLastIndex(dt => (Utils.Do3ThinkCameraTimestampToSeconds(dt - SampleTimes[0])) <= startTime);
                }
                else
                {
                    index = SampleTimes.FindLastIndex(dt => (Utils.PGRCameraTimestampToSeconds(dt - SampleTimes[0])) <= startTime);
                }

                

                // The window holds SetSizeFromSettingsFile samples starting at index, capped at
                // the last index. For example, index 10 with 20 points and 25 samples is capped at
                // 24, so Take and Skip keep samples 10 to 23, which is 14 values.
                int OnlineMedianFilterBoundary = index + SetSizeFromSettingsFile;
                OnlineMedianFilterBoundary = OnlineMedianFilterBoundary >= SampleTimes.Count
                                                ? SampleTimes.Count - 1
                                                : OnlineMedianFilterBoundary;



                PointF[] range = GlintVectorData.Take(OnlineMedianFilterBoundary)
                                               .Skip(index)
                                               .ToArray();

                // At least 80% of the configured count is required, which is 16 of 20 by default.
                // The 14 samples in the example above would throw NotEnoughPointException with "14
                // / 20" as its point data.
                if (range.Length < SetSizeFromSettingsFile * 0.8)
                {
                    throw new NotEnoughPointException("Not enough points for calibration ",
                        string.Format("{0} / {1}", range.Length, SetSizeFromSettingsFile));
                }




                List<double> eye_positions_x = new List<double>();
                List<double> eye_positions_y = new List<double>();


                foreach (var gv in range)
                {
                    sumX += gv.X;
                    sumY += gv.Y;

                    eye_positions_x.Add(gv.X);
                    eye_positions_y.Add(gv.Y);

                }

                

                // Width-3 median filters run over each axis of the window. Mode2 passes their
                // output through a second, fresh pair, so the data is smoothed twice.
                var eye_x_filter = new OnlineMedianFilter(3);
                var eye_y_filter = new OnlineMedianFilter(3);
                var eye_x_filter2 = new OnlineMedianFilter(3);
                var eye_y_filter2 = new OnlineMedianFilter(3);
                var filteredPointsX = eye_x_filter.ProcessSamples(eye_positions_x.ToArray());
                var filteredPointsY = eye_y_filter.ProcessSamples(eye_positions_y.ToArray());

                if (CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mode2)
                {
                    filteredPointsX = eye_x_filter2.ProcessSamples(filteredPointsX);
                    filteredPointsY = eye_y_filter2.ProcessSamples(filteredPointsY);
                }

                

                GlintVectorDataForCalibration = range.ToList();
                #endregion
                if (CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mode1 || CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mode2)
                {
                    #region Remove wrong values

                    var stats_x = eye_positions_x.MeanStandardDeviation();
                    var stats_y = eye_positions_y.MeanStandardDeviation();

                    // One histogram bucket is made per three samples, so 20 samples give 6 buckets
                    // over the filtered range of each axis.
                    int divider = range.Length / 3;

                    var histogram_x = new MathNet.Numerics.Statistics.Histogram(filteredPointsX, divider);
                    var histogram_y = new MathNet.Numerics.Statistics.Histogram(filteredPointsY, divider);

                    List<MathNet.Numerics.Statistics.Bucket> buckets_x = new List<Bucket>();
                    List<MathNet.Numerics.Statistics.Bucket> buckets_y = new List<Bucket>();

                    for (int i = 0; i < divider; i++)
                    {
                        buckets_x.Add(histogram_x[i]);
                        buckets_y.Add(histogram_y[i]);
                    }

                    // The fullest bucket is taken as the fixation cluster. OrderByDescending is
                    // stable, so on a tie the earlier bucket wins.
                    var bucketX = buckets_x.OrderByDescending(b => b.Count).ToArray()[0];
                    var bucketY = buckets_y.OrderByDescending(b => b.Count).ToArray()[0];

                    var newFilteredx = filteredPointsX.Where(v => v >= bucketX.LowerBound && v <= bucketX.UpperBound).ToArray();
                    var newFilteredy = filteredPointsY.Where(v => v >= bucketY.LowerBound && v <= bucketY.UpperBound).ToArray();

                    // The result is the mean of the filtered values inside that bucket, so values
                    // falling in other buckets do not shift it. This replaces the running sums
                    // computed above.
                    sumX = newFilteredx.Mean();
                    sumY = newFilteredy.Mean();

                    #endregion
                }
                else if(CalibrationSettings.CalibrationMeanModality == CalibrarionMeanCalculation.Mean)
                {
                    // Mean averages the raw window without median filtering or bin selection.
                    sumX = eye_positions_x.Mean();
                    sumY = eye_positions_y.Mean();
                }

                

                // For a modality other than Mode1, Mode2 or Mean, X and Y are still the plain sums
                // of the window. X2 and Y2 are squares, so X 0.5 gives X2 0.25.
                return new ModelCoordinates()
                {
                    X = sumX,
                    Y = sumY,
                    X2 = sumX * sumX,
                    Y2 = sumY * sumY
                };
                #endregion
            }
        }
    }
}
