/*
 * Process-wide static settings that CalibrationData reads on every call, so a change affects every
 * target's IsCalibrationOK and Model at once; each setter clamps values that are out of range.
 */
namespace GlintPupilAnalyzerLibV2
{
    /// <summary>
    /// Definisce impostazioni globali per la calibrazione
    /// </summary>
    public static class CalibrationSettings
    {
        private static int _minCalibrationPoints = 20;


        /// <summary>
        /// Numero minimo di punti da aggiungere alla calibrazione
        /// </summary>
        public static int MinCalibrationPoints
        {
            get { return _minCalibrationPoints; }
            // Values below 15 become 15, which keeps Model's 80% threshold at 12 or more points
            // and its histogram at 4 or more buckets.
            set { _minCalibrationPoints = (value >= 15) ? value : 15; }
        }


        private static double _startTime = 0.3;


        /// <summary>
        /// Istante temporale da cui iniziare a considerare l'inizio della calibrazione
        /// </summary>
        public static double StartTime
        {
            get { return _startTime; }
            // A negative value becomes 0.1 rather than 0; for example, -1 is stored as 0.1.
            set { _startTime = (value >= 0.0) ? value : 0.1; }
        }


        private static double _realSamplesTime = 0.7;

        /// <summary>
        /// Quantità di tempo in cui ricavare i punti del glint vector
        /// </summary>
        public static double RealSampleTime
        {
            get { return _realSamplesTime; }
            // Values below 0.25 become 0.25.
            set { _realSamplesTime = (value >= 0.25) ? value : 0.25; }
        }



        private static CalibrarionMeanCalculation _calibrationMeanModality = CalibrarionMeanCalculation.Mode2;

        public static CalibrarionMeanCalculation CalibrationMeanModality
        {
            get { return _calibrationMeanModality; }
            set { _calibrationMeanModality = value; }
        }




    }


    /// <summary>
    /// Mean averages every sample in the window; Mode1 and Mode2 average only the densest histogram
    /// bucket, after one or two median passes respectively.
    /// </summary>
    public enum CalibrarionMeanCalculation
    {
        Mean = 0,

        Mode1 = 1,
        Mode2 = 2
    }


}
