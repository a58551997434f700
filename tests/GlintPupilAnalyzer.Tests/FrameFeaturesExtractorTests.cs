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
            var extractor = new FrameFeaturesExtractor(EyeImage.FrameSize);

            for (int dx = -8; dx <= 8; dx += 4)
            for (int dy = -6; dy <= 4; dy += 2)
            {
            var features = extractor.GetFrameFeatures(EyeImage.Frame(0, new Size(dx, dy), EyeImage.LeftEye, EyeImage.RightEye), out Parameters parameters);
            System.Console.WriteLine($"{dx},{dy}: L={parameters.LeftEye?.Pupil.Coordinates} R={parameters.RightEye?.Pupil.Coordinates} exp {EyeImage.Seen(EyeImage.RightEye + new Size(dx,dy))}");
            }
        }
    }
}
