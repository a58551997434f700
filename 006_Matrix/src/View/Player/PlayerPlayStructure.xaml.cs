/*
 * Runs a player page that shows a grid of cells and turns pointer, touch, eye-tracker dwell and
 * sensor input into preselection, zoom and selection on a selection layer. The constructor
 * resolves the player service and view model, starts the view model's async initialization and
 * makes it the binding context; OnAppearing awaits that task before it sets up the cursor, toolbar
 * and grid plugins. activateEvents wires view-model events, the layer's zoom event and a two-way
 * binding of the layer's selected item to SelectedCellContainer, and OnDisappearing with
 * ResetSelectionLayer undoes them. The pointer handlers coordinate press, release and hover
 * through LastPressedItem and PreselectedItem on the view model.
 */
using Xamarin.Forms;
using Autofac;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Jump;
using Matrix.Shared.Utility;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid.PlayerCustomGrid;
using Matrix.View.Controls.SelectionLayer;
using Matrix.Shared.Plugins.MatrixSettings;
using Matrix.Helpers;
using Matrix.Resources;
using System.ComponentModel;
using System.Collections.Generic;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using System.Linq;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Enums;
using System;
using System.Threading;
using System.Threading.Tasks;
using Windows.UI.Core;
using Matrix.View.Controls.IControls;
using Command = Xamarin.Forms.Command;
using Grid = Xamarin.Forms.Grid;

namespace Matrix.View.Player
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlayerPlayStructure : DisposableContent
    {

        /// <summary>
        /// Public alias of the XAML selection layer, assigned in InitializePage; it is null until
        /// then.
        /// </summary>
        public Controls.SelectionLayer.SelectionLayer SelectionScannableLayerPublic;
        private string gridID;
        /// <summary>
        /// Grid element whose view is currently scaled up by preselection zoom; set by the zoom
        /// handler, cleared when a selection arrives, and used by handleZommedCells to undo the
        /// zoom when the page disappears.
        /// </summary>
        private IGridElement lastZoomedElement;
        /// <summary>
        /// Started in the constructor and awaited in OnAppearing, so appearance logic only reads
        /// SelectedGrid after initialization has finished.
        /// </summary>
        private Task initializeTask = null;
        /// <summary>
        /// Time of the last counted tap, compared against the tap window in ToolbarCommandTrigger.
        /// </summary>
        DateTimeOffset lastTapTime;
        /// <summary>
        /// Number of taps counted so far inside the current tap window; reset to 0 when the limit
        /// is reached or the window expires.
        /// </summary>
        int tapCount = 0;
        /// <summary>
        /// Cancels the eye-tracker dwell delay in ShapeCont_PointerEntered when the pointer leaves
        /// the shape first.
        /// </summary>
        CancellationTokenSource preselectionDelayCts;

        /// <summary>
        /// Resolved on every access, so each read sees the current user settings rather than a copy
        /// taken at construction.
        /// </summary>
        private UserSettings _userSettings => App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
        public static PlayerPlayStructure CreateInstance(string gridID)
        {
            return new PlayerPlayStructure(gridID);
        }
        /// <summary>
        /// Dwell time in milliseconds a tracker pointer must stay on a changed shape before it is
        /// preselected.
        /// </summary>
        int awaitTimeinMs = 1000;
        private IPageManager _pageManager
        {
            get;
            set;
        }
        public PlayerPlayStructure(string gridID)
        {
            // Order matters: the view model must exist and be the binding context before
            // InitializeComponent, so XAML bindings resolve against it.
            this.gridID = gridID;
            AppViewModel.App.IsPlayer = true;
            // The player service is only resolved when none exists yet, while a new view model is
            // resolved for every page built.
            if (AppViewModel.App.PlayerService == null)
            {
                AppViewModel.App.PlayerService = App.Container.Resolve<IPlayerService>();
            }
            AppViewModel.App.PlayerVM = App.Container.Resolve<PlayerViewModel>();
            // Not awaited here; OnAppearing awaits this task before using the grid.
            initializeTask = AppViewModel.App.PlayerVM.InitializeAsync(this.gridID);
            BindingContext = AppViewModel.App.PlayerVM;
            InitializeComponent();
            // Must follow InitializeComponent, because it uses the named SelectionScannableLayer
            // element that XAML creates.
            InitializePage();
        }
        private void InitializePage()
        {
            _pageManager = DependencyService.Get<IPageManager>();
            SelectionScannableLayerPublic = SelectionScannableLayer;
            // Making the layer input-transparent lets pointer events reach the shape containers
            // beneath it, where the ShapeCont_* handlers run.
            SelectionScannableLayer.InputTransparent = true;
            // Not awaited: the event subscriptions inside activateEvents only attach after
            // HandleOnAppearing completes.
            activateEvents(BindingContext as PlayerViewModel);
        }

        /// <summary>
        /// Prepares an existing page to be shown again: it re-wires events, resets each shape
        /// container in the grid and registers its content manager with the player service, then
        /// switches the window view according to the grid type.
        /// </summary>
        public async Task OnPageReuse()
        {
            PlayerViewModel playerVM = BindingContext as PlayerViewModel;
            await activateEvents(playerVM);
            var displayedElements = PlayerGrid.Children;
            if (displayedElements != null && displayedElements.Any())
            {
                int i = displayedElements.Count();
                // Walks the children from the last index down to 0, visiting each child once.
                while (i-- > 0)
                {
                    ShapeContainer shapeCont = displayedElements[i] as ShapeContainer;
                    if (shapeCont != null)
                    {
                        CellContainer cell = shapeCont.BindingContext as CellContainer;
                        if (cell != null)
                        {
                            restoreCellFolderState(cell);
                        }
                        shapeCont.ResetShapeContainer();
                        if (shapeCont.ContentManager != null && shapeCont.ContentManager.CurrentControl != null)
                        {
                            // TextImage controls are re-initialized directly through InitAsync and
                            // their view model's Init; any other control goes through
                            // ActivateViewAndViewModel.
                            if (!(shapeCont.ContentManager.CurrentControl is Controls.IControls.TextImage.TextImage))
                                shapeCont.ContentManager.ActivateViewAndViewModel(shapeCont.ContentManager);
                            else
                            {
                                // InitAsync is started but not awaited, so the loop continues
                                // while it runs.
                                shapeCont.ContentManager.CurrentControl.InitAsync();
                                (shapeCont.ContentManager.CurrentControl.BindingContext as Matrix.Shared.ViewModels.ViewModelBase)?.Init();
                            }
                        }
                        // Each shape container's content manager is added back to the player
                        // service's list of current managers.
                        AppViewModel.App.PlayerService.CurrentContentManagers.Add(shapeCont.ContentManager);
                    }
                }
            }
            // Only ComputerControl and Standard grids change the view; any other grid type leaves
            // it as it is.
            if (playerVM.SelectedGrid.GridType == GridType.ComputerControl)
            {
                await _pageManager.SetComputerControlView(playerVM.SelectedGrid);                    
            }
            else if (playerVM.SelectedGrid.GridType == GridType.Standard)
            {
                // Any exception from these two calls is discarded, so the console linker flag
                // below is still updated.
                try
                {
                    _pageManager.SetFullScreenView();
                    playerVM.PlayerService.ResetClickStatus();
                }
                catch (Exception ex)
                {
                }
            }
            // The linker is told on every reuse whether the current grid is a ComputerControl
            // grid.
            ConsoleLinker.Instance.SetIsComputerControlGrid(playerVM.SelectedGrid.GridType == GridType.ComputerControl);
        }

        /// <summary>
        /// async void: awaits the initialization started in the constructor, then sets up cursor,
        /// toolbar, active items, the selection layer and grid plugins in that order.
        /// </summary>
        protected override async void OnAppearing()
        {
            await initializeTask;
            PlayerViewModel playerVM = BindingContext as PlayerViewModel;
            // If initialization produced no grid, all setup is skipped, including
            // base.OnAppearing.
            if (playerVM.SelectedGrid == null)
            {
                return;
            }
            manageCursorVisibility();
            // Restores the toolbar from the open flag kept on the shared player service.
            updateToolbar(AppViewModel.App.PlayerService.IsToolbarOpen);
            playerVM.SetActiveItems();
            base.OnAppearing();

            SelectionScannableLayer.Playerstructure_Appearing(this);
            // The grid-appeared notification and the GridAppeared message are only sent after the
            // grid plugins have finished.
            await playerVM.ExecuteGridPlugins();

            playerVM.OnGridAppeared(gridID);
            MessagingCenter.Send(this, "GridAppeared");
        }

         protected override async void OnDisappearing()
        {
            // Removes the subscriptions made in activateEvents, then chooses one of three paths:
            // keep the session (calibration or settings), full player exit (IsPlayer false), or
            // neither.
            PlayerViewModel playerVM = BindingContext as PlayerViewModel;
            if (playerVM == null) return;
            playerVM.ToolbarActionRequested -= PlayerPlayStructure_ToolbarActionRequested;
            playerVM.SensorPressed -= PlayerPlayStructure_SensorPressed;
            SelectionScannableLayer.ZoomItemPreSelected -= SelectionScannableLayer_ZoomItemPreSelected;
            MessagingCenter.Unsubscribe<MatrixSettingsPlugin>(this, "MatrixSettings_ShowToolbar");
            ResetSelectionLayer();
            // While eye-tracker calibration or settings opened from the player are in progress,
            // only the title bar is reset and the player session is kept.
            if (AppViewModel.App.IsEyeTrackerCalibrationStarted || AppViewModel.App.IsSettingsBeingOpenedFromPlayer)
            {
                _pageManager.CustomizeTitleBar(null);
            }
            else if (!AppViewModel.App.IsPlayer)
            {
                // Full exit: cursor and toolbar state are reset, the view model handles the exit,
                // a PlayerClosed message is sent, and the jump plugin trackers are reset.
                showPointerCursor();
                _pageManager.CustomizeTitleBar(null);
                AppViewModel.App.PlayerService.IsToolbarOpen = false;
                await playerVM.HandlePlayerExit();

                MessagingCenter.Send(this, "PlayerClosed");
                JumpPlugin.ResetGridAndStructureSetTrackers();
            }
            // Runs on every path so a zoomed cell does not stay scaled when the page returns.
            handleZommedCells();
            base.OnDisappearing();
        }

        /// <summary>
        /// Called from InitializePage and again from OnPageReuse; it first awaits the view model's
        /// HandleOnAppearing, then attaches handlers and the selection binding.
        /// </summary>
        private async Task activateEvents(PlayerViewModel playerVM)
        {
            AppViewModel.App.PlayerVM = playerVM;
            await playerVM.HandleOnAppearing();
            playerVM.ToolbarActionRequested += PlayerPlayStructure_ToolbarActionRequested;
            playerVM.SensorPressed += PlayerPlayStructure_SensorPressed;
            // Removing before adding keeps a single zoom subscription when this method runs more
            // than once.
            SelectionScannableLayer.ZoomItemPreSelected -= SelectionScannableLayer_ZoomItemPreSelected;
            SelectionScannableLayer.ZoomItemPreSelected += SelectionScannableLayer_ZoomItemPreSelected;

            var binding = new Binding();
            binding.Path = "SelectedCellContainer";
            binding.Mode = BindingMode.TwoWay;
            // Two-way binding against the binding context: layer selections write
            // SelectedCellContainer and changes to it move the layer's selection.
            SelectionScannableLayer.SetBinding(Controls.SelectionLayer.SelectionLayer.SelectedItemProperty, binding);
            // The same toggle as the toolbar event, triggered by a message from
            // MatrixSettingsPlugin; OnDisappearing unsubscribes it.
            MessagingCenter.Subscribe<MatrixSettingsPlugin>(this, "MatrixSettings_ShowToolbar", (s) => toolbarEvent());
        }

        public void PlayerPlayStructure_ToolbarActionRequested(object sender, EventArgs e)
        {
            toolbarEvent();
        }

        private void PlayerPlayStructure_SensorPressed(object sender, AccessibilityButton e)
        {
            // Sensor buttons reported by the view model are forwarded to the layer's scan
            // handling.
            SelectionScannableLayer.ManageScanActions(e);
        }

        private void manageCursorVisibility()
        {
            // The cursor is hidden only in Tracker mode with IsPointerCursorVisible off; every
            // other combination shows the arrow.
            if (_userSettings.GridInteractionType != GridInteractionType.Tracker)
            {
                showPointerCursor();
                return;
            }
            if (_userSettings.OcularParameters.IsPointerCursorVisible)
            {
                showPointerCursor();
                return;
            }
            // A null PointerCursor hides the system cursor on the UWP core window.
            Windows.UI.Xaml.Window.Current.CoreWindow.PointerCursor = null;
        }

        private void showPointerCursor()
        {
            // Arrow cursor with resource id 1.
            Windows.UI.Xaml.Window.Current.CoreWindow.PointerCursor = new CoreCursor(CoreCursorType.Arrow, 1);
        }

        private void restoreCellFolderState(CellContainer cc)
        {
            // Containers with one cell are left as they are; for several cells, the one with the
            // lowest ZIndex becomes displayed, e.g. ZIndex values 2, 0, 5 select the cell with 0.
            if (cc.Cells.Count > 1)
            {
                cc.DisplayedCellID = cc.Cells.OrderBy(c => c.ZIndex)?.FirstOrDefault()?.ID;
            }

        }
        /// <summary>
        /// Disposes every shape container in the list together with its content manager and current
        /// control, and removes it from the list.
        /// </summary>
        protected async Task<bool> DisposeIControls(Grid.IGridList<Xamarin.Forms.View> displayedElements)
        {
            var result = false;
            try
            {
                // A null or empty list skips the loop and returns false.
                if (displayedElements != null && displayedElements.Any())
                {
                    int i = displayedElements.Count();
                    // Iterating from the end keeps the unvisited indices valid after Remove shifts
                    // later children down.
                    while (i-- > 0)
                    {
                        ShapeContainer shapeCont = displayedElements[i] as ShapeContainer;
                        if (shapeCont != null)
                        {
                            // Disposal runs shape, then content manager, then control, and the
                            // references are nulled so the removed container no longer holds them.
                            shapeCont.Dispose();
                            if (shapeCont.ContentManager != null)
                            {
                                shapeCont.ContentManager.Dispose();
                                if (shapeCont.ContentManager.CurrentControl != null)
                                {
                                    shapeCont.ContentManager.CurrentControl.Dispose();
                                    shapeCont.ContentManager.CurrentControl = null;
                                }
                                shapeCont.ContentManager = null;
                            }
                            displayedElements.Remove(shapeCont);
                            shapeCont = null;
                        }
                    }

                    // True only when a non-empty list was processed without an exception; an
                    // exception part-way leaves the already removed containers removed and returns
                    // false.
                    result = true;
                }
             }
            catch (Exception ex)
            {
                result = false;
            }
            return result;
        }


        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();               
        }

        private void toolbarEvent()
        {
            // Toggle: an empty ToolbarItems collection means the toolbar is closed, so it is
            // opened, and a populated one is closed.
            var isOpen = ToolbarItems.Count == 0;
            updateToolbar(isOpen);
        }

        private void updateToolbar(bool isOpen)
        {
            // The open flag is stored on the player service so OnAppearing can restore it on the
            // next page.
            AppViewModel.App.PlayerService.IsToolbarOpen = isOpen;
            if (isOpen)
            {
                createToolbar();
                NavigationPage.SetHasNavigationBar(this, true);
                // The cursor is always shown while the toolbar is open, even in Tracker mode with
                // the cursor hidden.
                showPointerCursor();
            }
            else
            {
                NavigationPage.SetHasNavigationBar(this, false);
                ToolbarItems.Clear();
                // On close the cursor returns to the visibility chosen by the user settings.
                manageCursorVisibility();
            }
        }

        private void createToolbar()
        {
            // Existing items mean the toolbar is already built, so no duplicate buttons are added.
            if (ToolbarItems.Count > 0) return;
            ToolbarItems.Clear();
            var playerVM = this.BindingContext as PlayerViewModel;
            if (playerVM != null)
            {
                // Only the close button uses a local command; the others call view-model commands.
                addToolbarButton("CloseToolbar", "AppImages.UpMiniN.png", new Command(() => toolbarEvent()));
                addToolbarButton("GoToSettingsPopup", "AppImages.ImpostazioniMiniN.png", playerVM.GoToSettingsCommand);
                addToolbarButton("GoToGridsView", "AppImages.GridMiniN.png", playerVM.GoToGridsCommand);
                addToolbarButton("GoToAllStructures", "AppImages.StructureN.png", playerVM.GoToStructuresCommand);
                // The edit button is added only when the app allows editing.
                if (AppViewModel.App.CanEdit)
                    addToolbarButton("EditThisGrid", "AppImages.EditN.png", playerVM.EditGridCommand);
                addToolbarButton("CloseMatrix", "AppImages.CloseN.png", playerVM.CloseMatrixCommand);
            }
        }


        private void addToolbarButton(string buttonName, string imageName, System.Windows.Input.ICommand command)
        {
            var toolBarItem = new ToolbarItem();
            // The button text is the name passed through the TranslateConverter application
            // resource.
            var fontFamily = (Application.Current.Resources["TranslateConverter"] as TranslateConverter).Convert(buttonName, null, null, null).ToString();
            toolBarItem.Text = fontFamily;
            toolBarItem.Order = ToolbarItemOrder.Primary;
            toolBarItem.Priority = 0;
            // The close button alone is placed in the secondary area; all others are primary with
            // priority 0.
            if (buttonName == "CloseToolbar")
            {
                toolBarItem.Order = ToolbarItemOrder.Secondary;
            }
            // The icon is an embedded resource whose path is built from the image name.
            toolBarItem.IconImageSource = ImageSource.FromResource($"Matrix.Resources.Images.{imageName}");
            toolBarItem.Clicked += (s, e) =>
            {
                command.Execute(null);
            };

            ToolbarItems.Add(toolBarItem);
        }

        /// <summary>
        /// Counts taps that follow each other within tapMsecsTime and toggles the toolbar when
        /// tapLimit is reached; a tap after the window only resets the count and is not counted
        /// itself.
        /// </summary>
        private void ToolbarCommandTrigger(int tapLimit, int tapMsecsTime)
        {

            // Example with limit 2 and window 500 ms: a first tap gives count 1, a second tap 300
            // ms later gives 2 and toggles; if it came 700 ms later the count drops to 0 and the
            // next tap starts over.
            if (tapCount == 0 || (DateTimeOffset.Now - lastTapTime).TotalMilliseconds <= tapMsecsTime)
            {
                this.tapCount++;
                lastTapTime = DateTimeOffset.Now;

                if (tapCount == tapLimit)
                {
                    toolbarEvent();
                    tapCount = 0;
                }
            }
            else
            {
                tapCount = 0;
            }
        }

        private void ToolbarTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A double tap within 500 ms toggles the toolbar.
            ToolbarCommandTrigger(2, 500);
        }

        /// <summary>
        /// Runs on the main thread: zooms the layer's preselected element, keeping the scaled view
        /// inside the grid, and scales the element passed in e back to normal when it is not null.
        /// </summary>
        private async void SelectionScannableLayer_ZoomItemPreSelected(object sender, object e)
        {
            await Device.InvokeOnMainThreadAsync(() =>
            {
                var preselectedGridElement = (IGridElement)SelectionScannableLayer.PreselectedItem;
                
                if (preselectedGridElement != null)
                {
                    var preselectedItem = GetViewFromGridElement(preselectedGridElement);

                    if (preselectedItem == null)
                        return;
                    
                    // Brings the view to the front so its scaled version draws over neighbouring
                    // cells.
                    PlayerGrid.RaiseChild(preselectedItem);
                        
                    // These hold the full scaled size, e.g. a 100 by 80 view at factor 1.5 gives
                    // 150 and 120.
                    double halfHeight = preselectedItem.Height * SelectionScannableLayer.CurrentZoomFactor,
                        halfWidth = preselectedItem.Width * SelectionScannableLayer.CurrentZoomFactor;                      


                    // The scaled size is clamped to the grid's own height and width.
                    if (halfHeight > PlayerGrid.Height)
                        halfHeight = PlayerGrid.Height;

                    if (halfWidth > PlayerGrid.Width)
                        halfWidth = PlayerGrid.Width;                    

                    // If clamping changed either dimension, the factor is recomputed from the
                    // tighter ratio, e.g. height 200 in a 250-high grid at factor 1.5 gives 300,
                    // clamped to 250, and a factor of 1.25.
                    if (halfWidth != preselectedItem.Width * SelectionScannableLayer.CurrentZoomFactor || halfHeight != preselectedItem.Height * SelectionScannableLayer.CurrentZoomFactor)
                    {
                        SelectionScannableLayer.CurrentZoomFactor = Math.Min(halfHeight / preselectedItem.Height, halfWidth / preselectedItem.Width);
                        // A factor of exactly 1 is raised to 1.02 so the preselected view still
                        // visibly grows.
                        if (SelectionScannableLayer.CurrentZoomFactor == 1)
                        {
                            SelectionScannableLayer.CurrentZoomFactor += 0.02;
                        }
                        halfHeight = preselectedItem.Height * SelectionScannableLayer.CurrentZoomFactor;
                        halfWidth = preselectedItem.Width * SelectionScannableLayer.CurrentZoomFactor;
                    }

                    double left = 0;
                    double top = 0;
                    double right = 0;
                    double bottom = 0;

                    // Scaling grows about the centre, so edge cells are shifted inward by half the
                    // growth: height 100 scaled to 150 in the first row gives top 25 and bottom
                    // -25, moving the view down by 25.
                    if ((preselectedGridElement.Row == 0) || (preselectedGridElement.OppositeRow == 0))
                    {
                        left += 0;
                        top += (halfHeight - preselectedItem.Height) / 2;
                        right += 0;
                        bottom += (preselectedItem.Height - halfHeight) / 2;
                    }

                    // The last row shifts the view up by the same amount; in a single-row grid
                    // both cases apply and the shifts cancel.
                    if ((preselectedGridElement.Row == (PlayerGrid.RowsRequest - 1)) || (preselectedGridElement.OppositeRow == (PlayerGrid.RowsRequest - 1)))
                    {
                        left += 0;
                        top += (preselectedItem.Height - halfHeight) / 2;
                        right += 0;
                        bottom += (halfHeight - preselectedItem.Height) / 2;
                    }

                    // The first column shifts the view right by half the extra width, analogous to
                    // the first row.
                    if ((preselectedGridElement.Column == 0) || (preselectedGridElement.OppositeColumn == 0))
                    {
                        left += (halfWidth - preselectedItem.Width) / 2;
                        top += 0;
                        right += (preselectedItem.Width - halfWidth) / 2;
                        bottom += 0;
                    }

                    // The last column shifts it left; a single-column grid again cancels both
                    // shifts.
                    if ((preselectedGridElement.Column == (PlayerGrid.ColumnsRequest - 1)) || (preselectedGridElement.OppositeColumn == (PlayerGrid.ColumnsRequest - 1)))
                    {
                        left += (preselectedItem.Width - halfWidth) / 2;
                        top += 0;
                        right += (halfWidth - preselectedItem.Width) / 2;
                        bottom += 0;
                    }

                    preselectedItem.Margin = new Thickness(left, top, right, bottom);

                    if (preselectedItem != null)
                        preselectedItem.ScaleTo(SelectionScannableLayer.CurrentZoomFactor, SelectionScannableLayer.MillisecsForZoomIn);

                    // The layer's first child receives the same scale and margin so its highlight
                    // stays over the zoomed cell.
                    var view = SelectionScannableLayer.Children?.FirstOrDefault();
                    if (view != null)
                    {
                        view.ScaleTo(SelectionScannableLayer.CurrentZoomFactor, SelectionScannableLayer.MillisecsForZoomIn);
                        view.Margin = new Thickness(left, top, right, bottom);
                    }

                    // The factor is put back to the standard value so a clamped factor does not
                    // carry over to the next preselection.
                    SelectionScannableLayer.CurrentZoomFactor = SelectionScannableLayer.StandardZoomFactor;
                    lastZoomedElement = preselectedGridElement;
                }
                // e is the selected element: its view animates back to scale 1 with zero margin,
                // and no element counts as zoomed any more.
                var selectedItem = (IGridElement)e;
                if (selectedItem != null)
                {
                    var selItem = GetViewFromGridElement(selectedItem);
                    if (selItem != null)
                    {
                        selItem.ScaleTo(1, SelectionScannableLayer.MillisecsForZoomOut);
                        selItem.Margin = new Thickness(0, 0, 0, 0);
                    }
                    lastZoomedElement = null;
                }
            });
        }

        private void ResetSelectionLayer()
        {
            // Removes the selection binding, clears the preselected and selected items and
            // children, stops automatic scanning and detaches the zoom handler before notifying
            // the layer.
            if (SelectionScannableLayer != null)
            {
                SelectionScannableLayer.RemoveBinding(Controls.SelectionLayer.SelectionLayer.SelectedItemProperty);
                SelectionScannableLayer.PreselectedItem = null;
                SelectionScannableLayer.SelectedItem = null;
                SelectionScannableLayer.Children.Clear();
                SelectionScannableLayer.StopAutomaticScanCommand.Execute(null);
                SelectionScannableLayer.ZoomItemPreSelected -= SelectionScannableLayer_ZoomItemPreSelected;
                SelectionScannableLayer.Playerstructure_Disappearing();
            }
        }

        /// <summary>
        /// Turns a selected cell container into its displayed cell and runs SelectCellCommand with
        /// it; any exception is written to the debug output.
        /// </summary>
        private void SelectionScannableLayer_ActiveItemSelected(object sender, object e)
        {
            try
            {
                var scanLayer = sender as Controls.SelectionLayer.SelectionLayer;
                if (scanLayer != null)
                {
                    var playerVM = BindingContext as PlayerViewModel;
                    if (playerVM != null)
                    {
                        var selectedCellContainer = e as CellContainer;
                        Matrix.Shared.Models.Cell selectedItem = null;
                        if (selectedCellContainer != null)
                        {
                            // The cell whose ID equals DisplayedCellID is chosen; if none matches,
                            // no command runs.
                            selectedItem = selectedCellContainer.Cells?.FirstOrDefault(x => x.ID == selectedCellContainer.DisplayedCellID);
                        }
                        // CanExecute receives the negated IsBusy flag as its parameter.
                        if (selectedItem != null && playerVM.SelectCellCommand.CanExecute(!playerVM.IsBusy))
                        {
                            playerVM.SelectCellCommand.Execute(selectedItem);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("Exception catched in PlayerPlayStructure.SelectionScannableLayer_ActiveItemSelected(...): " + ex.Message);
            }
        }

        /// <summary>
        /// Hover entry: in Tracker mode a non-touch pointer must first dwell awaitTimeinMs on a
        /// changed shape; then an active cell becomes the preselected item on both view model and
        /// layer.
        /// </summary>
        private async void ShapeCont_PointerEntered(object sender, object e)
        {
            var shapeCont = sender as ShapeContainer;
            if (shapeCont == null)
                return;

            var cellContainer = e as CellContainer;
            if (cellContainer == null)
                return;

            var pVM = this.BindingContext as PlayerViewModel;
            if (pVM == null)
                return;

            // New token sources are created on every entry, before the mode check, so
            // ShapeCont_PointerExited always has current ones to cancel.
            SelectionScannableLayer.AutoClickRepeatCts = new CancellationTokenSource();

            preselectionDelayCts = new CancellationTokenSource();
            // Scan modes ignore hover from non-touch pointers, since scanning drives preselection
            // there.
            if ((pVM.SelectedGridInteractionType == GridInteractionType.AutoScan || pVM.SelectedGridInteractionType == GridInteractionType.ManualScan) && AppViewModel.App.PlayerService.CurrentPointerDeviceType != "Touch")
                return;

            if (pVM.SelectedGridInteractionType == GridInteractionType.Tracker && AppViewModel.App.PlayerService.CurrentPointerDeviceType != "Touch" && AppViewModel.App.PlayerService.IsShapeContChanged(shapeCont))
            {
                try
                {
                    // Cancelling the token makes the await throw, which the catch turns into an
                    // early return without preselection.
                    var delayTask = Task.Delay(awaitTimeinMs, preselectionDelayCts.Token);
                    await delayTask;
                    if (delayTask.IsCanceled) { return; }
                } 
                catch(Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    return;
                }
            }
            // Only cells in ActiveItems can be preselected.
            if (pVM.ActiveItems != null && pVM.ActiveItems.Contains(cellContainer))
            {
                
                pVM.PreselectedItem = cellContainer;
                SelectionScannableLayer.PreselectedItem = cellContainer;                
                
            }
        }

        private void ShapeCont_PointerExited(object sender, object e)
        {
            if (!(sender is ShapeContainer))
                return;

            // The previous shape is cleared on every exit, before any mode check.
            AppViewModel.App.PlayerService.PreviousShapeCont = null;

            var pVM = this.BindingContext as PlayerViewModel;
            if (pVM != null)
            {
                if ((pVM.SelectedGridInteractionType == GridInteractionType.AutoScan || pVM.SelectedGridInteractionType == GridInteractionType.ManualScan) 
                    && AppViewModel.App.PlayerService.CurrentPointerDeviceType != "Touch")
                    return;

                var cellContainer = e as CellContainer;
                // Preselection is cleared only when it belongs to the exited container, so leaving
                // an older container keeps a newer preselection.
                if (pVM.PreselectedItem == cellContainer)
                {
                    SelectionScannableLayer.PreselectedItem = null;
                    pVM.PreselectedItem = null;

                }
                // Cancels both the auto-click repeat and any dwell delay still waiting in
                // ShapeCont_PointerEntered.
                SelectionScannableLayer.AutoClickRepeatCts.Cancel();
                preselectionDelayCts?.Cancel();
            }
        }

        private void ShapeCont_PointerPressed(object sender, object e)
        {
            if (!(sender is ShapeContainer))
                return;
            var pVM = this.BindingContext as PlayerViewModel;
            if (pVM != null)
            {
                // A non-touch press is ignored in Tracker mode unless the tracking click is a
                // sensor, and in both scan modes.
                if (pVM.SelectedGridInteractionType == GridInteractionType.Tracker && pVM.currentUserSettings.OcularParameters.TrackingClick != OcularSelection.Sensor && AppViewModel.App.PlayerService.CurrentPointerDeviceType != "Touch")
                    return;

                if ((pVM.SelectedGridInteractionType == GridInteractionType.AutoScan || pVM.SelectedGridInteractionType == GridInteractionType.ManualScan) && AppViewModel.App.PlayerService.CurrentPointerDeviceType != "Touch")
                    return;

                var cellContainer = e as CellContainer;
                if (cellContainer != null)
                {
                    // Remembered so ShapeCont_PointerReleased can tell whether press and release
                    // hit the same container.
                    pVM.LastPressedItem = cellContainer;
                    // With long touch on in TouchAndMouse mode, pressing an active cell preselects
                    // it and starts the long-press selection timer.
                    if (_userSettings.IsLongTouchActive && pVM.SelectedGridInteractionType == GridInteractionType.TouchAndMouse && pVM.ActiveItems.Contains(cellContainer))
                    {
                        SelectionScannableLayer.PreselectedItem = cellContainer;
                        SelectionScannableLayer.StartLongPressSelection();
                    }
                }
            }
        }

        private void ShapeCont_PointerReleased(object sender, object e)
        {
            if (!(sender is ShapeContainer))
            {
                return;
            }
            var cellContainer = e as CellContainer;
            if (cellContainer == null)
                return;
            var pVM = this.BindingContext as PlayerViewModel;
            if (pVM != null)
            {
                // In scan modes a touch release on an active cell selects it directly and
                // refreshes the automatic scan.
                if ((pVM.SelectedGridInteractionType == GridInteractionType.AutoScan || pVM.SelectedGridInteractionType == GridInteractionType.ManualScan) && AppViewModel.App.PlayerService.CurrentPointerDeviceType == "Touch")
                {
                    if (pVM.ActiveItems.Contains(cellContainer))
                    {
                        SelectionScannableLayer.SelectedItem = cellContainer;
                        SelectionScannableLayer.RefreshAutomaticScanCommand.Execute(null);
                    }
                }
                else
                {
                    // In Tracker mode without a sensor click, any release not coming from a mouse
                    // aborts the selection timer animation.
                    if (pVM.SelectedGridInteractionType == GridInteractionType.Tracker && pVM.currentUserSettings.OcularParameters.TrackingClick != OcularSelection.Sensor && AppViewModel.App.PlayerService.CurrentPointerDeviceType != "Mouse")
                    {
                        SelectionScannableLayer.AbortSelectionTimerAnimation();
                    }
                }
                // A selection only follows when press and release hit the same container: long
                // touch aborts its timer here, otherwise an active cell is selected.
                if (cellContainer == pVM.LastPressedItem)
                {
                    if (_userSettings.IsLongTouchActive && pVM.SelectedGridInteractionType == GridInteractionType.TouchAndMouse)
                    {
                        SelectionScannableLayer.AbortSelectionTimerAnimation();
                    }
                    else if (pVM.ActiveItems != null && pVM.ActiveItems.Contains(cellContainer))
                    {

                        SelectionScannableLayer.UpdateSelectedItemAndRunExecuteCommandandWaitableColorChanging(false);

                    }
                }

                // Cleared after every release so the next release needs a new press.
                pVM.LastPressedItem = null;
            }
        }

        public Xamarin.Forms.View GetViewFromGridElement(IGridElement gridElement)
        {
            // Matches on row, column and both spans; returns the first matching child or null when
            // none matches.
            return PlayerGrid.Children.Where(x => Grid.GetRow(x) == gridElement.Row && Grid.GetColumn(x) == gridElement.Column && Grid.GetRowSpan(x) == gridElement.RowSpan && Grid.GetColumnSpan(x) == gridElement.ColumnSpan).FirstOrDefault();
        }

        private void handleZommedCells()
        {            
            // Resets the last zoomed view to scale 1 and zero margin without animation;
            // lastZoomedElement itself keeps its value.
            if (lastZoomedElement == null)
                return;
            var lastSelectedItem = GetViewFromGridElement(lastZoomedElement);
            lastSelectedItem.Scale = 1;
            lastSelectedItem.Margin = new Thickness(0, 0, 0, 0);
        }

        public override async void Dispose()
        {
            // async void: the grid's controls are disposed first, then the view model, and the
            // binding context is cleared on the main thread afterwards.
            await DisposeIControls(PlayerGrid.Children);         
           
            if (BindingContext != null)
            {
                // Awaited, so the binding context is cleared only after the view model has
                // finished disposing.
                await (BindingContext as PlayerViewModel).Dispose();           
            }

            Device.BeginInvokeOnMainThread(() => {
                BindingContext = null;
                               
            });

            GC.SuppressFinalize(this);
        }

    }
}
