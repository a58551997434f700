/*
 * Feeds synthetic eye frames through the feature extractor into a GazePointExtractor for a
 * 1920×1080 screen at 96 dpi. One test calibrates on five screen points and checks that a later
 * gaze lands near the point looked at, also after the calibration is copied by bytes into a new
 * extractor. Other tests cover a point with too few samples and one with none. All frames share
 * the _time clock, which only moves forward.
 */
using System;
using System.Drawing;
using GlintPulilAnalyzerLib;
using StrutturaDatiEyeTracker;
using Xunit;

namespace GlintPupilAnalyzer.Tests
{
    public class GazePointExtractorTests
    {
        /// <summary>
        /// At 24 frames per second, frames are about 41,667 µs apart.
        /// </summary>
        private const double FrameTime = 1e6 / 24; // the camera's timestamps are in microseconds
        private readonly FrameFeaturesExtractor _frames = new FrameFeaturesExtractor(EyeImage.FrameSize);
        private readonly GazePointExtractor _gaze = NewGaze();
        private double _time;

        private static GazePointExtractor NewGaze() => new GazePointExtractor(new Size(1920, 1080), 96) { Eye = EyeToBeUsed.Both, GazeModel = GazeCalculationModel.Smart };

        /// <summary>The drawn pupil offset that looks at a screen point: 128 px on screen per image pixel across, 108 down.</summary>
        private static Size GazeAt(Point screen) => new Size((screen.X - 960) / 128, (screen.Y - 540) / 108);

        /// <summary>
        /// Extracts the drawn frame's features once, then feeds the same Parameters for the given
        /// count of frames, stepping _time by FrameTime each time. It returns the last gaze point,
        /// or PointF.Empty when frames is zero.
        /// </summary>
        private PointF Look(Point screen, int frames, GazePointExtractor gazeExtractor = null)
        {
            _frames.GetFrameFeatures(EyeImage.Frame(_time, GazeAt(screen), EyeImage.LeftEye, EyeImage.RightEye), out Parameters p);
            PointF gaze = PointF.Empty;
            for (int i = 0; i < frames; i++, _time += FrameTime)
                (gazeExtractor ?? _gaze).AddFrameData(p, _time, out gaze, out _);
            return gaze;
        }

        [Fact]
        public void CalibrationMapsALaterFrameToTheScreenPointLookedAtAndCanBeRestored()
        {
            // Through GazeAt the corners map to offsets of ±6 across and ±4 down; for example
            // (192, 108) gives ((192−960)/128, (108−540)/108) = (−6, −4), and the centre gives (0,
            // 0).
            foreach (var target in new[] { new Point(192, 108), new Point(1728, 108), new Point(192, 972), new Point(1728, 972), new Point(960, 540) })
            {
                _gaze.AddCalibrationPoint(target);
                Look(target, 40);
                Assert.True(_gaze.CheckCalibrationPointStatus(target, out int left, out int right));
                Assert.Equal(40, left);
                _gaze.PauseCalibration();
            }

            Assert.True(_gaze.Calibrate(out string error), error);
            Assert.All(_gaze.CalibrationResults1cm, r => Assert.Equal(100, r.ResultLeft));

            var restored = NewGaze();
            Assert.True(restored.SetCalibrationDataBytes(_gaze.GetCalibrationDataBytes(out _), out Exception ex), ex?.Message);

            // Within a centimetre (38 px at 96 dpi).
            FrameFeaturesExtractorTests.Near(new PointF(1344, 324), Look(new Point(1344, 324), 10), 38);
            // (1344, 324) is drawn as offset (3, −2), between the targets. Look keeps advancing
            // the shared clock, so the restored extractor gets frames timed after the first one's.
            FrameFeaturesExtractorTests.Near(new PointF(1344, 324), Look(new Point(1344, 324), 10, restored), 38);
        }

        [Fact]
        public void TooFewSamplesForAPointThrowNotEnoughPoints()
        {
            _gaze.AddCalibrationPoint(new Point(960, 540));
            Look(new Point(960, 540), 10);

            // Ten samples fall short of the forty gathered above. With some samples but too few,
            // Calibrate throws, rather than returning false as it does below with none.
            Assert.False(_gaze.CheckCalibrationPointStatus(new Point(960, 540), out _, out _));
            Assert.Throws<NotEnoughPointException>(() => _gaze.Calibrate(out _));
        }

        [Fact]
        public void NothingToCalibrateWithoutSamples()
        {
            _gaze.AddCalibrationPoint(new Point(960, 540));

            Assert.False(_gaze.Calibrate(out string error));
            Assert.Equal("can calibrate is FALSE", error);
            Assert.False(_gaze.IsCalibrated);
        }
    }
}
