/*
 * Code-behind for a calibration page that shows a target view, cTarget, and animates it when the
 * view model sends messages. On appearing it initializes the view model, hides the pointer cursor,
 * and subscribes to the "AnimateShrink" and "StopShrink" messages. It then binds the target's size
 * and scale to the view model and hands the page to it. AnimateShrink shrinks the target toward an
 * anchor chosen from its screen position. StopShrink restores full size and moves the target,
 * clearing a shared ConsoleLinker flag while an animated move runs. On disappearing the page
 * unsubscribes, leaves full-screen mode, and disposes the view model and then itself.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Xamarin.Essentials;
using System.Runtime.CompilerServices;
using Matrix.Shared.Interfaces;

namespace Matrix.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalibrationPage : DisposableContent
    {
        internal CalibrationPageViewModel CalibrationPageVM => BindingContext as CalibrationPageViewModel;
        public AbsoluteLayout MainLayout => _mainLayout;

        /// <summary>
        /// The constructor adds this recognizer to the page content, so any Tapped handler attached
        /// to it receives taps anywhere on the page.
        /// </summary>
        public TapGestureRecognizer ContentGesture = new TapGestureRecognizer();
        public CalibrationPage(bool calibrationStartedFromSettingsInPlayer = false)
        {
            InitializeComponent();
            BindingContext = App.Container.Resolve<CalibrationPageViewModel>();
            // The flag starts as true here; StopShrink sets it to false only while an animated
            // translation is in flight.
            Shared.Utility.ConsoleLinker.Instance.IsCalibTargetTranslationDone = true;

            Content.GestureRecognizers.Add(ContentGesture);

            // CalibrationPageVM reads BindingContext, so this must follow the Resolve call above
            // or it would dereference null.
            CalibrationPageVM.CalibrationStartedFromSettingsInPlayer = calibrationStartedFromSettingsInPlayer;
        }

        protected async override void OnAppearing()
        {
            // Because the method is async void, the caller resumes at this await, and the
            // subscriptions below exist only once InitializeAsync completes; messages sent before
            // then are not received.
            await(BindingContext as CalibrationPageViewModel).InitializeAsync(null);
            base.OnAppearing();

            Windows.UI.Xaml.Window.Current.CoreWindow.PointerCursor = null; // hide cursor

            // Both subscriptions use this page as the subscriber, and OnDisappearing removes them
            // with the same names and type arguments; StopShrink must keep the (double, double)
            // argument type to match.
            SubscribeAnimateShrink();
            SubscribeStopShrink();

            if (CalibrationPageVM != null)
            {
                // The paths are resolved against BindingContext, so cTarget's WidthRequest,
                // HeightRequest and Scale follow the view model's TargetWidth, TargetHeight and
                // TargetScale.
                cTarget.SetBinding(WidthRequestProperty, nameof(CalibrationPageVM.TargetWidth));
                cTarget.SetBinding(HeightRequestProperty, nameof(CalibrationPageVM.TargetHeight));
                cTarget.SetBinding(ScaleProperty, nameof(CalibrationPageVM.TargetScale));
                // Called last, so the view model receives the page after the bindings and
                // subscriptions are in place.
                CalibrationPageVM.OnViewInitialized(this);
            }
        }

        protected override async void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<CalibrationPageViewModel>(this, "AnimateShrink");
            MessagingCenter.Unsubscribe<CalibrationPageViewModel, (double, double)>(this, "StopShrink");

            // Both branches leave full-screen mode the same way; the player branch then calls
            // SetFullScreenView, and the other branch restores the arrow cursor hidden in
            // OnAppearing.
            if (AppViewModel.App.IsPlayer)
            {
                var appView = Windows.UI.ViewManagement.ApplicationView.GetForCurrentView();
                if (appView.IsFullScreenMode)
                {
                    appView.ExitFullScreenMode();

                    var process = Windows.System.Diagnostics.ProcessDiagnosticInfo.GetForCurrentProcess();
                    var display = Windows.Graphics.Display.DisplayInformation.GetForCurrentView();
                    // The size is the screen's raw pixel size, with the window placed at the
                    // origin; it is sent with the "maximized" state only while ConsoleLinker has a
                    // connection.
                    var windowSize = new Size(display.ScreenWidthInRawPixels, display.ScreenHeightInRawPixels);
                    var windowPosition = new Point(0, 0);

                    if (Shared.Utility.ConsoleLinker.Instance.Connection != null)
                    {
                        await Shared.Utility.ConsoleLinker.Instance.SetMatrixWindowSizeAndPosition((int)process.ProcessId, windowSize, windowPosition, "maximized");
                    }
                }

                DependencyService.Get<IPageManager>().SetFullScreenView();
            }
            else
            {
                var appView = Windows.UI.ViewManagement.ApplicationView.GetForCurrentView();
                if (appView.IsFullScreenMode)
                {
                    appView.ExitFullScreenMode();

                    var process = Windows.System.Diagnostics.ProcessDiagnosticInfo.GetForCurrentProcess();
                    var display = Windows.Graphics.Display.DisplayInformation.GetForCurrentView();
                    var windowSize = new Size(display.ScreenWidthInRawPixels, display.ScreenHeightInRawPixels);
                    var windowPosition = new Point(0, 0);

                    if (Shared.Utility.ConsoleLinker.Instance.Connection != null)
                    {
                        await Shared.Utility.ConsoleLinker.Instance.SetMatrixWindowSizeAndPosition((int)process.ProcessId, windowSize, windowPosition, "maximized");
                    }
                }

                Windows.UI.Xaml.Window.Current.CoreWindow.PointerCursor = new Windows.UI.Core.CoreCursor(Windows.UI.Core.CoreCursorType.Arrow, 1); // show cursor
            }

            // The view model is disposed before the page itself.
            if (CalibrationPageVM != null)
                CalibrationPageVM.Dispose();

            Dispose();
        }

        /// <summary>
        /// Calculates and returns the normalize x and y coordinates for cTarget's scaling anchor
        /// </summary>
        (double x, double y) CalculateNormalizedAnchorCoordinates()
        {
            // Default try not to scale
            double x = 0;
            double y = 0;

            //Get the screen resolution
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            // Dividing pixels by density gives device-independent units, which the target's
            // coordinates are compared against.
            var height = mainDisplayInfo.Height / mainDisplayInfo.Density;
            var width = mainDisplayInfo.Width / mainDisplayInfo.Density;

            // Each axis gets 0 at the leading edge, 1 when the far edge exactly meets the screen
            // size, and 0.5 when strictly inside; otherwise it stays 0. For example, with width
            // 1280, TargetX 1180 and TargetWidth 100 gives 1, which pins the right edge, while
            // TargetX 600 gives 0.5.
            if (CalibrationPageVM.TargetX == 0)
                x = 0;
            else if (CalibrationPageVM.TargetX + CalibrationPageVM.TargetWidth == width)
                x = 1;
            else if (CalibrationPageVM.TargetX > 0 && CalibrationPageVM.TargetX < width)
                x = 0.5;

            if (CalibrationPageVM.TargetY == 0)
                y = 0;
            else if (CalibrationPageVM.TargetY + CalibrationPageVM.TargetHeight == height)
                y = 1;
            else if (CalibrationPageVM.TargetY > 0 && CalibrationPageVM.TargetY < height)
                y = 0.5;

            return (x, y);
        }

        void SubscribeAnimateShrink()
        {
            MessagingCenter.Subscribe<CalibrationPageViewModel>(this, "AnimateShrink", (sender) =>
            {
                // The handler changes view properties, so it runs on the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    //Get the anchor coordinates
                    var (x, y) = CalculateNormalizedAnchorCoordinates();
                    cTarget.AnchorX = x;
                    cTarget.AnchorY = y;

                    //Calculate the optimum scale
                    double optimumScale = Math.Round(0.4166666666666667, 2);

                    await cTarget.ScaleTo(optimumScale, 1000, Easing.Linear);

                    //Update the Width and Height property of the view model
                    CalibrationPageVM.TargetWidth = cTarget.Width;
                    CalibrationPageVM.TargetHeight = cTarget.Height;
                });
            }, null);
        }

        void SubscribeStopShrink()
        {
            MessagingCenter.Subscribe<CalibrationPageViewModel, (double, double)>(this, "StopShrink", (sender, tuple) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Cancels any shrink still running, then restores full scale and a centred
                    // anchor, so the move starts from the target's normal size.
                    cTarget.CancelAnimations();
                    cTarget.Scale = 1;
                    cTarget.AnchorX = 0.5;
                    cTarget.AnchorY = 0.5;

                    // The tuple values become TranslationX and TranslationY, which are offsets
                    // from cTarget's layout position.
                    var x = tuple.Item1;
                    var y = tuple.Item2;
                    if (CalibrationPageVM.IsCalibrationTargetAnimated)
                    {
                        // The flag is false for the 500 ms move and set back to true afterward.
                        // The compositor service is used when it is registered; otherwise
                        // TranslateTo is used.
                        Shared.Utility.ConsoleLinker.Instance.IsCalibTargetTranslationDone = false;
                        IUwpCompositorAnimations animations = DependencyService.Get<IUwpCompositorAnimations>();
                        if (animations != null)
                        {
                            await animations.TranslateAsync(cTarget, x, y, 500); // translate to the new position
                        }
                        else
                            await cTarget.TranslateTo(x, y, 500);
                        Shared.Utility.ConsoleLinker.Instance.IsCalibTargetTranslationDone = true;
                    }
                    else
                    {
                        // Without animation the target jumps at once, and the shared flag is left
                        // untouched.
                        cTarget.TranslationX = x;
                        cTarget.TranslationY = y;
                    }
                });
            }, null);
        }
    }
}
