// Stand-in for Xamarin.Essentials: no screen is drawn here, so capture is not supported, as on a platform without one.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum ScreenshotFormat { Png, Jpeg }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException(string message) : base(message) { }
    }

    public class ScreenshotResult
    {
        public Task<Stream> OpenReadAsync(ScreenshotFormat format = ScreenshotFormat.Png) => throw new FeatureNotSupportedException("No screen to capture.");
    }

    public static class Screenshot
    {
        public static bool IsCaptureSupported => false;

        public static Task<ScreenshotResult> CaptureAsync() => throw new FeatureNotSupportedException("No screen to capture.");
    }
}
