using System;
using System.Drawing;
using System.Windows.Forms;

namespace EyeTrackingConsole
{
    /// <summary>
    /// The lens over the pointer: shown at half opacity during the dwell; once started it zooms the
    /// screen under it up to the final magnification over DLensTimeInSecToStartZoom, then clicks
    /// KeyToClick there.
    /// </summary>
    internal class DLens : Form
    {
        public string KeyToClick { get; set; }
        public bool IsLensActive { get; set; }

        readonly Timer zoomTimer = new Timer { Interval = 15 };
        DateTime zoomStart;
        float magnification = 1F;

        public DLens()
        {
            DGif.MakeOverlay(this, new Size(200, 200));
            zoomTimer.Tick += ZoomTimer_Tick;
            CreateHandle();
        }

        public static double EuclideanDistance(int x1, int y1, int x2, int y2)
        {
            return Math.Sqrt(Math.Pow(x1 - x2, 2) + Math.Pow(y1 - y2, 2));
        }

        public void SetFormOpacitySafely(float opacity) => BeginInvoke(new Action(() =>
        {
            Opacity = opacity;
            Visible = opacity > 0;
        }));

        public void FollowCoordinates(int x, int y) => BeginInvoke(new Action(() => Location = new Point(x - Width / 2, y - Height / 2)));

        /// <summary>
        /// Runs on the UI thread (AutoClick invokes it).
        /// </summary>
        public void StartDLens()
        {
            Opacity = 1;
            Show();
            zoomStart = DateTime.Now;
            zoomTimer.Start();
        }

        private void ZoomTimer_Tick(object sender, EventArgs e)
        {
            var zoomTime = Program.autoClick.DLensTimeInSecToStartZoom;
            var elapsed = (float)(DateTime.Now - zoomStart).TotalSeconds;
            magnification = 1F + (Program.autoClick.DlensFinalMagnificationFactor - 1F) * Math.Min(1F, elapsed / zoomTime);
            Invalidate();
            if (elapsed < zoomTime) return;

            zoomTimer.Stop();
            Hide();
            magnification = 1F;
            Program.PerformClick(KeyToClick, "DLens");
            IsLensActive = false;
            Program.autoClick.ResetEyeTrackerPluginCommand();
        }

        /// <summary>
        /// Draws the screen around the lens centre enlarged by the current magnification.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            var source = new Size((int)(Width / magnification), (int)(Height / magnification));
            using (var screen = new Bitmap(source.Width, source.Height))
            {
                using (var g = Graphics.FromImage(screen))
                    g.CopyFromScreen(Left + (Width - source.Width) / 2, Top + (Height - source.Height) / 2, 0, 0, source);
                e.Graphics.DrawImage(screen, ClientRectangle);
            }
        }
    }
}
