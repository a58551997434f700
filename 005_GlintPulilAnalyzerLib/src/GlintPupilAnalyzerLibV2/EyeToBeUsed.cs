/*
 * Four eye-selection options; Both is 0, so it is the default value.
 */
namespace GlintPupilAnalyzerLibV2
{
    public enum EyeToBeUsed
    {
        Both,
        Left,
        Right,
        LeftOrRight
    }
}
