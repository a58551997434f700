/*
 * Three calibration averaging choices; Mean is 0, so it is the default value.
 */
namespace GlintPupilAnalyzerLibV2
{
    public enum CalibrarionMeanCalculation
    {
        Mean,
        Mode1,
        Mode2
    }
}
