/*
 * Checks that starting the eye tracker with a code that does not match the camera's serial throws
 * ArgumentException and leaves it unlicensed, stopped and sending no frames. The camera's folder,
 * named after the serial, holds one eye image, and its path is passed through CAMERA_FRAMES.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using EvriRex;
using Xunit;

namespace GlintPupilAnalyzer.Tests
{
    public class LorvitixSDKv3Tests
    {
        [Fact]
        public void StartWithAWrongTrackerCodeIsRefusedAndStopsTheCamera()
        {
            // The stand-in camera serves the images of the folder CAMERA_FRAMES names; its serial is the folder's name.
            var folder = Path.Combine(Path.GetTempPath(), "eyes-" + Guid.NewGuid().ToString("N"), "4242");
            Directory.CreateDirectory(folder);
            EyeImage.Bitmap(EyeImage.Frame(0, Size.Empty, EyeImage.LeftEye, EyeImage.RightEye)).Save(Path.Combine(folder, "eyes.bmp"), ImageFormat.Bmp);
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", folder);
            int frames = 0;
            LorvitixSDKv3.FrameAcquired += args => frames++;

            Assert.Throws<ArgumentException>(() => LorvitixSDKv3.InitializeEyeTracker(new Size(1920, 1080), 96, 4242));
            // Leaves time for any frame a still-running camera would raise before the count is
            // checked.
            Thread.Sleep(300);

            Assert.False(LorvitixSDKv3.IsLicensed);
            Assert.False(LorvitixSDKv3.Running);
            Assert.Equal(0, frames);
        }
    }
}
