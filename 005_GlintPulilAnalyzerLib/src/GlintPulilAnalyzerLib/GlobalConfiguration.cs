/*
 * Holds one static, process-wide flag, IsOldCamera, backed by a private field that starts true.
 */
namespace GlintPulilAnalyzerLib
{
    internal class GlobalConfiguration
    {
        public static bool IsOldCamera
        {
            get { return _isOldCamera; }
            set { _isOldCamera = value; }
        }
        private static bool _isOldCamera = true;
    }
}
