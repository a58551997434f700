/*
 * Polls the cursor position about thirty times a second on a background thread and hands it to an
 * AutoClick instance. Start launches the loop once and ignores further calls while it runs; Stop
 * clears the running flag and ends the thread. Each pass tests the cursor against the UWP app area
 * only when Program reports matrix-player and computer-control-grid mode and IsSetCursorPos is
 * set. Then, if the AutoClick instance holds a non-empty plugin command and those two Program
 * modes hold, a cursor inside that area aborts the auto-click, and one outside goes to AutoClick
 * to compare positions and start or abort its timer.
 */
using Vanara.PInvoke;
using static Vanara.PInvoke.User32;
using static Vanara.PInvoke.Kernel32;
using System.ComponentModel.Design;
using System.Windows.Forms;

using System.Threading;
using Windows.Security.Credentials.UI;
using Windows.Media.Protection.PlayReady;

namespace EyeTrackingConsole.EyeTracking
{
    internal class ExternalTrackerHandler
    {
        
        Thread _autoclickCheckerThread;
        AutoClick _autoClickInstance;
        /// <summary>
        /// Poll period in milliseconds; 33 ms gives about 30 passes per second.
        /// </summary>
        const int _sleepTime = 33;
        /// <summary>
        /// When false the UWP area test never runs, so every position goes to the timer path.
        /// </summary>
        public bool IsSetCursorPos = false;
        bool _running = false;
        public ExternalTrackerHandler(AutoClick autoClickInstance, bool isSetCursorPos)
        {
            _autoClickInstance = autoClickInstance;
            IsSetCursorPos = isSetCursorPos;
        }

        public void Start()
        {
            if (_running) return;
            _running = true;
            _autoclickCheckerThread = new Thread(AutoClickEnabler);
            _autoclickCheckerThread.Start();
        }
        public void Stop()
        {
            _running = false;
            _autoclickCheckerThread.Abort();
            _autoclickCheckerThread.Interrupt();
        }
        private void AutoClickEnabler()
        {
            while (_running)
            {

                var mousePosition = System.Windows.Forms.Control.MousePosition;

                var cursorIsInsideUWP = false;
                // The area test is skipped at (0,0), so a cursor at the screen origin counts as
                // outside and reaches the timer path.
                if (mousePosition.X != 0 || mousePosition.Y != 0)
                {
                    if (Program.IsMatrixPlayer && IsSetCursorPos)
                    {
                        if (Program.IsComputerControlGrid)                       
                        {
                            cursorIsInsideUWP = AppSizeChecker.IsInsideUWP(mousePosition);
                        }
                    }
                }

                if (_autoClickInstance.EyeTrackerPluginCellSelectedCommand != null && _autoClickInstance.EyeTrackerPluginCellSelectedCommand != ""
                    && Program.IsMatrixPlayer && Program.IsComputerControlGrid)
                {
                    if (cursorIsInsideUWP == true) _autoClickInstance.AbortAutoClick(mousePosition.X, mousePosition.Y); // Start or abort AutoClickTimer                  
                    else _autoClickInstance.CheckDifferentPositionsAndStartAutoClickTimer(mousePosition.X, mousePosition.Y); // Start or abort AutoClickTimer
                }

                

                System.Threading.Thread.Sleep(_sleepTime);
            }            
        }

      
    }
}
