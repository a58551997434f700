using System;
using System.Threading;
using System.Drawing;

namespace EyeTrackingConsole.EyeTracking
{
    /// <summary>
    /// Polls the cursor on a background thread and starts the dwell timer while the cursor stays
    /// near one anchor point. When the timer elapses, the selected command runs directly or through
    /// the lens.
    /// </summary>
    internal class AutoClick
    {
        /// <summary>
        /// avoid autoclick on panel inside a FULLSCREEN UWP App (Calculator, etc)
        /// </summary>
        public Point CurrentCursorPoint;
        /// <summary>
        /// Thread tracking the cursor position for the ocular pc control
        /// </summary>
        private Thread trackMouseMovementsThread;
        /// <summary>
        /// X coordinate of the previous Gaze point detection
        /// </summary>
        public int PreviousCursorX;
        /// <summary>
        /// Y coordinate of the previous Gaze point detection
        /// </summary>
        public int PreviousCursorY;
        /// <summary>
        /// Moment the autoclick timer was started
        /// </summary>
        DateTime StartTime;

        /// <summary>
        /// Check which Panel the cursor belongs to, retrieve the assigned action and set it into the variable to perform the click into the specific panel
        /// </summary>
        private string _eyeTrackerPluginCellSelectedCommand = "";
        /// <summary>
        /// check if the cell selected belongs to the ocular controlled dlens magnification
        /// </summary>
        private bool _zoomWithLens = true;

        #region PROPERTIES
        /// <summary>
        /// Divisor of the screen size used to compute the gaze selection threshold
        /// </summary>
        public int EyeTrackingSensitivity { get; set; } = 4;
        public string EyeTrackerPluginCellSelectedCommand
        {
            get
            {
                return _eyeTrackerPluginCellSelectedCommand;
            }
            set
            {
                _eyeTrackerPluginCellSelectedCommand = value;
            }
        }
        public float DLensTimeInSecToStartZoom { get; set; } = 1F;

        /// <summary>
        /// Time in seconds from where autoclick is performed
        /// </summary>
        public float PcControlAutoclickDurationSeconds { get; set; } = 2.5F;

        /// <summary>
        /// At which level must be arrived the dlens magnification
        /// </summary>
        public float DlensFinalMagnificationFactor { get; set; } = 4.0F;

        bool threadIsOn = true;

        /// <summary>
        /// To set the distance for the delta that is accepted ad Gaze point detection
        /// </summary>
        public int EyeTrackerGazeThresholdSelectionPx { get; set; } = 100;

        /// <summary>
        /// check if the cell selected belongs to the ocular controlled dlens magnification
        /// </summary>
        public bool ZoomWithLens
        {
            get
            {
                return _zoomWithLens;
            }
            set
            {
                _zoomWithLens = value;
            }
        }

        /// <summary>
        /// Check if the timer is on
        /// </summary>
        bool timerStarted = false;
        #endregion

        /// <summary>
        /// is Ocular Timer Selection
        /// </summary>
        public System.Timers.Timer OcularTimerSelection { get; set; } //-- Timer implementation

        /// <summary>
        /// check this property to start AutoClickTimer again
        /// </summary>
        public bool IsETCommandLooping = false;
        /// <summary>
        /// check this property to reset correctly the selectionPanel
        /// </summary>
        public bool OnLongClick = false;

        public AutoClick()
        {
            OcularTimerSelection = new System.Timers.Timer();
            // Removing the handler before adding it keeps exactly one subscription.
            OcularTimerSelection.Elapsed -= Timer_ElapsedClickSimulation;
            OcularTimerSelection.Elapsed += Timer_ElapsedClickSimulation;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so work on the lens form
        /// goes through Invoke.
        /// </summary>
        public void Timer_ElapsedClickSimulation(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Skips an Elapsed that was already queued before Stop or Abort disabled the timer.
            if (OcularTimerSelection.Enabled)
            {
                // With no command selected, the timer keeps running and later ticks keep checking
                // until a command is set.
                if (!string.IsNullOrEmpty(EyeTrackerPluginCellSelectedCommand))
                {
                    OcularTimerSelection.Stop();
                    OcularTimerSelection.Enabled = false;
                    // timerStarted stays true after firing, so the same dwell cannot restart the
                    // timer. Only AbortAutoClick clears it, so the gaze must leave the threshold
                    // before another click.
                    timerStarted = true;

                    // Over a UWP title bar this returns before the progress bar is removed.
                    if (AppSizeChecker.IsInsideUWPTitleBar(CurrentCursorPoint))
                        return;
                    if(!AppSizeChecker.IsInsideUWP(CurrentCursorPoint))
                    {
                        // Get the command and zoom mode
                        bool zoomWithLens = ZoomWithLens;
                        string command = EyeTrackerPluginCellSelectedCommand;

                        if (!command.Equals(""))
                        {
                            // Zoom is enabled
                            if (zoomWithLens)
                            {
                                if (Program.dlens != null)
                                {
                                    Program.dlens.KeyToClick = command;

                                    // The flag is set before the Invoke so a later tick does not
                                    // start the lens twice.
                                    if (!Program.dlens.IsLensActive)
                                    {
                                        Program.dlens.IsLensActive = true;
                                        Program.dlens.Invoke(new Action(() => Program.dlens.StartDLens()));
                                    }
                                }
                            }
                            // Zoom is disabled
                            else
                            {
                                // Only the direct-click path resets the command; the lens path
                                // leaves it in KeyToClick.
                                Program.PerformClick(command, "DGif");
                                ResetEyeTrackerPluginCommand();
                            }
                        }
                    }

                    if(Program.dgif != null)
                    {
                        Program.dgif.RemoveProgressBar();
                    }
                }
            }
        }

        /// <summary>
        /// Reset pcControlcurrent selected command
        /// </summary>
        public void ResetEyeTrackerPluginCommand()
        {
            // While looping or during a long click, the command is kept so the next dwell repeats
            // it.
            if (!IsETCommandLooping)
            {
                if (!OnLongClick)
                    EyeTrackerPluginCellSelectedCommand = "";


            }
            else
            {

            }
        }

        /// <summary>
        /// Thread to STOP and START
        /// </summary>
        public void StartThreadTrackMouseMovements()
        {
            // Threshold is the mean screen side divided by sensitivity. For example, 1920x1080 at
            // sensitivity 4 gives (1920+1080)/2/4 = 375 px. A higher sensitivity means a smaller
            // circle.
            EyeTrackerGazeThresholdSelectionPx = (int)((Program.eyeTrackerHelper.RealResolution.Width + Program.eyeTrackerHelper.RealResolution.Height) / 2f / EyeTrackingSensitivity);
            threadIsOn = true;
            // Stop clears this reference, so each Start after a Stop builds a new thread.
            if (trackMouseMovementsThread == null)
            {
                trackMouseMovementsThread = new Thread(() =>
                {
                    while (threadIsOn)
                    {
                        // The cursor is sampled only while a command is selected.
                        if (EyeTrackerPluginCellSelectedCommand != null && EyeTrackerPluginCellSelectedCommand != "")
                        {
                            POINT point = new POINT();
                            NativeMethods.GetCursorPos(ref point);
                            CheckDifferentPositionsAndStartAutoClickTimer(point.x, point.y);
                        }
                    }

                });
            }
            // A background thread does not keep the process alive at exit.
            trackMouseMovementsThread.IsBackground = true;
            trackMouseMovementsThread.Start();
        }
        public void StopThreadTrackMouseMovements()
        {
            // The polling loop ends on its next check of this flag.
            threadIsOn = false;
            trackMouseMovementsThread = null;
            OcularTimerSelection.Stop();
            OcularTimerSelection.Enabled = false;
        }

        /// <summary>
        /// Tracking event
        /// </summary>
        public void CheckDifferentPositionsAndStartAutoClickTimer(int current_X, int current_Y)
        {
            CurrentCursorPoint.X = current_X;
            CurrentCursorPoint.Y = current_Y;
            // Distance is measured from the anchor, which is set only when the dwell starts or
            // aborts. Slow drift therefore adds up against the starting point.
            double distance = DLens.EuclideanDistance(current_X, current_Y, PreviousCursorX, PreviousCursorY);
            // Inside a UWP app the dwell always aborts, even within the threshold.
            if (AppSizeChecker.IsInsideUWP(CurrentCursorPoint))
            {
                AbortAutoClick(current_X, current_Y);
                return;
            }
            // gaze is still within the threshold
            else if (distance < EyeTrackerGazeThresholdSelectionPx)
            {
                // The first sample inside the threshold starts the timer and fixes the anchor;
                // later samples only move the indicator.
                if (!timerStarted)
                {
                    timerStarted = true;
                    OcularTimerSelection.Start();
                    OcularTimerSelection.Enabled = true;
                    StartTime = DateTime.Now;
                    PreviousCursorX = current_X;
                    PreviousCursorY = current_Y;

                    if (Program.dgif != null)
                    {
                        // The progress bar spans the timer interval in milliseconds. dgif takes
                        // precedence when both forms exist.
                        Program.dgif.CreateProgressBar((int)OcularTimerSelection.Interval);
                    }
                    else if(Program.dlens != null)
                    {
                        // Half opacity shows the lens during the dwell; AbortAutoClick hides it
                        // with 0.
                        Program.dlens.SetFormOpacitySafely(0.5F);
                        Program.dlens.FollowCoordinates(current_X, current_Y);
                    }

                }
                else
                {
                    if(Program.dgif != null)
                    {
                        Program.dgif.FollowCoordinates(current_X, current_Y);
                    }
                    else if(Program.dlens != null)
                    {
                        Program.dlens.FollowCoordinates(current_X, current_Y);
                    }
                }

            }
            else
            {
                // Leaving the threshold re-anchors at the current point, so the next sample is
                // compared with it.
                AbortAutoClick(current_X, current_Y);
            }
        }

        /// <summary>
        /// When autoclick is no more necesary
        /// </summary>
        /// <param name="current_X"></param>
        /// <param name="current_Y"></param>
        public void AbortAutoClick(int current_X, int current_Y)
        {
            OcularTimerSelection.Stop();
            OcularTimerSelection.Enabled = false;
            // Clearing this lets the next in-threshold sample start a fresh dwell.
            timerStarted = false;
            PreviousCursorX = current_X;
            PreviousCursorY = current_Y;

            //Stop and hide if forms are activated
            if (Program.dgif != null)
            {
                Program.dgif.RemoveProgressBar();
            }
            else if (Program.dlens != null)
            {
                Program.dlens.SetFormOpacitySafely(0.0F);
            }
        }
    }
}
