/*
 * Process-wide calibration parameters read by every CalibrationData instance, so a change affects
 * all later IsCalibrationOK and Model calls. The setters clamp their input instead of rejecting
 * it.
 */
using CameraAcquisitionLib;

namespace GlintPulilAnalyzerLib
{
    public static class CalibrationSettings
    {
        private static int _minCalibrationPoints = 20;
        private static double _startTime = 0.3;
        private static double _realSamplesTime = 0.7;
        private static CalibrarionMeanCalculation _calibrationMeanModality = CalibrarionMeanCalculation.Mode2;

        public static int MinCalibrationPoints
        {
            get
            {
                return _minCalibrationPoints;
            }
            set
            {
                // Values below 15 become 15, so the 80% check in Model never asks for fewer than
                // 12 samples.
                _minCalibrationPoints = value >= 15 ? value : 15;
            }
        }

        public static double StartTime
        {
            get
            {
                return _startTime;
            }

            set
            {
                // A negative start time is replaced by 0.1 rather than 0, while 0 itself is kept.
                _startTime = value >= 0 ? value : 0.1;
            }
        }

        public static double RealSampleTime
        {
            get
            {
                return _realSamplesTime;
            }

            set
            {
                // Anything below 0.25 is raised to 0.25.
                _realSamplesTime = value >= 0.25 ? value : 0.25;
            }
        }

        public static int TimestampDen { get; set; } = 100;


        public static CalibrarionMeanCalculation CalibrationMeanModality
        {
            get
            {
                return _calibrationMeanModality;
            }

            set
            {
                _calibrationMeanModality = value;
            }
        }
    }
}
