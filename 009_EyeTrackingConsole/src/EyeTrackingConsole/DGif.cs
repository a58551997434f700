using System;
using System.Drawing;
using System.Windows.Forms;

namespace EyeTrackingConsole
{
    /// <summary>
    /// The dwell indicator: a small progress bar beside the pointer that fills over the dwell
    /// time. Its methods are called from the tracking threads, so they post to the UI thread.
    /// </summary>
    internal class DGif : Form
    {
        readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Fill };
        readonly Timer progressTimer = new Timer { Interval = 15 };
        DateTime progressStart;
        int progressDuration;

        public DGif()
        {
            MakeOverlay(this, new Size(60, 12));
            Controls.Add(progressBar);
            progressTimer.Tick += (sender, e) => progressBar.Value = Math.Min(100, (int)((DateTime.Now - progressStart).TotalMilliseconds * 100 / progressDuration));
            CreateHandle();
        }

        /// <summary>
        /// A borderless topmost window that stays out of the taskbar.
        /// </summary>
        internal static void MakeOverlay(Form form, Size size)
        {
            form.FormBorderStyle = FormBorderStyle.None;
            form.ShowInTaskbar = false;
            form.TopMost = true;
            form.StartPosition = FormStartPosition.Manual;
            form.Size = size;
        }

        public void CreateProgressBar(int durationMs) => BeginInvoke(new Action(() =>
        {
            progressDuration = Math.Max(1, durationMs);
            progressStart = DateTime.Now;
            progressBar.Value = 0;
            progressTimer.Start();
            Show();
        }));

        public void RemoveProgressBar() => BeginInvoke(new Action(() =>
        {
            progressTimer.Stop();
            Hide();
        }));

        /// <summary>
        /// Called for each pointer sample; a move is posted only when the place changes, so a still pointer does not fill
        /// the UI thread's queue ahead of the lens and its click.
        /// </summary>
        public void FollowCoordinates(int x, int y)
        {
            var location = new Point(x - Width / 2, y + 20);
            if (location == followed) return;
            followed = location;
            BeginInvoke(new Action(() => Location = location));
        }

        Point followed;
    }
}
