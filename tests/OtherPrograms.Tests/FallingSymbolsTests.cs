/*
 * Opens the window and pumps its message loop for about 1.5 seconds so its timer can fire. It then
 * reads the private bBuffer bitmap through reflection and passes if any sampled pixel has a
 * nonzero green channel.
 */
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace OtherPrograms.Tests
{
    public class FallingSymbolsTests
    {
        [Fact]
        public void Window_OpensAndTheTimerDrawsFrames()
        {
            using (var form = new Matrix.frmMain())
            {
                form.Show();
                var watch = Stopwatch.StartNew();
                // DoEvents lets the timer and paint messages run on this thread while it waits.
                while (watch.ElapsedMilliseconds < 1500)
                    Application.DoEvents();

                var buffer = (Bitmap)typeof(Matrix.frmMain).GetField("bBuffer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                bool drawn = false;
                // Samples every second pixel in each direction and stops at the first green one.
                for (int x = 0; x < buffer.Width && !drawn; x += 2)
                    for (int y = 0; y < buffer.Height && !drawn; y += 2)
                        drawn = buffer.GetPixel(x, y).G > 0;
                Assert.True(drawn);
                form.Close();
            }
        }
    }
}
