/*
 * Declares eye choices with explicit values; Left is 0, so default(EyeType) is Left.
 */
namespace GlintPulilAnalyzerLib {
    public enum EyeType {
        None = 2,
        Left = 0,
        Right = 1,
        Both = 3
    }
}
