/*
 * Turns gaze coordinates into injected pen-hover input, but gives recent physical mouse movement
 * precedence over gaze. The single shared instance starts a timer when it is created; the timer
 * polls the cursor every 50 milliseconds and records when it last moved. SetGazeCoordinates drops
 * gaze points while that record is younger than MousePriorityDurationSeconds, unless computer
 * control mode is on. Pen injection starts lazily on the first accepted point and is torn down by
 * UninitializePen. The lock guards the last position and move time, which the timer thread writes
 * and callers read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Windows.UI.Input.Preview.Injection;
using Point = Xamarin.Forms.Point;

namespace Matrix.Shared.Utility
{
    public class GazeInputManager
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out POINT lpPoint);
        private static GazeInputManager _instance;
        private readonly object _lockObject = new object();
        
        /// <summary>
        /// The object is created on first access, and its constructor starts the polling timer, so
        /// the first read of Instance begins cursor monitoring.
        /// </summary>
        public static GazeInputManager Instance => _instance ?? (_instance = new GazeInputManager());

        private bool _isSetCursorPos = true;
        private InputInjector _deviceInputInjector;
        private bool _isPenInitialized = false;
        private bool _isComputerControlMode = false;
        private Point _lastMousePosition;
        private DateTime _lastMouseMoveTime;
        private Timer _mouseCheckTimer;
        
        public double MousePriorityDurationSeconds { get; set; } = 3.0;
        
        private const int MOUSE_CHECK_INTERVAL_MS = 50;

        private GazeInputManager()
        {
            // TryCreate can return null. In that case SetGazeCoordinates never injects anything
            // and the pen is never initialized.
            _deviceInputInjector =  InputInjector.TryCreate();
            _lastMousePosition = GetCurrentMousePosition();
            // MinValue means no movement has been seen yet. IsMousePriorityActive treats that as
            // no priority, so gaze works right after startup.
            _lastMouseMoveTime = DateTime.MinValue;
            StartMouseMonitoring();
        }

        private void StartMouseMonitoring()
        {
            // A due time of 0 runs the first poll at once; later polls follow every
            // MOUSE_CHECK_INTERVAL_MS on a thread-pool thread.
            _mouseCheckTimer = new Timer(CheckMouseMovement, null, 0, MOUSE_CHECK_INTERVAL_MS);
        }

        private void CheckMouseMovement(object state)
        {
            var currentPosition = GetCurrentMousePosition();
            
            lock (_lockObject)
            {
                // A change of more than one pixel on either axis counts as movement: (100,100) to
                // (101,101) does not count, (100,100) to (102,100) does. The stored position
                // changes only on movement, so small steps add up. Two one-pixel steps in a row
                // pass the threshold on the second poll.
                if (Math.Abs(currentPosition.X - _lastMousePosition.X) > 1.0 || 
                    Math.Abs(currentPosition.Y - _lastMousePosition.Y) > 1.0)
                {
                    _lastMouseMoveTime = DateTime.Now;
                    _lastMousePosition = currentPosition;
                }
            }
        }

        private Point GetCurrentMousePosition()
        {
            POINT point;
            GetCursorPos(out point);
            return new Point(point.X, point.Y);
        }

        private bool IsMousePriorityActive()
        {
          
            // In computer control mode mouse priority is always off, so every gaze point is passed
            // on regardless of recent mouse use.
            if (_isComputerControlMode)
            {
                return false; // Priority always goes to computer control when mode is active
            }

            lock (_lockObject)
            {
                if (_lastMouseMoveTime == DateTime.MinValue)
                {
                    return false;
                }

                var timeSinceLastMouseMove = DateTime.Now - _lastMouseMoveTime;
                // With the default 3.0 seconds, a mouse move 2 seconds ago still blocks gaze, and
                // one 3.5 seconds ago does not.
                return timeSinceLastMouseMove.TotalSeconds < MousePriorityDurationSeconds;
            }
        }

        public void SetComputerControlMode(bool value)
        {
            _isComputerControlMode = value;
        }

        public void SetGazeCoordinates(Point point)
        {
           
            // This check comes first, so points dropped for mouse priority never trigger pen
            // initialization.
            if (IsMousePriorityActive())
            {
                return; // Mouse has priority, ignore eye tracking
            }

            // Injection also needs the flag that SetCursorPosEnabled controls. It defaults to
            // true.
            if (_deviceInputInjector != null  && _isSetCursorPos)
            {
              
                // InRange without InContact places a hovering pen at the point rather than a
                // touch. The int cast truncates, so 120.8 becomes 120.
                var pointerInfo = new InjectedInputPointerInfo
                {
                    PointerId = 0,
                    PixelLocation = new InjectedInputPoint
                    {
                        PositionX = (int)point.X,
                        PositionY = (int)point.Y
                    },
                    PointerOptions = InjectedInputPointerOptions.InRange
                };

                InjectedInputPenInfo testPenInput = new InjectedInputPenInfo()
                {
                    PointerInfo = pointerInfo,
                };

                // The first injection must follow InitializePenInjection. The flag makes that
                // happen only once, until UninitializePen clears it.
                if (!_isPenInitialized)
                {
                    _deviceInputInjector.InitializePenInjection(InjectedInputVisualizationMode.Default);
                    _deviceInputInjector.InjectPenInput(testPenInput);
                    _isPenInitialized = true;
                }   
                else _deviceInputInjector.InjectPenInput(testPenInput);
                }
        }

        public void UninitializePen()
        {
            // The flag is only set after injection through a non-null injector, so the injector
            // calls below always have one.
            if (_isPenInitialized)
            {
                _deviceInputInjector.UninitializePenInjection();   
               // The 3-pixel move is over the 1-pixel threshold in CheckMouseMovement. If the
               // cursor actually shifts that far, the next poll starts a new mouse-priority
               // window.
               DeltaMouseXYOf(3,3);
               
             
                _isPenInitialized = false;
            }
        }

        public bool IsPenInitialized => _isPenInitialized;

        public void SetCursorPosEnabled(bool value)
        {
            _isSetCursorPos = value;
        }
        void DeltaMouseXYOf(int pixelDriftX, int pixelDriftY)
        {
           InjectedInputMouseInfo  TestMouseInput = new InjectedInputMouseInfo();
            // With MoveNoCoalesce and without the absolute flag, DeltaX and DeltaY move the mouse
            // relative to its current place, and the move is not merged with other pending moves.
            TestMouseInput.MouseOptions = InjectedInputMouseOptions.MoveNoCoalesce;
            TestMouseInput.DeltaX = pixelDriftX;
            TestMouseInput.DeltaY = pixelDriftY;
            var inputs = new List<InjectedInputMouseInfo>();
            inputs.Add(TestMouseInput);
            _deviceInputInjector.InjectMouseInput(inputs);
        }

        public void Dispose()
        {
            // Only the timer is stopped. Instance keeps returning this object, but its last move
            // time no longer updates.
            _mouseCheckTimer?.Dispose();
        }
    }
}
