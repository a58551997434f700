using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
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
            Thread.Sleep(300);

            Assert.False(LorvitixSDKv3.IsLicensed);
            Assert.False(LorvitixSDKv3.Running);
            Assert.Equal(0, frames);
        }

        [Fact]
        public void ACalibrationStartedAfterATimedOneWasStoppedGetsItsFirstTargetDone()
        {
            // The tracker as a start with an accepted code leaves it (the check refuses every code
            // here), on a camera whose 1280x720 sensor sees two eyes, drawn twice their size.
            var folder = Path.Combine(Path.GetTempPath(), "eyes-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            using (var sensor = new Bitmap(1280, 720))
            using (var g = Graphics.FromImage(sensor))
            using (var eyes = EyeImage.Bitmap(EyeImage.Frame(0, Size.Empty, EyeImage.LeftEye, EyeImage.RightEye)))
            {
                g.Clear(Color.FromArgb(150, 150, 150));
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(eyes, 0, 0, 1280, 480);
                sensor.Save(Path.Combine(folder, "eyes.bmp"), ImageFormat.Bmp);
            }
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", folder);
            typeof(LorvitixSDKv3).GetMethod("StartAcquisition", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new Size(1920, 1080), 96 });
            LorvitixSDKv3.IsLicensed = true;
            var targetDone = new ManualResetEventSlim();
            LorvitixSDKv3.CalibrationGreenPoint done = targetDone.Set;
            LorvitixSDKv3.CalibrationTargetDone += done;
            try
            {
                // A timed calibration stopped from outside, then one as the app starts it (no time per target).
                LorvitixSDKv3.StartCalibration(out _, TargetNumber.Five, TargetDuration.Two, false);
                LorvitixSDKv3.StopCalibration();
                LorvitixSDKv3.StartCalibration(out _, TargetNumber.Five, TargetDuration.Infinite, false);

                Assert.True(targetDone.Wait(15000), "the first target of the new calibration was not done");
            }
            finally
            {
                LorvitixSDKv3.CalibrationTargetDone -= done;
                LorvitixSDKv3.StopCalibration();
                LorvitixSDKv3.StopEyeTracker();
            }
        }
    }
}
