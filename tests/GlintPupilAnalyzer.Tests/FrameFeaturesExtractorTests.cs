/*
 * Runs the feature extractor on synthetic eye frames from EyeImage and checks where it places
 * pupils and glints. It covers the default technology, TechnologyType.BRIGHT, and a frame drawn
 * with no eyes. Each test builds a new extractor for EyeImage.FrameSize, reads both the returned
 * features and the Parameters out-value, and compares points with Near.
 */
using System;
using System.Drawing;
using GlintPulilAnalyzerLib;
using StrutturaDatiEyeTracker;
using Xunit;

namespace GlintPupilAnalyzer.Tests
{
    public class FrameFeaturesExtractorTests
    {
        [Fact]
        public void FindsPupilsAndGlintsWhereTheyAreDrawn()
        {
            // Only the pupils are expected to move with this offset. The glint checks below use
            // the eye centre alone, so a glint that drifted with the gaze would miss by 4 px
            // across and 2 up, past the tolerance of 1.
            var gaze = new Size(4, -2);
            var features = new FrameFeaturesExtractor(EyeImage.FrameSize).GetFrameFeatures(EyeImage.Frame(0, gaze, EyeImage.LeftEye, EyeImage.RightEye), out Parameters p);

            // The frame is mirrored, so the eye drawn on the right is the left one.
            Near(EyeImage.Seen(EyeImage.RightEye + gaze), p.LeftEye.Pupil.Coordinates);
            Near(EyeImage.Seen(EyeImage.LeftEye + gaze), p.RightEye.Pupil.Coordinates);
            Near(EyeImage.Seen(EyeImage.RightEye + new Size(6, 4)), p.LeftEye.Glint0.Coordinates);
            Near(EyeImage.Seen(EyeImage.RightEye + new Size(-6, 5)), p.LeftEye.Glint1.Coordinates);
            Assert.Equal(2, features.PupilGlints.Length);
            Assert.True(features.Distance > 0);
        }

        [Fact]
        public void BrightPupilsAreFoundAboveTheirGlint()
        {
            var features = new FrameFeaturesExtractor(EyeImage.FrameSize).GetFrameFeatures(EyeImage.BrightFrame(EyeImage.LeftEye, EyeImage.RightEye), out Parameters p, TechnologyType.BRIGHT);

            Near(EyeImage.Seen(EyeImage.RightEye - new Size(0, 12)), p.LeftEye.Pupil.Coordinates);
            Near(EyeImage.Seen(EyeImage.RightEye), p.LeftEye.Glint0.Coordinates);
            // The bright frame carries one glint per eye, found 12 px below the pupil, so the
            // second glint stays null.
            Assert.Null(p.LeftEye.Glint1);
            Near(EyeImage.Seen(EyeImage.LeftEye - new Size(0, 12)), p.RightEye.Pupil.Coordinates);
        }

        [Fact]
        public void FrameWithoutEyesGivesNoEyes()
        {
            var features = new FrameFeaturesExtractor(EyeImage.FrameSize).GetFrameFeatures(EyeImage.Frame(0, Size.Empty), out Parameters p);

            Assert.Null(features.PupilGlints);
            Assert.Null(p.LeftEye);
            Assert.Null(p.RightEye);
            // Even with no eyes found, the overlay crosses are still returned.
            Assert.NotEmpty(features.ImageUICrosses);
        }

        /// <summary>
        /// Each axis is checked on its own, so the allowed region is a square of side twice the
        /// tolerance, not a circle.
        /// </summary>
        internal static void Near(PointF expected, PointF actual, double tolerance = 1)
            => Assert.True(Math.Abs(expected.X - actual.X) <= tolerance && Math.Abs(expected.Y - actual.Y) <= tolerance, $"expected {expected}, found {actual}");
    }
}
