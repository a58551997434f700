/*
 * Controls the UWP app window: entering and leaving full screen, sizing the window to the whole
 * screen or to a grid, recoloring the title bar, and closing the app after confirmation. Window
 * moves and resizes go through ConsoleLinker.Instance with the current process id, using screen
 * sizes read from DisplayInformation in raw pixels. Two flags link the methods:
 * fullScreenModeActive, set from outside through SetFullScreenModeTo, and isInComputerControlView,
 * which SetComputerControlView sets and SetFullScreenView and SetMaximizedView clear.
 * SetComputerControlView derives the window size from the grid's rows, columns and zoom, then
 * places the window according to the grid position.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Utility;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.MatrixAI;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls;
using Matrix.ViewModels;
using Windows.System;
using Windows.System.Diagnostics;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.Graphics.Display;
using Windows.UI.Xaml;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Color = Windows.UI.Color;
using Application = Windows.UI.Xaml.Application;

namespace Matrix.UWP
{
    /// <summary>
    /// Page Manager for UWP Platform
    /// </summary>
    public class PageManager : IPageManager
    {
        /// <summary>
        /// A failed attempt is always followed by a delay, so five failures add about 500 ms of
        /// waiting before SetFullScreenView gives up.
        /// </summary>
        private const int maxAttemptsFullScreen = 5;
        private const int delayBetweenAttemptsFullScreen = 100;

        /// <summary>
        /// Starts true, so SetFullScreenView acts by default until SetFullScreenModeTo(false) is
        /// called.
        /// </summary>
        private bool fullScreenModeActive = true;
        /// <summary>
        /// True only after SetComputerControlView has sized the window to a grid; SetFullScreenView
        /// uses it to decide whether to restore a screen-sized window afterwards.
        /// </summary>
        private bool isInComputerControlView;
        /// <summary>
        /// Holds the cell size chosen by the last computeGridSize call; the initial 216 is
        /// overwritten before it is ever read.
        /// </summary>
        private double currentMinimumCellContainerSize = 216d;

        /// <summary>
        /// The view is read inside the main-thread callback and copied out through the captured
        /// local, so callers on any thread get the current full-screen state.
        /// </summary>
        public async Task<bool> CheckFullScreenMode()
        {
            bool result = false;

            await Device.InvokeOnMainThreadAsync(new Action(() =>
            {
                var currentView = ApplicationView.GetForCurrentView();
                result = currentView.IsFullScreenMode;
            }));

            return result;
        }

        public void SetFullScreenModeTo(bool mode)
        {
            fullScreenModeActive = mode;
        }

        /// <summary>
        /// Make the app fullscreen and set app in foreground
        /// </summary>
        public async Task SetFullScreenView()
        {
            await Device.InvokeOnMainThreadAsync(async () =>
            {
                // Don't touch fullscreen mode when app is minimized (toggle FS mode causes weird stuffs with MS Win Platform).
                if (!isInComputerControlView && !fullScreenModeActive)
                    return;

                var currentView = ApplicationView.GetForCurrentView();
                // Nothing is done when the view is already full screen or the app is not licensed;
                // in both cases the code still falls through to the control-view check below.
                if (!currentView.IsFullScreenMode && AppViewModel.App.LicenseHelper.isLicensed)
                {
                    currentView.FullScreenSystemOverlayMode = FullScreenSystemOverlayMode.Standard;
                    var currentState = Matrix.App.Container.Resolve<ICurrentStateService>()?.CurrentUserSettings;

                    // A null settings service or settings object makes the comparison false, so
                    // the click argument is true only for signage control on a player.
                    if (currentState?.GridInteractionType == GridInteractionType.SignageControl && AppViewModel.App.IsPlayer)
                        await ConsoleLinker.Instance?.SetMatrixInForegroundUsingClick(true);
                    else
                        await ConsoleLinker.Instance?.SetMatrixInForegroundUsingClick(false);

                    Window.Current.Activate();

                    // Try to enter full screen mode for a specified number of attempts
                    for (int attempt = 0; attempt < maxAttemptsFullScreen; attempt++)
                    {
                        if (currentView.TryEnterFullScreenMode())
                        {
                            break;
                        }

                        // Wait before attempting again
                        await Task.Delay(delayBetweenAttemptsFullScreen);
                    }
                }

                // Reached only when the guard passed because of control view while full screen is
                // inactive, so the window that just went full screen is turned back into a normal
                // window covering the whole screen.
                if (isInComputerControlView && !fullScreenModeActive)
                    await SetMaximizedView(windowState: "normal");

                // Cleared on every path past the guard, so a later call no longer bypasses the
                // fullScreenModeActive check.
                isInComputerControlView = false;
            });
        }

        public void ExitFullScreenMode()
        {
            // The returned task is not awaited, so this method returns before the view has
            // actually left full screen.
            Device.InvokeOnMainThreadAsync(() =>
            {
                var currentView = ApplicationView.GetForCurrentView();
                if (currentView.IsFullScreenMode)
                {
                    currentView.ExitFullScreenMode();
                }
            });
        }

        /// <summary>
        /// Exit full screen and size the window to the whole screen
        /// </summary>
        public async Task SetMaximizedView(bool force = false, string windowState = "normal")
        {
            // Unlike CheckFullScreenMode, this does not switch to the main thread, so it depends
            // on being called where a current view exists, as it is from inside SetFullScreenView.
            var currentView = ApplicationView.GetForCurrentView();

            // Exit full screen mode
            if (currentView.IsFullScreenMode || force)
            {
                currentView.ExitFullScreenMode();

                ProcessDiagnosticInfo current = ProcessDiagnosticInfo.GetForCurrentProcess();
                var displayInformation = DisplayInformation.GetForCurrentView();
                var currentWidth = displayInformation.ScreenWidthInRawPixels;
                var currentHeight = displayInformation.ScreenHeightInRawPixels;
                // The window is sized to the full raw-pixel screen and placed at the origin;
                // windowState is passed through unchanged.
                Size gridSize = new Size(currentWidth, currentHeight);
                Point positionOnScreen = new Point(0, 0);
                await Matrix.Shared.Utility.ConsoleLinker.Instance.SetMatrixWindowSizeAndPosition((int)current.ProcessId, gridSize, positionOnScreen, windowState);
                isInComputerControlView = false;
            }
        }

        public async Task<bool> CloseCurrentApp(bool force)
        {
            // A forced close skips the confirmation dialog and all of the cleanup below.
            if (force)
            {
                Application.Current.Exit();
                return true;
            }

            return await Device.InvokeOnMainThreadAsync(async () =>
            {
                TranslateConverter translateConverter = Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as TranslateConverter;
                var content = translateConverter.Convert("ExitFromAppDialog", null, null, null).ToString();
                var btnYes = translateConverter.Convert("Yes", null, null, null).ToString();
                var confirmDialog = new MessageDialog(content, "Matrix");
                UICommand yesCommand = new UICommand(btnYes);
                var noCommand = new UICommand("No");
                confirmDialog.Commands.Add(yesCommand);
                confirmDialog.Commands.Add(noCommand);
                // Index 1 is the "No" command, so both Enter and Escape choose not to exit.
                confirmDialog.CancelCommandIndex = 1;
                confirmDialog.DefaultCommandIndex = 1;

                // Any result other than the "No" command, including the yes command, goes on to
                // cleanup and exit.
                if (await confirmDialog.ShowAsync() == noCommand)
                    return false;

                // Cleanup runs in order: text documents are disposed, grid editor changes are
                // saved, the AI service is disposed and the server is stopped, all before
                // Application.Current.Exit.
                AppViewModel.App.PlayerService?.CurrentTextDocumentsHelper?.Dispose();
                await Matrix.App.Container.Resolve<GridEditorViewModel>()?.HandleSaveStateChanges();
                Matrix.App.Container.Resolve<IMatrixAIService>()?.Dispose();

                await ConsoleLinker.Instance.StopOllamaServer();
                Application.Current.Exit();
                return true;
            });
        }

        /// <summary>
        /// Change titlebar color 
        /// </summary>
        public void CustomizeTitleBar(object color)
        {
            var myTitleBar = ApplicationView.GetForCurrentView().TitleBar;
            // Any argument that is not a Windows.UI.Color, including null, takes the else branch
            // and resets every title bar color.
            if (color != null && color is Color)
            {
                // Every foreground, background and button color is set to the same value, so with
                // Colors.Transparent the title bar content becomes invisible too.
                Color newColor = (Color)color;
                myTitleBar.BackgroundColor = newColor;
                myTitleBar.ForegroundColor = newColor;
                myTitleBar.InactiveBackgroundColor = newColor;
                myTitleBar.InactiveForegroundColor = newColor;
                myTitleBar.ButtonBackgroundColor = newColor;
                myTitleBar.ButtonHoverBackgroundColor = newColor;
                myTitleBar.ButtonPressedBackgroundColor = newColor;
                myTitleBar.ButtonInactiveBackgroundColor = newColor;
                myTitleBar.ButtonForegroundColor = newColor;
                myTitleBar.ButtonHoverForegroundColor = newColor;
                myTitleBar.ButtonPressedForegroundColor = newColor;
                myTitleBar.ButtonInactiveForegroundColor = newColor;
            }
            else
            {
                // Null title bar colors make the system use its default colors.
                myTitleBar.BackgroundColor = null;
                myTitleBar.ForegroundColor = null;
                myTitleBar.InactiveBackgroundColor = null;
                myTitleBar.InactiveForegroundColor = null;
                myTitleBar.ButtonBackgroundColor = null;
                myTitleBar.ButtonHoverBackgroundColor = null;
                myTitleBar.ButtonPressedBackgroundColor = null;
                myTitleBar.ButtonInactiveBackgroundColor = null;
                myTitleBar.ButtonForegroundColor = null;
                myTitleBar.ButtonHoverForegroundColor = null;
                myTitleBar.ButtonPressedForegroundColor = null;
                myTitleBar.ButtonInactiveForegroundColor = null;
            }
        }

        /// <summary>
        /// Set Control View for Matrix
        /// </summary>
        public async Task<Size> SetComputerControlView(Shared.Models.Grid g)
        {
            // The title bar is made transparent and full screen is left before the window is
            // resized to fit the grid.
            CustomizeTitleBar(Colors.Transparent);
            var currentView = ApplicationView.GetForCurrentView();
            currentView.ExitFullScreenMode();

            // Get info from computer screen
            var displayInformation = DisplayInformation.GetForCurrentView();
            var currentHeight = displayInformation.ScreenHeightInRawPixels;
            var currentWidth = displayInformation.ScreenWidthInRawPixels;
            // LogicalDpi is dots per inch, not a pixel size; dividing by 96 scales 216 logical
            // pixels to raw pixels, for example 216 * 144 / 96 = 324 at 144 DPI.
            double sizeInRawPixels = displayInformation.LogicalDpi;
            var maximumConstraintSize = (216d * sizeInRawPixels) / 96;

            // The size is computed before the offset because right, center and bottom placement
            // subtract the window size from the screen size.
            Size gridSize = computeGridSize(g, currentWidth, currentHeight, maximumConstraintSize);
            Point positionOnScreen = computeGridOffset(gridSize, g.GridPosition);

            // Send commands to move and set window size at start (it's wrong if sent only once)
            ProcessDiagnosticInfo current = ProcessDiagnosticInfo.GetForCurrentProcess();
            await Matrix.Shared.Utility.ConsoleLinker.Instance.SetMatrixWindowSizeAndPosition((int)current.ProcessId, gridSize, positionOnScreen, "normal");
            await Matrix.Shared.Utility.ConsoleLinker.Instance.SetMatrixWindowSizeAndPosition((int)current.ProcessId, gridSize, positionOnScreen, "normal");

            // Set only after both resize calls have completed, so a later SetFullScreenView knows
            // to restore a screen-sized window.
            isInComputerControlView = true;

            return gridSize;
        }

        /// <summary>
        /// Top, middle and bottom rows set Y to 0, half the free height, or all of it; left, center
        /// and right set X the same way. A position matching none of the nine cases gives (0, 0).
        /// For example, a 1296-wide window at TopCenter on a 1920-wide screen gets X = 960 - 648 =
        /// 312.
        /// </summary>
        private Point computeGridOffset(Size size, GridPosition gridPosition)
        {
            double pixelOffsetY = 0, pixelOffsetX = 0;
            var displayInformation = DisplayInformation.GetForCurrentView();

            if (gridPosition == GridPosition.TopLeft || gridPosition == GridPosition.TopCenter || gridPosition == GridPosition.TopRight)
            {
                pixelOffsetY = 0;
                if (gridPosition == GridPosition.TopLeft)
                {
                    pixelOffsetX = 0;
                }
                else if (gridPosition == GridPosition.TopCenter)
                {
                    pixelOffsetX = (displayInformation.ScreenWidthInRawPixels / 2) - (size.Width / 2);
                }
                else if (gridPosition == GridPosition.TopRight)
                {
                    // Right alignment is clamped to 0 when the window is at least as wide as the
                    // screen; computeGridSize already limits width to the screen, so this only
                    // matters for an exact match.
                    pixelOffsetX = size.Width >= displayInformation.ScreenWidthInRawPixels ? 0 : displayInformation.ScreenWidthInRawPixels - size.Width;
                }
            }
            else if (gridPosition == GridPosition.Left || gridPosition == GridPosition.Center || gridPosition == GridPosition.Right)
            {
                pixelOffsetY = (displayInformation.ScreenHeightInRawPixels / 2) - (size.Height / 2);
                if (gridPosition == GridPosition.Left)
                {
                    pixelOffsetX = 0;
                }
                else if (gridPosition == GridPosition.Center)
                {
                    pixelOffsetX = (displayInformation.ScreenWidthInRawPixels / 2) - (size.Width / 2);
                }
                else if (gridPosition == GridPosition.Right)
                {
                    pixelOffsetX = size.Width >= displayInformation.ScreenWidthInRawPixels ? 0 : displayInformation.ScreenWidthInRawPixels - size.Width;
                }
            }
            else if (gridPosition == GridPosition.BottomLeft || gridPosition == GridPosition.BottomCenter || gridPosition == GridPosition.BottomRight)
            {
                // computeGridSize limits the height to the screen height, so this bottom offset is
                // never negative.
                pixelOffsetY = displayInformation.ScreenHeightInRawPixels - size.Height;
                if (gridPosition == GridPosition.BottomLeft)
                {
                    pixelOffsetX = 0;
                }
                else if (gridPosition == GridPosition.BottomCenter)
                {
                    pixelOffsetX = (displayInformation.ScreenWidthInRawPixels / 2) - (size.Width / 2);
                }
                else if (gridPosition == GridPosition.BottomRight)
                {
                    pixelOffsetX = size.Width >= displayInformation.ScreenWidthInRawPixels ? 0 : displayInformation.ScreenWidthInRawPixels - size.Width;
                }
            }

            return new Point(pixelOffsetX, pixelOffsetY);
        }

        /// <summary>
        /// The cell starts at constMinCellsize and shrinks only along an axis whose cells would not
        /// fit at that size; when both axes overflow, the smaller cell wins. For a 1920x1080 screen
        /// and 216: 10x3 gives 192 (1920/10), 4x6 gives 180 (1080/6), 12x8 gives min(160, 135) =
        /// 135, and 4x3 keeps 216.
        /// </summary>
        private Size computeGridSize(Shared.Models.Grid grid, double WPx, double HPx, double constMinCellsize)
        {
            var r = new Size();

            double gridColumns = grid.Columns;
            double gridRows = grid.Rows;

            if (gridColumns >= WPx / constMinCellsize && gridRows < HPx / constMinCellsize)
            {
                double cellSize = WPx / gridColumns;
                this.currentMinimumCellContainerSize = cellSize;
            }
            else if (gridColumns < WPx / constMinCellsize && gridRows >= HPx / constMinCellsize)
            {
                double cellSize = HPx / gridRows;
                this.currentMinimumCellContainerSize = cellSize;
            }
            else if (gridColumns >= WPx / constMinCellsize && gridRows >= HPx / constMinCellsize)
            {
                double cellSizeW = WPx / gridColumns;
                double cellSizeH = HPx / gridRows;
                if (cellSizeH < cellSizeW)
                    this.currentMinimumCellContainerSize = cellSizeH;
                else
                    this.currentMinimumCellContainerSize = cellSizeW;
            }
            else
            {
                this.currentMinimumCellContainerSize = constMinCellsize;
            }

            // GridZoomFactor is applied after the cell size is chosen, so with a zoom above 1 the
            // result can exceed the screen and is clamped below.
            r.Width = grid.Columns * this.currentMinimumCellContainerSize * grid.GridZoomFactor;
            r.Height = grid.Rows * this.currentMinimumCellContainerSize * grid.GridZoomFactor;

            // Don't exceed screen sizes
            if (r.Width > WPx)
                r.Width = WPx;

            if (r.Height > HPx)
                r.Height = HPx;

            // Minimum sizes
            if (r.Width < constMinCellsize)
                r.Width = constMinCellsize;

            if (r.Height < 48d)
                r.Height = 48d;

            return r;
        }
    }
}
