using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using Matrix.View;
using Matrix.View.Editor;
using Matrix.View.Popup;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// ViewModel of CalibrationPage View. Allow to calibrate eye tracker.
    /// </summary>
    internal class CalibrationPageViewModel : BaseViewModel
    {
        #region Public properties

        private Color mainGridColor = Color.White;
        /// <summary>
        /// Define the background color of calibration page
        /// </summary>
        public Color MainGridColor
        {
            get { return mainGridColor; }
            set { SetProperty(ref mainGridColor, value); }
        }

        private KeyValuePair<string, string> currentCalibrationTarget;
        /// <summary>
        /// Gets or sets the currently selected calibration target for the eye tracker.
        /// The calibration target is represented as a key-value pair, where the key is the name of the target.
        /// </summary>
        public KeyValuePair<string, string> CurrentCalibrationTarget
        {
            get => currentCalibrationTarget;
            set => SetProperty(ref currentCalibrationTarget, value);
        }

        private string currentCalibrationTargetPath;
        /// <summary>
        /// Gets or sets the file path of the currently selected calibration target.
        /// This path is used to load the image resource for the calibration target in the UI.
        /// </summary>
        public string CurrentCalibrationTargetPath
        {
            get => currentCalibrationTargetPath;
            set => SetProperty(ref currentCalibrationTargetPath, value);
        }

        private SolidColorBrush calibrationBackColor = (SolidColorBrush)_brushConverter.Convert("#FFF4F4F5", null, null, null);
        /// <summary>
        /// Sets the background color of calibration page. This color will be displayed behind the calibration target during the calibration process.
        /// </summary>
        public SolidColorBrush CalibrationBackColor
        {
            get => calibrationBackColor;
            set => SetProperty(ref calibrationBackColor, value);
        }

        private SolidColorBrush calibrationTargetExternalColor = (SolidColorBrush)_brushConverter.Convert("#FFFF0000", null, null, null);
        /// <summary>
        /// Sets the color of external part of the calibration target. This color is used for the outer ring of the target.
        /// </summary>
        public SolidColorBrush CalibrationTargetExternalColor
        {
            get => calibrationTargetExternalColor;
            set => SetProperty(ref calibrationTargetExternalColor, value);
        }

        private SolidColorBrush calibrationTargetInternalColor = (SolidColorBrush)_brushConverter.Convert("#FFFFFFFF", null, null, null);
        /// <summary>
        /// Sets the color of the internal part of the calibration target. This color is used for the inner circle of the target.
        /// </summary>
        public SolidColorBrush CalibrationTargetInternalColor
        {
            get => calibrationTargetInternalColor;
            set => SetProperty(ref calibrationTargetInternalColor, value);
        }

        private bool targetIsVisible;
        /// <summary>
        /// Gets or sets a value indicating whether the calibration target is visible.
        /// When true, the calibration target is displayed on the screen; when false, it is hidden.
        /// </summary>
        public bool TargetIsVisible
        {
            get => targetIsVisible;
            set => SetProperty(ref targetIsVisible, value);
        }

        private bool isCalibrationTargetAnimated;
        /// <summary>
        /// Gets or sets a value indicating whether the calibration target is animated.
        /// When true, the calibration target will animate to move across the screen.
        /// </summary>
        public bool IsCalibrationTargetAnimated
        {
            get => isCalibrationTargetAnimated;
            set => SetProperty(ref isCalibrationTargetAnimated, value);
        }

        private double targetX = -35;
        /// <summary>
        /// The X coordinate of the calibration target. This is used for the SetCenteredPosition RelativeLayoutp property of the calibration target view.
        /// </summary>
        public double TargetX
        {
            get => targetX;
            set => SetProperty(ref targetX, value);
        }

        private double targetY = -35;
        /// <summary>
        /// The Y coordinate of the calibration target. This is used for the SetYConstraint RelativeLayout property of the calibration target view.
        /// </summary>
        public double TargetY
        {
            get => targetY;
            set => SetProperty(ref targetY, value);
        }

        private double targetWidth = 120;
        /// <summary>
        /// The width of the calibration target view. This is used for the SetWidthConstraint RelativeLayout property of the calibration target view.
        /// </summary>
        public double TargetWidth
        {
            get => targetWidth;
            set => SetProperty(ref targetWidth, value);
        }

        private double targetHeight = 120;
        /// <summary>
        /// The height of the calibration target view. This is used for the SetHeightConstraint RelativeLayout property of the calibration target view.
        /// </summary>
        public double TargetHeight
        {
            get => targetHeight;
            set => SetProperty(ref targetHeight, value);
        }

        private double _targetScale = 1;
        /// <summary>
        /// Gets or sets the scale factor applied to the calibration target during animation.
        /// A value of 1 represents the original size; values greater than 1 enlarge the target, while values less than 1 shrink it.
        /// </summary>
        public double TargetScale
        {
            get => _targetScale;
            set => SetProperty(ref _targetScale, value);
        }

        private double _targetAnchorX = 0.5;
        /// <summary>
        /// Gets or sets the anchor point on the X-axis (horizontal) for scaling the calibration target.
        /// Scaling occurs relative to this point; the value ranges from 0.0 (left edge) to 1.0 (right edge).
        /// For example:
        /// - 0.0 → left
        /// - 0.5 → center
        /// - 1.0 → right
        /// </summary>
        public double TargetAnchorX
        {
            get => _targetAnchorX;
            set => SetProperty(ref _targetAnchorX, value);
        }

        private double _targetAnchorY = 0.5;
        /// <summary>
        /// Gets or sets the anchor point on the Y-axis (vertical) for scaling the calibration target.
        /// Scaling occurs relative to this point; the value ranges from 0.0 (top) to 1.0 (bottom).
        /// For example:
        /// - 0.0 → top
        /// - 0.5 → center
        /// - 1.0 → bottom
        /// </summary>
        public double TargetAnchorY
        {
            get => _targetAnchorY;
            set => SetProperty(ref _targetAnchorY, value);
        }

        /// <summary>
        /// Internal property to determine if the calibration has been started from the settings in player.
        /// </summary>
        public bool CalibrationStartedFromSettingsInPlayer { get; internal set; } = false;

        /// <summary>
        /// Key used to exit the calibration page
        /// </summary>
        string exitCalibrationKeyButton { get; } = "F12";

        private bool _showEyeGazingResult = true;
        /// <summary>
        /// Point used to store the target point until calibration is completed
        /// </summary>
        public System.Drawing.Point? PendingTargetPoint { get; set; }
        /// <summary>
        /// Count of pupil data received from the eye tracker
        /// </summary>
        public int PupilDataCount { get; set; }
        /// <summary>
        /// Number of data points required to reach the target for calibration
        /// </summary>
        private static readonly int dataPointsToReachTarget = 5;
        #endregion

        #region Private members

        /// <summary>
        /// Gets the current user settings from the current state service.
        /// </summary>
        private UserSettings currentUserSettings { get; set; }

        /// <summary>
        /// Define if the calibration has been completed or not
        /// </summary>
        private bool _calibrationCompleted = false;

        /// <summary>
        /// Page used to manage calibration
        /// </summary>
        private CalibrationPage _calibrationPage = null;

        static Matrix.Helpers.BrushFromHexConverter _brushConverter = new Matrix.Helpers.BrushFromHexConverter();

        /// <summary>
        /// Define the current state service
        /// </summary>
        private readonly ICurrentStateService currentStateService;

        /// <summary>
        /// Define the navigation service
        /// </summary>
        private readonly INavigationService navigationService;
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="currentStateService"></param>
        public CalibrationPageViewModel(ICurrentStateService currentStateService, INavigationService navigationService)
        {
            this.currentStateService = currentStateService;
            this.navigationService = navigationService;
        }

        /// <summary>
        /// Method called to force view to complete dependency property update
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public override Task InitializeAsync(object parameter)
        {
            try
            {
                // Settings are read once here; the colours and target choice stay as loaded for
                // the whole calibration.
                currentUserSettings = currentStateService.CurrentUserSettings;

                if (currentUserSettings?.OcularParameters != null)
                {
                    CurrentCalibrationTarget = currentUserSettings.OcularParameters.SelectedCalibrationTarget;
                    CurrentCalibrationTargetPath = currentUserSettings.OcularParameters.CurrentCalibrationTargetPath;
                    IsCalibrationTargetAnimated = currentUserSettings.OcularParameters.IsCalibrationTargetAnimated;
                    _showEyeGazingResult = currentUserSettings.OcularParameters.CanShowGazingResults;
                }
            }
            catch (Exception e)
            {
                var message = "Exception catched on CalibrationPageViewModel.InitializeAsync(...): " + e.Message;
            }
            return base.InitializeAsync(parameter);
        }

        /// <summary>
        /// Starts the eye tracker calibration
        /// </summary>
        /// <param name="CalibrationPage"></param>
        public async void OnViewInitialized(CalibrationPage CalibrationPage)
        {
            _calibrationPage = CalibrationPage;
            ClearPreviousCalibrationResults();

            AppViewModel.App.IsEyeTrackerCalibrationStarted = true;

            // Full screen with a hidden cursor keeps anything except the target from drawing the
            // eye.
            await (DependencyService.Get<IPageManager>()).SetFullScreenView();
            Windows.UI.Xaml.Window.Current.CoreWindow.PointerCursor = null;
            _calibrationCompleted = false;

            MainGridColor = Color.Black;
            TargetIsVisible = false;

            // Only the Intelligaze and Eyetech models have their own starting layout; every other
            // model, including none selected, uses the default placement.
            var currentEyeTracker = currentUserSettings?.OcularParameters.SelectedEyeTracker;
            bool isUsingEyetechTracker = currentEyeTracker == EyeTrackers.Eyetech;
            bool isUsingIntelligazeTracker = currentUserSettings?.OcularParameters.SelectedEyeTracker == EyeTrackers.Intelligaze;

            TargetWidth = 120;
            TargetHeight = 120;
            TargetScale = 1;

            if (isUsingIntelligazeTracker)
            {
                DrawFirstIntelligazeTarget();
            }
            else if (isUsingEyetechTracker)
            {
                DrawFirstEyeTechTarget();
            }
            else
            {
                DrawFirstLorvitixTarget();
            }

            // Uses the initial position computed above so the shrink animation starts from the
            // first target.
            var posX = targetX;
            var posY = targetY;

            // Send the event to animate the points
            MessagingCenter.Send(this, "StopShrink", (posX, posY));

            // The page stays black with the target hidden for two seconds, then switches to the
            // user's colours and shows the target.
            await Task.Delay(2000);

            CalibrationBackColor = (SolidColorBrush)_brushConverter.Convert(currentUserSettings?.OcularParameters?.CalibrationBackColor, null, null, null);
            CalibrationTargetExternalColor = (SolidColorBrush)_brushConverter.Convert(currentUserSettings?.OcularParameters?.CalibrationTargetExternalColor, null, null, null);
            CalibrationTargetInternalColor = (SolidColorBrush)_brushConverter.Convert(currentUserSettings?.OcularParameters?.CalibrationTargetInternalColor, null, null, null);
            TargetIsVisible = true;

            await Task.Delay(1000);

            //Wait for console app to successfully connected to lsl channel...
            do
            {
            } while (Matrix.Shared.Utility.ConsoleLinker.Instance.Connection == null);

            //Register to the lsl channel pull done
            ConsoleLinker.Instance.CalibrationEvent -= Instance_CalibrationEvent;
            ConsoleLinker.Instance.CalibrationEvent += Instance_CalibrationEvent;
            ConsoleLinker.PupilsDataChanged -= ConsoleLinker_PupilsDataChanged;
            ConsoleLinker.PupilsDataChanged += ConsoleLinker_PupilsDataChanged;

            //Start calibration!
            ConsoleLinker.Instance.StartCalibration();
        }

        /// <summary>
        /// Method used to place the first calibration target for the default eye tracker
        /// </summary>
        private void DrawFirstLorvitixTarget()
        {
            // Converts pixel coordinates to device-independent units; at 144 DPI the factor is
            // 0.667, so 25 px becomes 17.
            double resizeFactor = 96 / (double)AppViewModel.CurrentDpi;

            //starting calibration point: Standard cross
            if (CurrentCalibrationTarget.Key.Equals("Standard"))
            {
                int x = (int)Math.Round(25 * resizeFactor);
                int y = (int)Math.Round(25 * resizeFactor);

                // TargetX/Y are the top-left corner, so half the target size is subtracted to
                // centre it on the point.
                TargetX = x - TargetWidth / 2;
                TargetY = y - TargetHeight / 2;
            }
            else
            {
                TargetX = 0;
                TargetY = 0;
            }
        }

        /// <summary>
        /// Method used to place the first calibration target for the Eyetech eye tracker
        /// </summary>
        private void DrawFirstEyeTechTarget()
        {
            double resizeFactor = 96 / (double)AppViewModel.CurrentDpi;
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            var screenWidthPixels = mainDisplayInfo.Width;

            var screenHeightPixels = mainDisplayInfo.Height;

            // Five-point Eyetech calibration starts at the screen centre, e.g. 1920 px wide at 96
            // DPI gives X = 960 - 60 = 900.
            if (currentUserSettings.OcularParameters.TargetNumber == 5)
            {
                TargetX = resizeFactor * (screenWidthPixels / 2) - TargetWidth / 2;
                TargetY = resizeFactor * (screenHeightPixels / 2) - TargetHeight / 2;
            }
            //starting calibration point: LeftTop (first point)
            else if (CurrentCalibrationTarget.Key.Equals("Standard"))
            {
                System.Drawing.Size calibrationScreenSize = new System.Drawing.Size(Convert.ToInt32(screenWidthPixels), Convert.ToInt32(screenHeightPixels));
                // The Standard first point is 2% in from the top-left corner, e.g. (38, 21) on a
                // 1920×1080 screen.
                var startingCalibrationPoint = new Point(2 * calibrationScreenSize.Width / 100, 2 * calibrationScreenSize.Height / 100);

                var calibrationTargetX = (int)Math.Round(startingCalibrationPoint.X * resizeFactor);
                var calibrationTargetY = (int)Math.Round(startingCalibrationPoint.Y * resizeFactor);

                TargetX = calibrationTargetX - TargetWidth / 2;
                TargetY = calibrationTargetY - TargetHeight / 2;
            }
            else
            {
                TargetX = 0;
                TargetY = 0;
            }
        }

        private void DrawFirstIntelligazeTarget()
        {
            double resizeFactor = 96 / (double)AppViewModel.CurrentDpi;

            // Get screen size in pixels
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double screenWidthPixels = mainDisplayInfo.Width;
            double screenHeightPixels = mainDisplayInfo.Height;

            double normalizedX, normalizedY;

            switch (currentUserSettings?.OcularParameters?.TargetNumber)
            {
                // Sixteen-point Intelligaze calibration starts at 35% of each axis; every other
                // count starts at the centre.
                case 16:
                    normalizedX = 0.35;
                    normalizedY = 0.35;
                    break;
                default:
                    normalizedX = 0.5;
                    normalizedY = 0.5;
                    break;
            }

            double calibrationTargetXD = normalizedX * screenWidthPixels * resizeFactor;
            double calibrationTargetYD = normalizedY * screenHeightPixels * resizeFactor;

            if (CurrentCalibrationTarget.Key.Equals("Standard"))
            {
                TargetX = calibrationTargetXD - TargetWidth / 2;
                TargetY = calibrationTargetYD - TargetHeight / 2;
            }
            else
            {
                // Non-Standard targets are positioned by edge snapping rather than plain centring,
                // so they stay fully on screen.
                TargetX = calibrationTargetXD;
                TargetY = calibrationTargetYD;

                var adjusted = AdjustScreenCoordinates(TargetX, TargetY, TargetWidth, TargetHeight, mainDisplayInfo);
                TargetX = adjusted.x;
                TargetY = adjusted.y;
            }
        }

        /// <summary>
        /// Method used to manage if there are previous calibration results
        /// </summary>
        private void ClearPreviousCalibrationResults()
        {
            // ToList copies the matches first so children can be removed while iterating; every
            // Frame and Ellipse goes, including result markers from an earlier run.
            foreach (var child in _calibrationPage.MainLayout.Children.Where(child => child is Frame || child is Ellipse).ToList())
            {
                _calibrationPage.MainLayout.Children.Remove(child);
            }
        }

        /// <summary>
        /// Adjusts the center target dont reach screen border
        /// </summary>
        /// <param name="x">The x coordinate of the target center.</param>
        /// <param name="y">The y coordinate of the target center.</param>
        /// <param name="targetWidth">The width of the target.</param>
        /// <param name="targetHeight">The height of the target.</param>
        /// <param name="displayInfo">The screen display information.</param>
        /// <returns>A tuple containing the adjusted x and y coordinates.</returns>
        private (double x, double y) AdjustScreenCoordinates(double x, double y, double targetWidth, double targetHeight, DisplayInfo displayInfo)
        {
            // Get screen dimensions in pixels
            double screenWidth = displayInfo.Width / displayInfo.Density;
            double screenHeight = displayInfo.Height / displayInfo.Density;

            // Define thresholds for proximity to edges (e.g., 10% of the screen dimensions)
            double edgeThreshold = 0.1;

            // Determine proximity to edges
            bool nearLeftEdge = x <= screenWidth * edgeThreshold;
            bool nearRightEdge = x >= screenWidth * (1 - edgeThreshold);
            bool nearTopEdge = y <= screenHeight * edgeThreshold;
            bool nearBottomEdge = y >= screenHeight * (1 - edgeThreshold);

            // Adjust horizontal position based on proximity to left or right edge
            if (nearLeftEdge)
                x = 0; // Snap to left edge
            else if (nearRightEdge)
                x = screenWidth - targetWidth; // Snap to right edge
            else
                x -= targetWidth / 2; // Center horizontally

            // Adjust vertical position based on proximity to top or bottom edge
            if (nearTopEdge)
                y = 0; // Snap to top edge
            else if (nearBottomEdge)
                y = screenHeight - targetHeight; // Snap to bottom edge
            else
                y -= targetHeight / 2; // Center vertically

            return (x, y);
        }



        /// <summary>
        /// Method called when the content of calibration page is tapped.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ContentGesture_Tapped(object sender, System.EventArgs e)
        {
            // Detached before exiting so a second tap cannot start navigation twice.
            _calibrationPage.ContentGesture.Tapped -= ContentGesture_Tapped;
            ExitFromCalibrationPage();
        }

        /// <summary>
        /// Method called when a calibration event is received from the console linker.
        /// </summary>
        private void Instance_CalibrationEvent(object sender, Tuple<object, object> e)
        {
            var firstValue = e.Item1 as string;

            if (firstValue != null)
            {
                // A "targetDone" string means the current point was accepted: the ring turns
                // green, a beep plays and the sample count restarts at zero for the next point.
                // Any other string is ignored.
                if (firstValue == "targetDone")
                {
                    MainThread.BeginInvokeOnMainThread(() => CalibrationTargetExternalColor = Xamarin.Forms.Brush.Green);
                    AppViewModel.App.SoundPlayer.PlaySound("CalibrationBeep");
                    PupilDataCount = 0;
                }
                return;
            }

            // A Point payload carries the next target position; Item2 is cast to bool and decides
            // whether the exit key and tap handlers are attached for this target.
            if (e.Item1 is System.Drawing.Point)
            {
                var targetPoint = (System.Drawing.Point)e.Item1;

                // Property and layout changes run on the main thread because calibration events
                // arrive from the console link.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _calibrationCompleted = false;
                    TargetIsVisible = true;
                    MainGridColor = Color.Black;
                    CalibrationBackColor = (SolidColorBrush)_brushConverter.Convert(currentUserSettings?.OcularParameters?.CalibrationBackColor, null, null, null);
                    CalibrationTargetExternalColor = (SolidColorBrush)_brushConverter.Convert(currentUserSettings?.OcularParameters?.CalibrationTargetExternalColor, null, null, null);
                    CalibrationTargetInternalColor = (SolidColorBrush)_brushConverter.Convert(currentUserSettings?.OcularParameters?.CalibrationTargetInternalColor, null, null, null);

                    if (CurrentCalibrationTarget.Key.Equals("Standard"))
                    {
                        TargetWidth = 120;
                        TargetHeight = 120;
                        // Standard targets treat the incoming point as the target centre, so half
                        // the 120 size is subtracted; e.g. point (500, 300) gives TargetX 440,
                        // TargetY 240.
                        TargetX = targetPoint.X - TargetWidth / 2;
                        TargetY = targetPoint.Y - TargetHeight / 2;
                    }
                    else
                    {
                        TargetWidth = 120;
                        TargetHeight = 120;
                        TargetX = targetPoint.X;
                        TargetY = targetPoint.Y;

                        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                        var adjusted = AdjustScreenCoordinates(TargetX, TargetY, TargetWidth, TargetHeight, mainDisplayInfo);
                        TargetX = adjusted.x;
                        TargetY = adjusted.y;

                        // Only non-Standard targets record a pending point, which later lets the
                        // pupil-sample counter trigger the shrink animation.
                        PendingTargetPoint = targetPoint;
                    }
                    // Send the event to animate the points
                    MessagingCenter.Send(this, "StopShrink", (TargetX, TargetY));

                    //Attache exit event
                    if ((bool)e.Item2)
                    {
                        MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
                        // Unsubscribing first keeps a single keyboard subscription even when
                        // several targets carry a true Item2.
                        MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener", (IKeyboardListener listener, string args) =>
                        {
                            manageKeyUp(args);
                        }, null);

                        // Removing before adding keeps exactly one tap handler attached across
                        // repeated target events.
                        _calibrationPage.ContentGesture.Tapped -= ContentGesture_Tapped;
                        _calibrationPage.ContentGesture.Tapped += ContentGesture_Tapped;
                    }
                });              
                return;
            }

            //Target completed
            if (e.Item1 is bool targetCompleted && targetCompleted)
            {
                try
                {
                    AppViewModel.App.SoundPlayer.PlaySound("CalibrationBeep");
                    _calibrationCompleted = true;
                    TargetIsVisible = false;

                    // Unhooking both events here stops late samples or targets from changing the
                    // results screen.
                    Matrix.Shared.Utility.ConsoleLinker.Instance.CalibrationEvent -= Instance_CalibrationEvent;
                    Matrix.Shared.Utility.ConsoleLinker.PupilsDataChanged -= ConsoleLinker_PupilsDataChanged;

                    List<CalibrationDataResults> results = new List<CalibrationDataResults>();
                    if (e.Item2 is List<object> dataResults)
                    {
                        var calibrationDone = (int)dataResults.FirstOrDefault();
                        var targetNumber = dataResults[1];
                        var currentTarget = dataResults[2];
                        // Reads exactly TargetNumber results starting at index 3; a shorter list
                        // throws and is caught below, and then no results are drawn.
                        for (int i = 3; i < (3 + currentUserSettings.OcularParameters.TargetNumber); i++)
                        {
                            results.Add((CalibrationDataResults)dataResults[i]);
                        }
                    }

                    // Result frames and ellipses are built on the main thread because they are
                    // added to the page layout.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Clear previous calibration results if any
                        ClearPreviousCalibrationResults();
                        var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;

                        for (int i = 0; i < results.Count; i++)
                        {
                            var corFromRes = results[i].ScreenCoordinates;
                            double targetX = corFromRes.X;
                            double targetY = corFromRes.Y;

                            double resultLeftX, resultRightX;

                            resultLeftX = results[i].ResultLeft;
                            resultRightX = results[i].ResultRight;

                            int targetNumber; // Declare the variable

                            // The first branch already handles OnlyLeftEye, so inside the switch
                            // only OnlyRightEye and the default average take effect.
                            if (currentUserSettings?.OcularParameters?.SelectedTrackingEyes == EyesToTracker.OnlyLeftEye)
                            {
                                // Special case for OnlyLeftEye
                                targetNumber = (int)resultLeftX;
                            }
                            else
                            {
                                // Determine the applicable coordinate
                                var selectedEye = currentUserSettings?.OcularParameters?.SelectedTrackingEyes;

                                // Use a switch statement for selectedEye
                                switch (selectedEye)
                                {
                                    case EyesToTracker.OnlyLeftEye:
                                        targetNumber = (int)resultLeftX;
                                        break;
                                    case EyesToTracker.OnlyRightEye:
                                        targetNumber = (int)resultRightX;
                                        break;
                                    default:
                                        // Default: Average of left and right eyes
                                        targetNumber = (int)Math.Round((resultLeftX + resultRightX) / 2, MidpointRounding.AwayFromZero);
                                        break;
                                }
                            }

                            double resultantPointLeftX = results[i].ResultantPointLeft.X;
                            double resultantPointLeftY = results[i].ResultantPointLeft.Y;

                            double resultantPointRightX = results[i].ResultantPointRight.X;
                            double resultantPointRightY = results[i].ResultantPointRight.Y;

                            TargetHeight = 120;
                            TargetWidth = 120;

                            // Result frames use the same edge snapping as live targets, so each
                            // circle appears where its target was drawn.
                            var adjusted = AdjustScreenCoordinates(targetX, targetY, TargetWidth, TargetHeight, mainDisplayInfo);
                            targetX = adjusted.x;
                            targetY = adjusted.y;
                            Frame frame = new Frame
                            {
                                BackgroundColor = Color.WhiteSmoke,
                                BorderColor = Color.Black,
                                HeightRequest = TargetHeight,
                                WidthRequest = TargetWidth,
                                TranslationX = (targetX),
                                TranslationY = (targetY),
                                HorizontalOptions = LayoutOptions.Start,
                                VerticalOptions = LayoutOptions.Start,
                                Padding = 0,
                                CornerRadius = (float)TargetWidth / 2,
                                Content = new Label
                                {
                                    Text = targetNumber.ToString(),
                                    BackgroundColor = Color.WhiteSmoke,
                                    FontSize = TargetWidth / 3,
                                    TextColor = Color.Black,
                                    Margin = 0,
                                    HorizontalOptions = LayoutOptions.Center,
                                    VerticalOptions = LayoutOptions.Center,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                },
                            };
                            _calibrationPage.MainLayout.Children.Add(frame);

                            if (_showEyeGazingResult)
                            {
                                // Green marks the left-eye gaze point and red the right; each
                                // ellipse is half the target size and offset by a quarter of the
                                // target, so it centres on the point; e.g. a point at 400 with
                                // size 120 gives margin 370.
                                _calibrationPage.MainLayout.Children.Add(new Ellipse
                                {
                                    Fill = Brush.Green,
                                    Stroke = Brush.Black,
                                    Opacity = 0.50,
                                    HeightRequest = TargetWidth / 2,
                                    WidthRequest = TargetWidth / 2,
                                    Margin = new Thickness(
                                        resultantPointLeftX - (TargetWidth / 2) / 2,
                                        resultantPointLeftY - (TargetHeight / 2) / 2
                                        , 0, 0)

                                });

                                _calibrationPage.MainLayout.Children.Add(new Ellipse
                                {
                                    Fill = Brush.Red,
                                    Stroke = Brush.Black,
                                    Opacity = 0.50,
                                    HeightRequest = TargetWidth / 2,
                                    WidthRequest = TargetWidth / 2,
                                    Margin = new Thickness(
                                        resultantPointRightX - (TargetWidth / 2) / 2,
                                        resultantPointRightY - (TargetHeight / 2) / 2
                                        , 0, 0)

                                });
                            }
                        }

                        // Delay for 3 seconds before executing the navigation actions
                        if (AppViewModel.App.IsPlayer && !CalibrationStartedFromSettingsInPlayer)
                        {
                            MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
                            _calibrationPage.ContentGesture.Tapped -= ContentGesture_Tapped;

                            // Leaves the results on screen for three seconds before leaving the
                            // page.
                            await Task.Delay(3000);
                            await navigationService.PopAsync();

                            // Check if calibration was started from settings in player
                            if (CalibrationStartedFromSettingsInPlayer)
                            {
                                // Navigate to the settings view
                                AppViewModel.App.IsSettingsOpenedFromPlayer = true;
                                await navigationService.ShowRGPopupAsync<SettingsPopup>(new SettingsPopup(currentStateService.CurrentUser.ID));

                            }
                        }
                    });
                }
                catch (Exception e2)
                {
                    System.Console.WriteLine(e2.Message.ToString() + "\t" + e2.StackTrace.ToString());
                }
            }
        }

        private void manageKeyUp(string args)
        {
            // Only F12 exits; other keys are ignored and the subscription stays active.
            if (args == exitCalibrationKeyButton)
            {
                MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
                ExitFromCalibrationPage();
                return;
            }
        }

        /// <summary>
        /// Resets the started flag and the sample state so the next calibration starts fresh.
        /// </summary>
        public void Dispose()
        {
            AppViewModel.App.IsEyeTrackerCalibrationStarted = false;
            PupilDataCount = 0;
            PendingTargetPoint = null;
        }

        /// <summary>
        /// Method used to exit from calibration page and navigate to corresponding page.
        /// </summary>
        public async void ExitFromCalibrationPage()
        {
            // Handlers are removed before navigating so events arriving during the transition do
            // not touch this page.
            Matrix.Shared.Utility.ConsoleLinker.Instance.CalibrationEvent -= Instance_CalibrationEvent;
            Matrix.Shared.Utility.ConsoleLinker.PupilsDataChanged -= ConsoleLinker_PupilsDataChanged;

            if (!AppViewModel.App.IsPlayer)
            {
                // Outside the player, exit returns to the structure sets view and reopens
                // settings.
                await navigationService.NavigateTo<StructureSetsView>(() => StructureSetsView.CreateInstance(currentStateService.CurrentUser.ID)); //redirect to structure sets if calibration is opened by dataset editor
                await navigationService.ShowRGPopupAsync<SettingsPopup>(new SettingsPopup(currentStateService.CurrentUser.ID));
            }
            else
            {
                await navigationService.PopAsync();

                if (CalibrationStartedFromSettingsInPlayer)
                {
                    AppViewModel.App.IsSettingsOpenedFromPlayer = true;
                    await navigationService.ShowRGPopupAsync<SettingsPopup>(new SettingsPopup(currentStateService.CurrentUser.ID));
                }
            }

            // a way to stop the calibration process
            ConsoleLinker.Instance.StopCalibration();
        }

        /// <summary>
        /// Method called when pupil data is changed.
        /// </summary>
        /// <param name="pupilsData"></param>
        private void ConsoleLinker_PupilsDataChanged(ConsoleLinker.PupilsData pupilsData)
        {
            // Check if the pupil data is present for the selected eye(s)
            var selectedEye = currentUserSettings?.OcularParameters?.SelectedTrackingEyes;

            // With no tracking-eye setting, a sample counts only when both pupils are present,
            // matching the default branch of the switch.
            if (selectedEye.HasValue)
            {
                switch (selectedEye.Value)
                {
                    case EyesToTracker.OnlyLeftEye:
                        if (pupilsData.leftPupilPresent)
                        {
                            PupilDataCount++;
                        }
                        break;
                    case EyesToTracker.OnlyRightEye:
                        if (pupilsData.rightPupilPresent)
                        {
                            PupilDataCount++;
                        }
                        break;
                    default:
                        // Both eyes required
                        if (pupilsData.leftPupilPresent && pupilsData.rightPupilPresent)
                        {
                            PupilDataCount++;
                        }
                        break;
                }
            }
            else
            {
                // both eyes should be present
                if (pupilsData.leftPupilPresent && pupilsData.rightPupilPresent)
                {
                    PupilDataCount++;
                }
            }

            // Animation fires only once per target: PendingTargetPoint is set only for
            // non-Standard targets and cleared before the shrink message, so later samples for the
            // same target add to the count without re-triggering. With dataPointsToReachTarget =
            // 5, the fifth qualifying sample starts the shrink.
            if (PupilDataCount >= dataPointsToReachTarget && PendingTargetPoint != null)
            {
                // Call the animation method
                if (!CurrentCalibrationTarget.Key.Equals("Standard"))
                {
                    PendingTargetPoint = null;

                    // Wait for the transition to finish
                    if (IsCalibrationTargetAnimated)
                    {
                        // Busy-waits on the event thread until the console reports the translation
                        // is finished, so the shrink never starts mid-move; this blocks the
                        // handler for as long as the flag stays false.
                        do { } while (!ConsoleLinker.Instance.IsCalibTargetTranslationDone);
                    }
                    MessagingCenter.Send(this, "AnimateShrink");
                }
            }
        }

        #endregion
    }
}
