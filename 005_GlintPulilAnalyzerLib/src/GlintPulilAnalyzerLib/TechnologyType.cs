/*
 * Two technology kinds with implicit values: DARK is 0, BRIGHT is 1.
 */
namespace GlintPulilAnalyzerLib
{
    public enum TechnologyType
    {
        DARK,
        BRIGHT
    }
}
