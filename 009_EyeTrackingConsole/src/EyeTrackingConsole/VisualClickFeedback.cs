/*
 * A borderless, top-most 35×35 picture window, centred on a point, that fades in and out once and
 * then closes and disposes itself. Black is its transparency key, so black parts of the stretched
 * image show through. Load starts the fade-in timer, which starts the fade-out timer at full
 * opacity; the fade-out timer removes the form at zero.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EyeTrackingConsole
{
    public partial class VisualClickFeedback : Form
    {
        #region Properties
        private Size controlSize { get; set; } = new Size(35, 35);
        public Point Coordinates { get; set; } = default;
        private Timer fadeInTimer { get; set; }
        private Timer fadeOutTimer { get; set; }
        private int timerInterval { get; set; } = 15;

        #endregion
        /// <summary>
        /// Coordinates stays at (0, 0), so the 35×35 window is placed at (-17, -17).
        /// </summary>
        public VisualClickFeedback()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Coordinates must be set before InitializeComponent, because InitializeComponent places
        /// the window from it.
        /// </summary>
        public VisualClickFeedback(Point coordinates)
        {
            this.Coordinates = coordinates;
            InitializeComponent();
        }

        #region Events
        private void VisualClickFeedback_Load(object sender, System.EventArgs e)
        {
            fadeInTimer = new Timer();
            fadeInTimer.Interval = timerInterval;
            fadeInTimer.Tick += fadeInTimer_Tick;
            fadeInTimer.Start();
        }

        /// <summary>
        /// Raises opacity by 0.1 per 15 ms tick, about ten ticks, then hands
        /// over to the lowering timer.
        /// </summary>
        private void fadeInTimer_Tick(object sender, System.EventArgs e)
        {
            if (Opacity < 1) Opacity += 0.1;
            else if (Opacity == 1)
            {
                fadeInTimer.Stop();
                fadeOutTimer = new Timer();
                fadeOutTimer.Interval = timerInterval;
                fadeOutTimer.Tick += fadeOutTimer_Tick;
                fadeOutTimer.Start();
            }
        }

        /// <summary>
        /// Fades out in 0.1 steps, mirroring the fade-in; the form removes itself only once opacity
        /// reaches zero.
        /// </summary>
        private void fadeOutTimer_Tick(object sender, System.EventArgs e)
        {
            if (Opacity > 0) Opacity -= 0.1;
            else if (Opacity == 0)
            {
                fadeOutTimer.Stop();
                RemoveForm();
            }
        }
        #endregion

        #region Functions
        public void RemoveForm()
        {
            this.Close();
            Dispose();
        }
        #endregion

    }
}
