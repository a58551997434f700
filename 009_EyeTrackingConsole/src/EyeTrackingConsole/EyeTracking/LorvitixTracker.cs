using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using EvriRex;
using Windows.Foundation.Collections;

namespace EyeTrackingConsole.EyeTracking
{
    /// <summary>
    /// The console's side of the tracker facade (LorvitixSDKv3): starts it with the app's tracker
    /// code, passes on its settings and runs its calibration; its frames go to the app as pupils
    /// and, while the app's monitor asks for them, as camera images, and its calibration targets
    /// and results as the messages the calibration page reads, in the app's units (96 dpi).
    /// </summary>
    internal static class LorvitixTracker
    {
        const string CalibrationFile = "calibration.dat";

        /// <summary>The user's calibration folder, named by StartTracking: a finished calibration is kept there.</summary>
        static string calibrationFolder;
        static bool firstTarget;

        /// <summary>True while the app's monitor shows the camera's images.</summary>
        public static bool SendImages;

        /// <summary>The facade's events are followed from the first use of this class on.</summary>
        static LorvitixTracker()
        {
            LorvitixSDKv3.FrameAcquired += FrameAcquired;
            LorvitixSDKv3.MoveTarget += MoveTarget;
            LorvitixSDKv3.CalibrationTargetDone += () => Send(new ValueSet { { "data", "calibrationTargetDone" } });
            LorvitixSDKv3.CalibrationComplete += CalibrationComplete;
        }

        /// <summary>
        /// Starts the tracker on the screen with the code given; a code the tracker refuses is told
        /// to the app. A started tracker takes the calibration kept in the user's folder.
        /// </summary>
        public static void Start(string trackerCode, string userCalibrationPath)
        {
            calibrationFolder = userCalibrationPath;
            int.TryParse(trackerCode, out int code);
            try
            {
                LorvitixSDKv3.InitializeEyeTracker(Program.eyeTrackerHelper.RealResolution, Program.eyeTrackerHelper.Dpi, code);
            }
            catch (ArgumentException)
            {
                Send(new ValueSet { { "data", "incorrectTrackerCode" } });
                return;
            }
            var file = Path.Combine(calibrationFolder ?? "", CalibrationFile);
            if (File.Exists(file))
                LorvitixSDKv3.LoadCalibration(File.ReadAllLines(file).Select(Convert.FromBase64String).ToArray(), out _);
        }

        /// <summary>
        /// The tracker's settings the app sends (Gain, FPS, Smoothness, SelectedTrackingEyes, in any
        /// case), while it runs.
        /// </summary>
        public static void ApplySetting(string name, object value)
        {
            if (!LorvitixSDKv3.Running) return;
            switch (name.ToLowerInvariant())
            {
                case "gain": LorvitixSDKv3.Gain = Convert.ToDouble(value); break;
                case "fps": LorvitixSDKv3.FrameRate = Convert.ToDouble(value); break;
                case "smoothness": LorvitixSDKv3.Smoothness = Convert.ToInt32(value); break;
                case "selectedtrackingeyes": LorvitixSDKv3.EyesToTrack = (EyeToBeUsed)Convert.ToInt32(value); break;
            }
        }

        /// <summary>The monitor's size: the camera's images are reduced to it.</summary>
        public static void SetImageSize(int width, int height)
        {
            if (LorvitixSDKv3.Running) LorvitixSDKv3.ImageUIResolution = new Size(width, height);
        }

        /// <summary>Targets at the screen's edges, their number (5, 9 or 16) and time (0: until each has its samples) from the app.</summary>
        public static void StartCalibration(int targets, int duration)
        {
            firstTarget = true;
            LorvitixSDKv3.StartCalibration(out _, (TargetNumber)targets, (TargetDuration)duration, false);
        }

        /// <summary>
        /// The app answers once its target has reached the point, so the facade's wait for the
        /// user's gaze starts from there.
        /// </summary>
        static void MoveTarget(Point target)
        {
            var message = new ValueSet { { "data", "calibrationMove" }, { "targetX", Dip(target.X) }, { "targetY", Dip(target.Y) }, { "firstTarget", firstTarget } };
            firstTarget = false;
            Program.connection?.SendMessageAsync(message).AsTask().Wait();
        }

        /// <summary>The ratings and, for each target, its point, its results and where each eye was seen looking; the calibration is kept for the next start.</summary>
        static void CalibrationComplete(CalibrationDoneArgs args)
        {
            var message = new ValueSet { { "data", "calibrationDone" }, { "globalRating", args.CalibrationRating }, { "lRating", args.LeftRating }, { "rRating", args.RightRating } };
            for (int i = 0; i < args.CalibrationResultPoints.Length; i++)
            {
                var result = args.CalibrationResultPoints[i];
                message[$"coordinatePoint{i}X"] = Dip(result.ScreenCoordinates.X);
                message[$"coordinatePoint{i}Y"] = Dip(result.ScreenCoordinates.Y);
                message[$"resultPoint{i}ResultLeft"] = result.ResultLeft;
                message[$"resultPoint{i}ResultRight"] = result.ResultRight;
                message[$"resultPoint{i}LeftEyeX"] = Dip(result.ResultantPointLeft.X);
                message[$"resultPoint{i}LeftEyeY"] = Dip(result.ResultantPointLeft.Y);
                message[$"resultPoint{i}RightEyeX"] = Dip(result.ResultantPointRight.X);
                message[$"resultPoint{i}RightEyeY"] = Dip(result.ResultantPointRight.Y);
            }
            Send(message);
            if (calibrationFolder != null && args.CalibrationData != null)
            {
                Directory.CreateDirectory(calibrationFolder);
                File.WriteAllLines(Path.Combine(calibrationFolder, CalibrationFile), args.CalibrationData.Select(Convert.ToBase64String));
            }
        }

        /// <summary>
        /// The pupils as fractions of the camera's image, and the image itself (JPEG) with the
        /// camera window's offset in the image's pixels.
        /// </summary>
        static void FrameAcquired(FrameAcquiredArgs args)
        {
            var plot = args.ImagePlot;
            float width = (float)(plot.Width / plot.ReduceRatio), height = (float)(plot.Height / plot.ReduceRatio);
            var pupils = new ValueSet { { "data", "pupils" }, { "leftPupilPresent", args.LeftEye != null }, { "rightPupilPresent", args.RightEye != null }, { "ScreenDistance", args.ScreenDistance } };
            if (args.LeftEye != null)
            {
                pupils["leftPupilX"] = args.LeftEye.Pupil.Coordinates.X / width;
                pupils["leftPupilY"] = args.LeftEye.Pupil.Coordinates.Y / height;
            }
            if (args.RightEye != null)
            {
                pupils["rightPupilX"] = args.RightEye.Pupil.Coordinates.X / width;
                pupils["rightPupilY"] = args.RightEye.Pupil.Coordinates.Y / height;
            }
            Send(pupils);
            if (SendImages)
                Send(new ValueSet { { "data", "coordinates" }, { "img", plot.ImageData == null ? "empty" : Convert.ToBase64String(Jpeg(plot)) }, { "roi_y", (int)(LorvitixSDKv3.ROI.Y * plot.ReduceRatio) }, { "frame_width", plot.Width } });
        }

        static byte[] Jpeg(ImagePlot plot)
        {
            using (var bitmap = new Bitmap(plot.Width, plot.Height, PixelFormat.Format24bppRgb))
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, plot.Width, plot.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
                var row = new byte[data.Stride];
                int stride = plot.ImageData.Length / plot.Height;
                for (int y = 0; y < plot.Height; y++)
                {
                    for (int x = 0; x < plot.Width; x++)
                        row[3 * x] = row[3 * x + 1] = row[3 * x + 2] = plot.ImageData[y * stride + x];
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bitmap.UnlockBits(data);
                var jpeg = new MemoryStream();
                var quality = new EncoderParameters(1);
                quality.Param[0] = new EncoderParameter(Encoder.Quality, 50L);
                bitmap.Save(jpeg, ImageCodecInfo.GetImageEncoders().First(codec => codec.FormatID == ImageFormat.Jpeg.Guid), quality);
                return jpeg.ToArray();
            }
        }

        /// <summary>Screen pixels in the app's units.</summary>
        static int Dip(int pixels) => (int)(pixels * 96L / Program.eyeTrackerHelper.Dpi);

        static void Send(ValueSet message) => Program.connection?.SendMessageAsync(message);
    }
}
