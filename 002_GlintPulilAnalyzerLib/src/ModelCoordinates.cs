/*
 * Mean X and Y of one calibration point plus their squares, as built by CalibrationData.Model.
 */
namespace GlintPulilAnalyzerLib
{
    class ModelCoordinates
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double X2 { get; set; }
        public double Y2 { get; set; }
    }
}
