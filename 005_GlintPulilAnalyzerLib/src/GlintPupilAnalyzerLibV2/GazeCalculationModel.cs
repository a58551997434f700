/*
 * Three gaze calculation models; None is 0, so it is the default value.
 */
namespace GlintPupilAnalyzerLibV2
{
    public enum GazeCalculationModel
    {
        None,
        Standard,
        Smart
    }
}
