using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using CameraAcquisitionLib;
using VALMETRO.NET.SDK;
using VALMETROCameraCLR;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CameraAcquisition.Tests
{
    /// <summary>
    /// The camera stand-ins serve the images of the folder CAMERA_FRAMES names; each test makes its
    /// own: 1600x1200 frames whose gray level tells the sensor row, so a frame's pixels show the
    /// window it was cut from.
    /// </summary>
    public class CameraAcquisitionTests
    {
        const int SensorWidth = 1600, SensorHeight = 1200;

        /// <summary>
        /// The gray value drawn on a sensor row, for example row 500 gives 125 and row 1023 gives
        /// 255. Values wrap after 1024 rows, so rows 0 and 1024 share level 0.
        /// </summary>
        static byte Level(int sensorRow) => (byte)(sensorRow / 4 % 256);

        /// <summary>Makes the frame folder; its name is the camera's product series.</summary>
        static string UseFrames(bool withImages = true, string series = "frames")
        {
            // The folder name starts with the series and ends with a fresh GUID, so no two tests
            // share a folder. The device list test shows this name coming back as the device's
            // friendly name and product series.
            var folder = Path.Combine(Path.GetTempPath(), series + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (withImages)
                using (var bmp = new Bitmap(SensorWidth, SensorHeight, PixelFormat.Format24bppRgb))
                using (var g = Graphics.FromImage(bmp))
                {
                    // Each sensor row is drawn as one full-width line in its own level, so every
                    // frame row is uniform and only its vertical position can be checked.
                    for (int y = 0; y < SensorHeight; y++)
                        using (var pen = new Pen(Color.FromArgb(Level(y), Level(y), Level(y))))
                            g.DrawLine(pen, 0, y, SensorWidth, y);
                    // One picture is enough, since the tests only look at the first matching
                    // frame.
                    bmp.Save(Path.Combine(folder, "frame0.bmp"), ImageFormat.Bmp);
                }
            else
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "no image");
            // The variable is process-wide, which is why the assembly disables parallel tests.
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", folder);
            return folder;
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or the time runs out.
        /// </summary>
        static void Until(Func<bool> condition, int seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < seconds) Thread.Sleep(20);
            // Checks once more after the loop, so a timeout fails the test while a late success
            // still passes.
            Assert.True(condition());
        }

        /// <summary>The first frame handed on with the expected window: its pixels and size.</summary>
        sealed class FirstFrame
        {
            /// <summary>
            /// Pixels stays null until the first frame that passes the filter arrives.
            /// </summary>
            public byte[] Pixels;
            public Size Size;
            public Rectangle Roi;
            readonly Func<Rectangle, bool> _wanted;
            public FirstFrame(Func<Rectangle, bool> wanted) { _wanted = wanted; }

            public void Take(byte[] frame, Size size, Rectangle roi)
            {
                // Only the first wanted frame is kept, and later calls do nothing. It stores a
                // copy so the checks do not depend on the caller's array staying unchanged.
                if (Pixels == null && _wanted(roi)) { Size = size; Roi = roi; Pixels = (byte[])frame.Clone(); }
            }

            /// <summary>Every row of the frame carries the level of the sensor row it was cut from.</summary>
            public void AssertCutFrom(int sensorTop)
            {
                // This requires one byte per pixel.
                Assert.Equal(Size.Width * Size.Height, Pixels.Length);
                // Row r must hold Level(sensorTop + r). The window's left edge is not checked
                // here, because each row is uniform.
                for (int r = 0; r < Size.Height; r++)
                    Assert.True(Pixels.Skip(r * Size.Width).Take(Size.Width).All(p => p == Level(sensorTop + r)), "row " + r);
            }
        }

        [Fact]
        public void SpinManager_hands_on_the_camera_frames_at_the_settings_thread_priority()
        {
            UseFrames();
            var manager = new SpinManager(1280, 720);
            var frame = new FirstFrame(roi => true);
            ThreadPriority priority = ThreadPriority.Lowest;
            // The callback records the priority of the thread that delivers the frame.
            manager.AnalyzerCallback = f => { priority = Thread.CurrentThread.Priority; frame.Take(f.Frame, f.FrameSize, f.ROI); };

            Assert.True(manager.CheckCamera());
            Assert.True(manager.ToggleCamera());
            Until(() => frame.Pixels != null);
            Assert.True(manager.ToggleCamera());

            Assert.False(manager.IsAcquiring);
            Assert.Equal(new Size(1280, 720), frame.Size);
            // A 720-row frame centred on the 1200-row sensor starts at row (1200 - 720) / 2 = 240.
            frame.AssertCutFrom((SensorHeight - 720) / 2);
            Assert.Equal(CameraManagerSettings.ThreadElaborationPriority, priority);
            Assert.Equal(CameraManagerSettings.CurrentProcessPriority, Process.GetCurrentProcess().PriorityClass);
        }

        [Fact]
        public void SpinManager_hands_on_frames_again_after_a_stop_and_a_start()
        {
            UseFrames();
            var manager = new SpinManager(1280, 720);
            Assert.True(manager.CheckCamera());
            Assert.True(manager.ToggleCamera());
            Assert.True(manager.ToggleCamera());

            // The callback is only set after a full start and stop, so the frame must come from
            // the second start.
            var frame = new FirstFrame(roi => true);
            manager.AnalyzerCallback = f => frame.Take(f.Frame, f.FrameSize, f.ROI);
            Assert.True(manager.ToggleCamera());
            Until(() => frame.Pixels != null);
            Assert.True(manager.ToggleCamera());
        }

        [Fact]
        public void SpinManager_hands_on_the_band_again_when_its_offset_is_set_after_a_roi_reset()
        {
            UseFrames();
            var manager = new SpinManager(1280, 720);
            Rectangle roi = Rectangle.Empty;
            manager.AnalyzerCallback = f => roi = f.ROI;
            Assert.True(manager.CheckCamera());
            Assert.True(manager.ToggleCamera());
            // The first frames may still carry the default 720-row window, so the test waits for
            // the manager's band height.
            Until(() => roi.Height == manager.HeightROI);

            manager.ResetROI();
            // After ResetROI the full 720-row window must come back.
            Until(() => roi.Height == 720);
            manager.VerticalOffsetROI = 0;
            // Setting the offset alone must bring the band back.
            Until(() => roi.Height == manager.HeightROI);
            Assert.True(manager.ToggleCamera());

            Assert.Equal(new Rectangle(0, 0, 1280, manager.HeightROI), roi);
        }

        /// <summary>Starts a BeldaRel camera manager once its camera is found and stops it at the first frame of a 200-row ROI.</summary>
        static FirstFrame Acquire(Action<Action<BeldaRelRawCameraFrame>> setCallback, Func<bool> isPresent, Func<bool> toggle, Action beforeStart = null)
        {
            // Only frames from a 200-row window count, so frames sent before the ROI change takes
            // effect are ignored.
            var frame = new FirstFrame(roi => roi.Height == 200);
            setCallback(f => frame.Take(f.Frame, f.FrameSize, f.ROI));
            Until(isPresent);
            beforeStart?.Invoke();
            Assert.True(toggle());
            Until(() => frame.Pixels != null);
            // The stop's result is not checked here.
            toggle();
            return frame;
        }

        [Fact]
        public void PGRCameraManager_hands_on_frames_of_its_centred_roi_after_a_roi_change_made_before_start()
        {
            UseFrames();
            var manager = new PGRCameraManager();
            var frame = Acquire(c => manager.BeldaRelNewFrameAnalyzerCallBack = c, () => manager.IsCameraPresent, manager.ToggleCamera, () =>
            {
                // Changing the ROI before start stops a capture that never started: it must not start one.
                manager.HeightROI = 200;
                // The wait gives a wrongly started capture time to produce frames, which
                // TotalFrames would then count.
                Thread.Sleep(200);
                Assert.Equal(0ul, manager.TotalFrames);
            });

            // A 1200x200 window centred on the 1600x1200 sensor: x = (1600 - 1200) / 2 = 200 and y
            // = (1200 - 200) / 2 = 500.
            Assert.Equal(new Rectangle(200, 500, 1200, 200), frame.Roi);
            frame.AssertCutFrom(500);
        }

        [Fact]
        public void JSHCameraManager_hands_on_frames_of_the_roi_its_manager_centres()
        {
            UseFrames();
            var manager = new JSHCameraManager();
            var frame = Acquire(c => manager.BeldaRelNewFrameAnalyzerCallBack = c, () => manager.IsCameraPresent, manager.ToggleCamera);

            // Row 500 is the vertically centred start for 200 rows in a 1200-row sensor.
            Assert.Equal(new Size(1408, 200), frame.Size);
            frame.AssertCutFrom(500);
        }

        [Fact]
        public void Do3ThinkCameraManager_hands_on_frames_of_the_valmetro_camera()
        {
            UseFrames();
            var manager = new Do3ThinkCameraManager();
            var frame = Acquire(c => manager.BeldaRelNewFrameAnalyzerCallBack = c, () => manager.IsCameraPresent, manager.ToggleCamera);

            Assert.Equal(new Size(SensorWidth, SensorHeight), manager.AcquisitionFrameSize);
            // The window runs from column 81 to the sensor's right edge.
            Assert.Equal(new Rectangle(81, 500, SensorWidth - 81, 200), frame.Roi);
            frame.AssertCutFrom(500);
        }

        [Fact]
        public void Do3ThinkCameraManager_hands_on_no_frame_once_disposed()
        {
            UseFrames();
            var manager = new Do3ThinkCameraManager();
            int frames = 0;
            manager.BeldaRelNewFrameAnalyzerCallBack = f => frames++;
            Until(() => manager.IsCameraPresent);
            Assert.True(manager.ToggleCamera());
            try
            {
                Until(() => frames > 0);
                ((IDisposable)manager).Dispose();
                // Frames already under way get 100 ms to arrive; after that the count must stay
                // the same for 300 ms.
                Thread.Sleep(100);
                int seen = frames;
                Thread.Sleep(300);
                Assert.Equal(seen, frames);
            }
            finally
            {
                // A camera left open would stream on into the next test.
                valmetroCamera.CameraPause(0);
            }
        }

        [Fact]
        public void Do3ThinkCameraManager2_hands_on_frames_of_the_BeldaRel_camera_it_finds_by_series()
        {
            // The folder name, and so the reported product series, begins with CFM130M, and the
            // test expects this to be found as VERSION_1.
            UseFrames(series: "CFM130M");
            var manager = new Do3ThinkCameraManager2();
            var frame = Acquire(c => manager.BeldaRelNewFrameAnalyzerCallBack = c, () => manager.IsCameraPresent, manager.ToggleCamera);

            Assert.Equal(BeldaRelCameraTYPE.VERSION_1, manager.CAMERA_TYPE_FOUND);
            Assert.Equal(new Rectangle(81, 500, SensorWidth - 81, 200), frame.Roi);
            frame.AssertCutFrom(500);
        }

        [Fact]
        public void CameraGetDevList_converts_the_native_device_records()
        {
            var devices = new tDSCameraDevInfo[10];
            // Starting at -1 shows whether the call wrote the count.
            int count = -1;
            // With no folder set, no device is listed.
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", null);
            Assert.Equal(emDSCameraStatus.OK, valmetroCamera.CameraGetDevList(ref devices, ref count));
            Assert.Equal(0, count);

            var folder = UseFrames();
            Assert.Equal(emDSCameraStatus.OK, valmetroCamera.CameraGetDevList(ref devices, ref count));
            Assert.Equal(1, count);
            Assert.Equal(Path.GetFileName(folder), devices[0].acFriendlyName);
            Assert.Equal("VALMETRO stand-in", devices[0].acVendorName);
            Assert.Equal(Path.GetFileName(folder), devices[0].acProductSeries);
            // Only the first record is filled.
            Assert.Null(devices[1].acFriendlyName);
        }

        [Fact]
        public void No_camera_is_found_without_the_device()
        {
            Environment.SetEnvironmentVariable("CAMERA_FRAMES", null);
            var manager = new SpinManager();
            Assert.False(manager.CheckCamera());
            // Toggling with no camera reports true but leaves the manager idle.
            Assert.True(manager.ToggleCamera());
            Assert.False(manager.IsAcquiring);
        }

        [Fact]
        public void Opening_a_camera_that_serves_no_frame_fails()
        {
            // The folder has a file but no picture, so a camera is listed but gives no frame.
            UseFrames(withImages: false);
            // SpinManager already fails while checking the camera, but JSH and Do3Think are found
            // and only fail to start.
            Assert.Throws<SpinnakerNET.SpinnakerException>(() => new SpinManager().CheckCamera());

            var jsh = new JSHCameraManager();
            Until(() => jsh.IsCameraPresent);
            Assert.False(jsh.ToggleCamera());
            Assert.False(jsh.IsAcquiring);

            var do3Think = new Do3ThinkCameraManager();
            Until(() => do3Think.IsCameraPresent);
            Assert.False(do3Think.ToggleCamera());
            Assert.False(do3Think.IsAcquiring);
        }

        [Fact]
        public void BeldaRelROIManager_keeps_the_roi_even_and_inside_the_actual_resolution()
        {
            var roi = new BeldaRelROIManager(new Size(1280, 1024), new Size(640, 480), Point.Empty);
            // The 640x480 window is centred on 1280x1024: x = (1280 - 640) / 2 = 320 and y = (1024
            // - 480) / 2 = 272.
            Assert.Equal(new Rectangle(320, 272, 640, 480), roi.ActualROI);

            // The height 201 becomes 200, and the horizontal offset 11 becomes 10.
            roi.ROIHeight = 201;
            roi.VerticalROIOffset = 1000;
            roi.HorizontalROIOffset = 11;

            Assert.True(roi.ROIChanged);
            // ActualROI is ActualROIAbsolute moved by the default window's corner: 10 + 320 = 330
            // and 280 + 272 = 552. The vertical offset 1000 is limited to 280 = 480 - 200, so the
            // band ends at the default window's bottom.
            Assert.Equal(new Rectangle(330, 552, 618, 200), roi.ActualROI);
            Assert.Equal(new Rectangle(10, 280, 618, 200), roi.ActualROIAbsolute);
            roi.ResetROI();
            // ResetROI returns to the centred default window.
            Assert.Equal(new Rectangle(320, 272, 640, 480), roi.ActualROI);
        }

        [Fact]
        public void BeldaRelROIManager_keeps_the_width_when_the_same_offset_is_set_again()
        {
            var roi = new BeldaRelROIManager(new Size(1280, 1024), new Size(640, 480), Point.Empty);
            roi.SetROI(10, 0);
            roi.SetROI(10, 0);
            // Setting offset 10 twice gives the same window as setting it once: x = 320 + 10 and
            // width 620.
            Assert.Equal(new Rectangle(330, 272, 620, 480), roi.ActualROI);
        }

        [Fact]
        public void ImageExtensions_round_trip_an_image_through_its_encoded_bytes()
        {
            using (var image = new Bitmap(4, 3))
            {
                image.SetPixel(2, 1, Color.FromArgb(255, 10, 200, 30));
                // PNG is lossless, so the pixel must come back with exactly the same colour.
                using (var back = image.ToByteArray(ImageFormat.Png).ToBitmap())
                {
                    Assert.Equal(image.Size, back.Size);
                    Assert.Equal(Color.FromArgb(255, 10, 200, 30), back.GetPixel(2, 1));
                }
            }
        }
    }
}
