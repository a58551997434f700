/*
 * Code-behind for a grid editor page. It builds its cell, card and option templates in code, and
 * on first appearance it fills shared popups with parts that show according to the button that
 * opened them. It loads a grid structure through its GridEditorViewModel off the UI thread behind
 * a loading popup, then rebuilds the grid control and sizes it from the screen's DPI. It
 * subscribes to view-model and panel events while visible and unsubscribes on disappearing, and
 * DisposePage tears down the grid, view model and page. Selecting a new cell schedules a delayed
 * focus of the cell text editor, and screenshots are cropped to the grid area as a PNG preview.
 */
using Autofac;
using ExtendedControls.ExtCollectionView.XForms.Events;
using FFImageLoading;
using FFImageLoading.Work;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls;
using Matrix.View.Controls.CustomGrid;
using Matrix.View.Controls.CustomGrid.ContentControls;
using Matrix.View.Controls.CustomGrid.SelectionControls;
using Matrix.View.Popup;
using Matrix.View.Popup.WaitingPopups;
using Matrix.ViewModels;
using Newtonsoft.Json;
using SkiaSharp;
using Syncfusion.SfListView.XForms;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Windows.Graphics.Display;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static Matrix.View.Controls.CustomGrid.ContentControls.CustomGridCell;
using static Matrix.View.Controls.CustomGrid.CustomGrid;
using Color = Xamarin.Forms.Color;
using Grid = Xamarin.Forms.Grid;
using Size = Xamarin.Forms.Size;
using StackLayout = Xamarin.Forms.StackLayout;

namespace Matrix.View.Editor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GridEditorView : DisposableContent
    {
        public GridEditorView()
        {
            // The view model is set before InitializeComponent so the XAML bindings resolve
            // against it at once. InitializePage runs after it because it needs the named elements
            // InitializeComponent creates.
            BindingContext = App.Container.Resolve<GridEditorViewModel>();
            this.InitializeComponent();
            InitializePage();
        }

        public GridEditorView(string structureID)
        {
            // Stored before the page appears: OnAppearing passes it to both view-model initialize
            // calls. With the parameterless constructor it stays null.
            this.structureID = structureID;
            BindingContext = App.Container.Resolve<GridEditorViewModel>();
            this.InitializeComponent();
            InitializePage();
        }

        private string structureID;

        /// <summary>
        /// Static, so it is shared by every instance of the page; DisposePage resets it to null.
        /// </summary>
        public static string PrevGridID;

        // Autofocus state (Cell Text Editor)
        private bool isForcingCellTextFocus;
        /// <summary>
        /// Replaced on each new cell selection; the pending focus timer checks whether it is
        /// cancelled when it fires.
        /// </summary>
        private CancellationTokenSource _focusCts;
        /// <summary>
        /// The cell last handled by OnVmPropertyChanged, so repeated notifications for the same
        /// cell schedule no new focus.
        /// </summary>
        private object _lastAutoFocusedCell;

        /// <summary>
        /// Set after the first OnAppearing so LoadPopups runs once even though the page can appear
        /// many times.
        /// </summary>
        private bool firstTimeDone;

        public Size ReloadGridSize { get; set; }
        public CustomGrid Custom_Grid { get; set; }
        public LeftPanelViewModel LeftPanelViewModel { get; set; } = DependencyService.Get<LeftPanelViewModel>();
        public void InitializePage()
        {
            (((this.CustomGrid.Parent.Parent) as ContentView)).BackgroundColor = Color.LightSteelBlue;

            // The grandparent of the grid is expected to be a ContentView;
            // SetGridSizeInEditorComputerControl and setGridSizeInEditorToDefault read their size
            // from that same container.
            Custom_Grid = this.CustomGrid;
            LoadTemplates();

            (this.BindingContext as GridEditorViewModel).HookEvents();
        }

        /// <summary>
        /// Joins the templates the code-behind pieces build to the page's named parts: the grid's
        /// cells, the cards of a container, the option panels, and the popups of the buttons that
        /// open them.
        /// </summary>
        private void LoadTemplates()
        {
            Resources["DynamicCharacterOptionsTemplate"] = new ControlTemplate(LoadCharacterOptionsTemplate);
            Resources["SpecialCellOtherOptionsTemplate"] = new ControlTemplate(LoadSpecialOtherOptionsTemplate);
            Resources["DynamicCellPluginTemplate"] = new ControlTemplate(LoadPluginDetailsTemplate);

            // Each template object receives the control it fills and this page through
            // parentValues, so the views it creates can reach both.
            CustomGrid.ItemTemplate = new DataTemplate(new GridCellTemplate { parentValues = new object[] { CustomGrid, this } }.LoadDataTemplate);
            BottomCardsList.ItemTemplate = new DataTemplate(new BottomCardTemplate { parentValues = new object[] { BottomCardsList, this }, root = this }.LoadDataTemplate);
            BottomCardsList.SelectedItemTemplate = CreateShapeCellTemplate();
            TextImageAppearanceOptions.Children.Add(new ContentView { ControlTemplate = new ControlTemplate(CreateTextImageOptions) });
            SpecialCellsAccessibilityOptionsContentView.ControlTemplate = (ControlTemplate)Resources["SpecialCellOtherOptionsTemplate"];
            DynamicSpecialCellsContentsOptions.Content = (Xamarin.Forms.View)LoadSpecialCellsTemplate();
            BindableLayout.SetItemTemplate(SymbolSuggestions, CreateSymbolImageTemplate());
        }

        /// <summary>
        /// Fills the popups with the parts of the buttons that open them. This waits for the page's
        /// first appearance: some parts bind to their templated parent, which is looked up through
        /// the page's parents.
        /// </summary>
        private void LoadPopups()
        {
            UpButtonsBarPopups.PopupTemplate = PopupParts(UpButtonsBarPopups,
                (nameof(AddButton), ((DataTemplate)Resources["AddCellPopupTemplate"]).CreateContent()),
                (nameof(InsertButton), LoadManageRowColumnsTemplate()),
                (nameof(LayoutButton), LoadGridLayoutPopupTemplate()),
                (nameof(GridOptionsButton), LoadGridOptionsPopup()));
            // The binding has no explicit source, so UserCellStyles resolves against the binding
            // context this list inherits once it sits in the popup.
            var cellStyles = new Syncfusion.ListView.XForms.SfListView { ItemTemplate = CreateCellStyleTemplate(), ItemSize = 100d };
            cellStyles.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, nameof(GridEditorViewModel.UserCellStyles));
            LateralPanelsPopups.PopupTemplate = PopupParts(LateralPanelsPopups,
                ("ResizedFontStyleButton", ((DataTemplate)Resources["CurrentCellDesignTemplate"]).CreateContent()),
                ("ResizedOtherAppearanceOptionsButton", CreateCellDesignTemplate().CreateContent()),
                ("ResizedSpecialFontStyleButton", CreateSpecialCellCharacterOptionsPopupTemplate().CreateContent()),
                ("SpecialResizedOtherAppearanceOptionsButton", CreateSpecialCellOtherOptionsPopupTemplate().CreateContent()),
                ("SelectedControlInfoButton", CreateSelectedIControlInfoPopupTemplate().CreateContent()),
                (nameof(ResizeCellOptionsButton1), CreateDynamicCellContentsPopupTemplate().CreateContent()),
                ("ci", GetEditorTemplate().CreateContent()),
                (nameof(StylePreview), cellStyles));
            // The popup is taken out of MainGrid first so that it ends up inside the shared popup
            // grid as its only parent.
            MainGrid.Children.Remove(ManageGridCommandsPopup);
            FreePopups.PopupTemplate = PopupParts(FreePopups,
                (nameof(OpenTextEditorButton), CreateTextEditorPopupTemplate().CreateContent()),
                ("ManageGridCommandsButton", ManageGridCommandsPopup),
                (nameof(CellTextEditor), ((DataTemplate)Resources["CellTextPopupTemplate"]).CreateContent()),
                (nameof(OpenRightMenu), ((DataTemplate)Application.Current.Resources["UserPanelTemplate"]).CreateContent()));
        }

        /// <summary>
        /// One popup holding the parts of several buttons: each part shows while the popup is
        /// opened from its button.
        /// </summary>
        private static Grid PopupParts(DPopupView popup, params (string sender, object part)[] parts)
        {
            var partsGrid = new Grid();
            foreach (var (sender, part) in parts)
            {
                // Every part must be a View, or this cast throws.
                var view = (Xamarin.Forms.View)part;
                view.IsVisible = false;
                // The part becomes visible only while the popup's SenderName equals its button
                // name. For example, opened from AddButton, SenderName is "AddButton", so only the
                // add-cell part shows and the rest stay hidden; a name matching no part leaves all
                // of them hidden.
                var opened = new DataTrigger(typeof(Xamarin.Forms.View)) { Binding = new Binding(nameof(DPopupView.SenderName), source: popup), Value = sender };
                opened.Setters.Add(new Setter { Property = IsVisibleProperty, Value = true });
                view.Triggers.Add(opened);
                partsGrid.Children.Add(view);
            }
            return partsGrid;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Popups are filled here, not in the constructor, because some parts bind to their
            // templated parent, which is found through the page's parents.
            if (!firstTimeDone)
            {
                LoadPopups();
                firstTimeDone = true;
            }

            if (this.BindingContext is GridEditorViewModel gridEditorVM)
            {
                CellFolderPanel.PropertyChanged += CellFolderPanel_PropertyChanged;
                gridEditorVM.PropertyChanged += OnVmPropertyChanged;
                // Removing before adding keeps one WorkingGridChanged subscription when the page
                // appears repeatedly.
                gridEditorVM.WorkingGridChanged -= GridEditorVM_WorkingGridChanged;
                gridEditorVM.WorkingGridChanged += GridEditorVM_WorkingGridChanged;

                var navigationService = App.Container.Resolve<INavigationService>();

                // The base initialization is awaited before the grid load starts.
                await gridEditorVM.CallBaseInitializeAsync(structureID);

                // Not awaited: the rest of the loading runs on its own and ends on the main
                // thread.
                InitializeAndSetGrid(gridEditorVM, navigationService);
            }
        }

        protected override async void OnDisappearing()
        {
            if (this.BindingContext is GridEditorViewModel gridEditorVM)
            {
                CellFolderPanel.PropertyChanged -= CellFolderPanel_PropertyChanged;
                gridEditorVM.PropertyChanged -= OnVmPropertyChanged;
                gridEditorVM.WorkingGridChanged -= GridEditorVM_WorkingGridChanged;
                // OnDisappearing is async void, so the selection borders are cleared and
                // base.OnDisappearing runs only after the view model finishes this.
                await gridEditorVM.HandleDisappearing();
            }

            CustomGrid.ClearSelectionBorders();

            base.OnDisappearing();
        }


        public async Task DisposePage()
        {
            CellFolderPanel.PropertyChanged -= CellFolderPanel_PropertyChanged;
            // Clears the static shared by all instances.
            PrevGridID = null;
            CustomGrid?.Dispose();
            if (this.BindingContext is GridEditorViewModel gridEditorVM)
            {
                // The view model first runs its disappearing handling and only then is disposed;
                // the page disposes itself last.
                await gridEditorVM.HandleDisappearing();
                await gridEditorVM.Dispose();
            }

            Dispose();
        }

        private void OnVmPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only SelectedCell changes can schedule a focus.
            if (e.PropertyName != nameof(GridEditorViewModel.SelectedCell)) return;

            var vm = (GridEditorViewModel)sender;
            try
            {
                var newCell = vm.SelectedCell;

                // Equals also handles null, so a selection cleared twice in a row is ignored as
                // well.
                if (Equals(newCell, _lastAutoFocusedCell))
                    return;

                _lastAutoFocusedCell = newCell;

                // Cancels the former source before the new one takes its place.
                _focusCts?.Cancel();
                _focusCts = new CancellationTokenSource();

                // The timer reads the _focusCts field when it fires, 200 ms later, and focuses the
                // cell text editor unless that source is cancelled. Returning false makes it run
                // once. Exceptions anywhere in this handler are swallowed.
                Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
                {
                    if (!_focusCts.IsCancellationRequested)
                        CellTextEditor.Focus();
                    return false; // one-shot
                });
            }
            catch (Exception)
            {
                // noop
            }
        }

        public async Task MakeScreenshot()
        {
            try
            {
                // Clears the selection first so selection borders are not captured in the image.
                Custom_Grid.ClearSelection();
                var screenshotResult = await Screenshot.CaptureAsync();
                using (var stream = await screenshotResult.OpenReadAsync(ScreenshotFormat.Png))
                using (var bitmap = SKBitmap.Decode(stream))
                {
                    // The full-screen PNG is decoded and cut down to the area of the grid's
                    // container. On any failure, PreviewImage keeps its former value.
                    var result = cropImage(this.AutoResizeGrid.Parent, bitmap);
                    (this.BindingContext as GridEditorViewModel).PreviewImage = result;
                }
            }
            catch (Exception)
            {
                // noop
            }
        }

        private byte[] cropImage(object controlToScreen, SKBitmap originalBitmap)
        {
            var f = controlToScreen as VisualElement;
            int desiredWidth  = (int)f.Width;
            int desiredHeight = (int)f.Height;
            // Starts from the page's own offset; the loop adds the X and Y of the control and of
            // each ancestor up through ParentView, giving the control's position in
            // device-independent units.
            double? desiredX  = this.X;
            double? desiredY  = this.Y;

            //Traverse the view tree from the control up to the root
            while (f != null)
            {
                desiredX += f.X;
                desiredY += f.Y;
                f = f.ParentView;
            }

            //Convert from 96 dpi to current dpi
            int x = (int)desiredX.Value * AppViewModel.CurrentDpi / 96;
            int y = (int)desiredY.Value * AppViewModel.CurrentDpi / 96;
            // The integer cast applies before the multiplication, and the division is an integer
            // division, so results truncate. At a CurrentDpi of 144, a width of 300 becomes 300 *
            // 144 / 96 = 450, and an X of 100.7 becomes 100 * 144 / 96 = 150.
            int width = desiredWidth * AppViewModel.CurrentDpi / 96;
            int height = desiredHeight * AppViewModel.CurrentDpi / 96;

            //Create a bitmap to show only the selected area of the picture. 
            using (var bitmap = new SKBitmap(width, height, false))
            {
                // Copies the pixels of the rectangle from the screenshot into the new bitmap.
                originalBitmap.ExtractSubset(bitmap, new SKRectI(x, y, x + width, y + height));
                using (var ms = new MemoryStream())
                {
                    // The cropped area is returned as PNG bytes.
                    bitmap.Encode(ms, SKEncodedImageFormat.Png, 100);
                    return ms.ToArray();
                }
            }
        }

        private void enableAgainSelectionBorders()
        {
            // Redraws a border for each cell of a multiple selection, using the tuple's second
            // item. With no multiple selection, it redraws the single selected cell.
            if (Custom_Grid.MultipleSelection.Count > 0)
            {
                foreach (var cell in Custom_Grid.MultipleSelection)
                {
                    Custom_Grid.DrawSelectionBorder(cell.Item2);
                }
            }
            else
            {
                Custom_Grid.DrawSelectionBorder(Custom_Grid.SelectedCell);
            }
        }

        private void SetGridSizeInEditorComputerControl()
        {
            var parent = (this.CustomGrid.Parent.Parent) as ContentView;
            // A width or height of -1 means the container has not been laid out yet, so no size is
            // set.
            if (parent.Width != -1 && parent.Height != -1)
            {
                double width = parent.Width;
                double height = parent.Height;
                float dpi = DisplayInformation.GetForCurrentView().LogicalDpi;
                // 216 device-independent units converted to raw pixels; screenWidth is how many
                // such widths fit across the raw screen. At 144 dpi, fixedWidth is 324, and a
                // 1920-pixel screen gives about 5.93.
                double fixedWidth = 216 * dpi / 96;
                double screenWidth = DisplayInformation.GetForCurrentView().ScreenWidthInRawPixels / fixedWidth;
                // The container width is split into that many cells. A 1200-wide container with
                // 5.93 gives a minimum cell size of about 202.5.
                double minCellSize = width / screenWidth;
                Size newMinimumGridSize = ComputeCurrentMinimumCellContainerSize(width, height, minCellSize);
                this.CustomGrid.WidthRequest = newMinimumGridSize.Width;
                this.CustomGrid.HeightRequest = newMinimumGridSize.Height;
            }
        }

        public async Task InitializeAndSetGrid(GridEditorViewModel gridEditorVM, INavigationService navigationService)
        {
            // Awaited with ConfigureAwait(true), so the loading popup is on screen before the load
            // starts.
            await navigationService.ShowRGPopupAsync(new LoadingPopup()).ConfigureAwait(true);
            await Task.Run(async () =>
            {
                await gridEditorVM.InitializeAsync(structureID);
            }).ConfigureAwait(false);
            // The load above continues with ConfigureAwait(false) and may end off the UI thread,
            // so the grid work and the popup removal are sent to the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The grid's binding updates from the load came before this: a queued one of its items could take the loaded ones
                // while it still had the last grid's rows and columns, so it is built again with the loaded grid's.
                CustomGrid.InitializeCustomGrid();
                SetGridSizeInEditorComputerControl();
                // The grid is loaded: the loading popup pushed above closes.
                await navigationService.PopRGPopupAsync();
            });
        }


        private void setGridSizeInEditorToDefault()
        {
            var parent = (this.CustomGrid.Parent.Parent) as ContentView;
            // Makes the grid fill its container, with no cell-based minimum.
            this.CustomGrid.WidthRequest = parent.Width;
            this.CustomGrid.HeightRequest = parent.Height;
        }

        /// <summary>
        /// Computes the minimum size of the grid on its container given the Grid Size and the container size
        /// </summary>
        public Size ComputeCurrentMinimumCellContainerSize(double WPx, double HPx, double constMinCellsize)
        {
            Size containerSize = new Size();
            // Without a GridEditorViewModel, an empty Size is returned.
            if (!(this.BindingContext is GridEditorViewModel vm))
                return containerSize;

            var model = vm.WorkingGrid;
            double d = 216;
            // Converted to double so the divisions below are floating-point.
            double cols = model.Columns / 1.0;     //Columns total.
            double rows = model.Rows / 1.0;     //Rows total.       
            // WPx / constMinCellsize is how many minimum-size cells fit across, and HPx /
            // constMinCellsize how many fit down. If only the columns overflow, cells shrink to
            // fit the width; if only the rows overflow, cells shrink to fit the height; if both
            // overflow, the smaller of the two sizes is used; otherwise the minimum size is kept.
            // For a 1200 by 800 container with minimum 200 (6 by 4 cells), an 8-column, 3-row grid
            // gives d = 150.
            if (cols >= (WPx / constMinCellsize) && rows < (HPx / constMinCellsize))
            {
                d = (WPx / cols);
            }
            else if (cols < (WPx / constMinCellsize) && (rows >= HPx / constMinCellsize))
            {
                d = (HPx / rows);
            }
            else if (cols >= (WPx / constMinCellsize) && rows >= (HPx / constMinCellsize))
            {
                double dc = (WPx / cols);
                double dr = (HPx / rows);
                if (dr < dc)
                {
                    d = dr;
                }
                else
                {
                    d = dc;
                }
            }
            else
            {
                d = constMinCellsize;
            }
            // The zoom factor scales the cell size. In the example with zoom 1, the size is 8 *
            // 150 = 1200 by 3 * 150 = 450. Each side is then clamped to the container.
            containerSize.Width = (model.Columns * d * model.GridZoomFactor);
            containerSize.Height = (model.Rows * d * model.GridZoomFactor);
            if (containerSize.Width > WPx)
            {
                containerSize.Width = WPx;
            }
            if (containerSize.Height > HPx)
            {
                containerSize.Height = HPx;
            }

            // These lower bounds apply after the clamp, so the result can exceed a container
            // narrower than constMinCellsize or lower than 48.
            if (containerSize.Width < constMinCellsize)
                containerSize.Width = constMinCellsize;
            if (containerSize.Height < 48)
                containerSize.Height = 48;

            return containerSize;
        }
    }
}
