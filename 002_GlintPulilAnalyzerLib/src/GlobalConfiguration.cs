/*
 * Holds one process-wide flag, defaulting to true, that any caller can read or set.
 */
namespace GlintPulilAnalyzerLib
{
    internal class GlobalConfiguration
    {
        private static bool _isOldCamera = true;
        public static bool IsOldCamera { get => _isOldCamera; set => _isOldCamera = value; }
    }
}
