/*
 * Declares four enums with explicit numeric values.
 */
namespace GlintPulilAnalyzerLib
{
    public enum EyeToBeUsed
    {
        Both = 0,
        Left = 1,
        Right = 2,
        LeftOrRight = 3
    }

    public enum EyeType
    {
        /// <summary>
        /// None is 2, so a default EyeType of 0 is Left.
        /// </summary>
        None = 2,
        Left = 0,
        Right = 1,
        Both = 3
    }

    public enum GazeCalculationModel
    {
        None = 0,
        /// <summary>
        /// Same value as None, 0.
        /// </summary>
        Unsmoothed = None,
        Standard = 1,
        Smart = 2
    }

    public enum TechnologyType
    {
        DARK = 0,
        BRIGHT = 1
    }
}
