/*
 * Shows a settings popup bound to a UserSettingsViewModel resolved from the Autofac container. A
 * category list on the left switches a tab control, and a Skia canvas shows an image taken from
 * AppViewModel.App. When the popup appears, it initializes the view model for the user, restores
 * the last category and calls SendEyeTrackerImgData(true). It also subscribes to image changes.
 * When the popup disappears, it reverses those steps, clears the BindingContext and raises the
 * closed event. Image bytes are decoded into one shared bitmap, which the paint handler scales
 * into the canvas. Output device selection is intercepted so that a UsbUirt is selected only after
 * a presence check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.ListView.XForms;
using ExtendedControls.ExtCollectionView.XForms.Control;
using Matrix.Resources;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Matrix.View.Controls;
using Matrix.ViewModels;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Command = Xamarin.Forms.Command;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Autofac;
using Syncfusion.SfComboBox.XForms;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPopup : PopupPage, IView
    {
        /// <summary>
        /// With this constructor userID stays null, and OnAppearing passes that null to
        /// InitializeAsync. The BindingContext is set before InitializeComponent so XAML bindings
        /// resolve against the view model from the start.
        /// </summary>
        public SettingsPopup()
        {
            // Initialize the BindingContext
            BindingContext = App.Container.Resolve<UserSettingsViewModel>();

            InitializeComponent();
            BuildPage();
            InitializePage();
        }

        /// <summary>
        /// The given userID is stored before construction finishes; OnAppearing later uses it to
        /// initialize the view model.
        /// </summary>
        public SettingsPopup(string userID)
        {
            this.userID = userID;

            // Initialize the BindingContext
            BindingContext = App.Container.Resolve<UserSettingsViewModel>();

            InitializeComponent();
            BuildPage();
            InitializePage();
        }

        private bool _isAdding;
        private bool _isEditing;
        public System.Action OnCloseAction { get; set; }
        public object Context
        {
            get { return BindingContext; }
            set { BindingContext = value; }
        }

        public List<DrawerMenuItem> MyList { get; set; }

        public Command SelectCurrentRemoteCommand { get; set; }

        /// <summary>
        /// IsAdding and IsEditing are kept opposite: setting one sets the other to its negation.
        /// The equality guard ends the mutual recursion. For example, with both false, IsAdding =
        /// true sets _isAdding, then IsEditing = false matches _isEditing and returns.
        /// </summary>
        public bool IsAdding
        {
            get => _isAdding;
            set
            {
                if (value == _isAdding) return;

                _isAdding = value;
                IsEditing = !value;
            }
        }

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                if (value == _isEditing) return;

                _isEditing = value;
                IsAdding = !value;
            }
        }

        private string userID;

        /// <summary>
        /// Holds the last decoded image. UpdateCanvasImage replaces it and CanvasView_PaintSurface
        /// reads it.
        /// </summary>
        private SKBitmap dMonitorBitmap;

        /// <summary>
        /// Stays null until the canvas first raises SizeChanged, so earlier redraw requests are
        /// skipped by the null-conditional call.
        /// </summary>
        private SKCanvasView canvasDMonitorInstance { get; set; }
        public GlobalResources GlobalRes = GlobalResources.GlobalResourcesInstance;

        private void InitializePage()
        {
            SelectCurrentRemoteCommand = new Command(SelectCurrentRemote);
            // Falls back to a new GlobalResources when the shared instance is null.
            GlobalRes = GlobalRes ?? new GlobalResources();

            // At this point the canvas instance is usually still null, so the bitmap is decoded
            // but only drawn after the canvas is sized.
            byte[] initialImageData = AppViewModel.App.DMonitorBytesImage; // Fetch the current image data
            UpdateCanvasImage(initialImageData);
        }

        private void AppViewModel_ImageDataChanged(byte[] newImageData)
        {
            // Update UI with the new image
            UpdateCanvasImage(newImageData);
        }

        /// <summary>
        /// Null data keeps the previous bitmap and requests no redraw. If the bytes cannot be
        /// decoded, SKBitmap.Decode yields null, and the next paint leaves the canvas blank.
        /// </summary>
        private void UpdateCanvasImage(byte[] imageData)
        {
            if (imageData != null)
            {
                using (var ms = new SKMemoryStream(imageData))
                {
                    dMonitorBitmap = SKBitmap.Decode(ms);
                }
                // Invalidate the canvas to redraw the image
                canvasDMonitorInstance?.InvalidateSurface();
            }
        }

        /// <summary>
        /// Each size change records the canvas and asks ConsoleLinker for an image matching the
        /// canvas's current width and height.
        /// </summary>
        private void CanvasDMonitor_SizeChanged(object sender, EventArgs e)
        {
            // Get the canvas instance
            if (sender is SKCanvasView canvasView)
            {
                canvasDMonitorInstance = canvasView;
                Size size = new Size(canvasView.Width, canvasView.Height);
                ConsoleLinker.Instance.AskImgWithSize(size);
            }
        }

        private void CanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            // Get the canvas size
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            // Clear the canvas
            canvas.Clear();

            // The canvas is already cleared, so without a bitmap the surface stays blank.
            if (dMonitorBitmap == null) return;

            // Calculate the scale factor, ensure it fits within the target size
            float scale = Math.Min((float)info.Width / dMonitorBitmap.Width,
                                    (float)info.Height / dMonitorBitmap.Height);

            // Calculate the Y offset based on the global property and scale
            float offsetY = AppViewModel.App.DMonitorYOffset * scale;

            // Calculate the position to center the image horizontally and adjust vertically with the offset
            float x = (info.Width - scale * dMonitorBitmap.Width) / 2;
            float y = 0 + offsetY; // Start at the top and apply the offset

            // The scale is the smaller of the two ratios, so the whole bitmap fits. For example, a
            // 400x300 canvas and an 800x400 bitmap give scale min(0.5, 0.75) = 0.5 and a 400x200
            // drawn image with x = 0. A DMonitorYOffset of 20 gives y = 10, because the offset is
            // in bitmap pixels and is scaled like the image.
            var imageRect = new SKRect(x, y, x + scale * dMonitorBitmap.Width, y + scale * dMonitorBitmap.Height);
            canvas.DrawBitmap(dMonitorBitmap, imageRect);
        }

        protected override void OnAppearingAnimationEnd()
        {
            base.OnAppearingAnimationEnd();
        }

        /// <summary>
        /// Because this method awaits, base.OnAppearing and the event subscription run only after
        /// InitializeAsync finishes. SelectedCategoryTabIndex must lie within the list's items, or
        /// ElementAt throws. A null ItemsSource leaves the selection null.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Await the InitializeAsync method
            if (BindingContext is UserSettingsViewModel viewModel)
            {
                await viewModel.InitializeAsync(userID);
                SettingsListView.SelectedItem = SettingsListView.ItemsSource?.ElementAt(viewModel.SelectedCategoryTabIndex);
            }

            // Invoke the UserSettingsViewOpenEvent event
            UserSettingsViewModel.InvokeUserSettingsViewOpen();
            ConsoleLinker.Instance.SendEyeTrackerImgData(true);

            // Subscribed on each appearance and removed in OnDisappearing, so repeated show/hide
            // cycles do not stack handlers.
            AppViewModel.App.DMonitorImageDataChanged += AppViewModel_ImageDataChanged;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ConsoleLinker.Instance.SendEyeTrackerImgData(false);
            AppViewModel.App.IsSettingsOpenedFromPlayer = false;
            AppViewModel.App.DMonitorImageDataChanged -= AppViewModel_ImageDataChanged;
            // After this the view model check in OnAppearing fails, so a popup shown again skips
            // InitializeAsync and category restore.
            BindingContext = null;

            // Invoke the UserSettingsViewClosed event
            UserSettingsViewModel.InvokeUserSettingsViewClosed();
        }

        private void ScanModePicker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        private void DictionarySearchBar_OnTextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void Picker_OnSelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Add buttons switch the popup to adding mode, which clears editing; edit buttons do the
        /// reverse.
        /// </summary>
        private void AddFavoriteWebsiteButton_Tapped(object sender, EventArgs e)
        {
            IsAdding = true;
        }

        private void FavoriteWebsiteEditButton_Tapped(object sender, EventArgs e)
        {
            IsEditing = true;
        }

        private void ListAddContactButton_Tapped(object sender, EventArgs e)
        {
            IsAdding = true;
        }

        private void BiggAddContactButton_Tapped(object sender, EventArgs e)
        {
            IsAdding = true;
        }

        private void ListEditContactButton_Tapped(object sender, EventArgs e)
        {
            IsEditing = true;
        }

        private void EditContactDetailsButton_Tapped(object sender, EventArgs e)
        {
            IsEditing = true;
        }

        private void SelectCurrentRemote(object remote)
        {
        }
        private async void OutputDevicesList_OnSelectionChanging(object sender, ItemSelectionChangingEventArgs e)
        {
            if (!(e.AddedItems.First() is EmitterDevice device)) return;
            try
            {
                // Devices with any other name are left uncancelled and selected normally. GeekLink
                // GT-1 is always cancelled, so it can never become selected here.
                switch (device.Name)
                {
                    case "UsbUirt":
                        // The change is held back until a UsbUirt answers, so the previous output
                        // device stays selected when none does.
                        e.Cancel = true;
                        if (!(await ConsoleLinker.Instance.CheckUirtPresenceAsync()))
                        {
                            await DisplayAlert("Warning!", "No remote UsbUirt Detected. Please check usb connection.", "OK");
                        }
                        else if (sender is SfListView listView)
                        {
                            // The selection was cancelled above, so it is applied by hand only
                            // once the UsbUirt answers.
                            listView.SelectedItem = device;
                        }
                        break;
                    case "GeekLink GT-1":
                        e.Cancel = true;
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception from the presence check or the first alert also cancels the change
                // and shows the same warning.
                e.Cancel = true;
                await DisplayAlert("Warning!", "No remote UsbUirt Detected. Please check usb connection.", "OK");
            }
        }

        private void SettingsListView_SelectionChanged(object sender, ExtendedControls.ExtCollectionView.XForms.EventArgs.SelectedItemsChangedEventArgs args)
        {
            // The tapped category's title picks the tab. The resulting index is stored in the view
            // model so OnAppearing can reselect the category.
            if (args?.CurrentElement is DrawerMenuItem drawerMenuItem)
            {
                displayRightSettingsOptions(drawerMenuItem.Title.ToString());
                if (BindingContext is UserSettingsViewModel viewModel)
                {
                    // Read after the switch, so an unknown title stores whatever tab was already
                    // selected.
                    viewModel.SelectedCategoryTabIndex = TabList.SelectedIndex;
                }
            }
        }

        // Side properties in view actions
        private void displayRightSettingsOptions(string itemTitle)
        {
            // Titles must match the menu item titles exactly, case included. Any other title
            // leaves the tab unchanged.
            switch (itemTitle)
            {
                case "User":
                    TabList.SelectedIndex = 0;
                    break;
                case "Accessibility":
                    TabList.SelectedIndex = 1;
                    break;
                case "Matrix AI":
                    TabList.SelectedIndex = 2;
                    break;
                case "Audio":
                    TabList.SelectedIndex = 3;
                    break;
                case "Writing":
                    TabList.SelectedIndex = 4;
                    break;
                case "Contacts":
                    TabList.SelectedIndex = 5;
                    break;
                case "Web":
                    TabList.SelectedIndex = 6;
                    break;
                case "HomeAutomation":
                    TabList.SelectedIndex = 7;
                    break;
                case "Assets":
                    TabList.SelectedIndex = 8;
                    break;
            }
        }

        private void EyeTrackerCode_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void SampleTextEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every text change in the sample entry is handed to AutoTTS, so each keystroke
            // triggers speech of the full current text.
            AutoTTS.AutoSpeak(e.NewTextValue);
        }

        private async void OnLoadImageClicked(object sender, EventArgs e)
        {
            if (BindingContext is UserSettingsViewModel viewModel)
            {
                // Picking and saving the image is left entirely to the view model; nothing happens
                // if the BindingContext has been cleared.
                await viewModel.PickAndSaveImageAsync();
            }
        }
    }
}
