/*
 * Hosts the UWP side of a Xamarin.Forms app. The constructor hooks lifecycle events, starts a
 * full-trust companion process when the platform supports it, and creates Matrix folders under the
 * Documents, Pictures, Videos and Music libraries on a background task. Launch and activation both
 * wait on ConsoleLinker.AwaitConnection before defaulAppLoad builds the root Frame, initializes
 * Xamarin.Forms with the renderer assemblies, registers platform services with DependencyService
 * and navigates to MainPage. When a caller from this package opens an app service connection,
 * OnBackgroundActivated hands the connection and its deferral to ConsoleLinker, and OnTaskCanceled
 * clears them. AppViewModel turns key listening on and off through MessagingCenter messages, and a
 * shared counter keeps one AcceleratorKeyActivated handler attached while either key-down or
 * key-up listening is on.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Media.Capture;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.UI.Notifications;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using Xamarin.Forms;

using System.Diagnostics;
using Windows.UI.Core;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels;
using Matrix.UWP.Services;
using System.Reflection;
using Matrix.Helpers;
using Matrix.Shared.Utility;
using Matrix.UWP.Renderers;
using Rg.Plugins.Popup;
using Windows.UI.ViewManagement.Core;
using Matrix.UWP.Renderers.CustomGrid;
using Syncfusion.XForms.UWP.ComboBox;
using FFImageLoading.Forms.Platform;
using FFImageLoading.Forms;
using Syncfusion.XForms.UWP.PopupLayout;
using Syncfusion.ListView.XForms.UWP;
using Syncfusion.SfPicker.XForms.UWP;
using Syncfusion.SfNumericUpDown.XForms.UWP;
using Syncfusion.XForms.UWP.Buttons;
using Syncfusion.XForms.UWP.Border;
using Syncfusion.SfNavigationDrawer.XForms.UWP;
using Syncfusion.SfRadialMenu.XForms.UWP;
using Syncfusion.XForms.UWP.BadgeView;
using Syncfusion.SfPdfViewer.XForms.UWP;
using Syncfusion.SfRangeSlider.XForms.UWP;
using Syncfusion.XForms.UWP.TabView;
using Syncfusion.Licensing;
using System.Collections.Generic;
using Autofac;
using Application = Windows.UI.Xaml.Application;
using Frame = Windows.UI.Xaml.Controls.Frame;
using Size = Windows.Foundation.Size;

namespace Matrix.UWP
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    sealed partial class App : Application, IKeyboardListener
    {
        /// <summary>
        /// Static, so each slot holds at most one player or web view for the whole process. The
        /// nullable annotation marks mediaPlayer as possibly unset.
        /// </summary>
        public static MediaPlayerElement? mediaPlayer;
        public static Microsoft.UI.Xaml.Controls.WebView2 MainWebView; 
        public static Microsoft.UI.Xaml.Controls.WebView2 PdfWebView;

        /// <summary>
        /// Starts as null, so readers have to check it before using the capture device.
        /// </summary>
        public static MediaCapture MediaCaptureDevice = null;

        /// <summary>
        /// AudioPlayer and VideoPlayer are static and shared process-wide. The player property
        /// below belongs to the App instance.
        /// </summary>
        public static MediaPlayer AudioPlayer { get; set; }
        public static MediaPlayer VideoPlayer { get; set; }
        public MediaPlayer player { get; set; }

        /// <summary>
        /// Counts the key listening modes that are on, key-down and key-up, so it stays between 0
        /// and 2 while starts and stops alternate. Example: starting key-down (0→1) attaches the
        /// handler, and starting key-up (1→2) attaches nothing. Stopping key-down (2→1) keeps the
        /// handler, and stopping key-up (1→0) detaches it.
        /// </summary>
        private int _keyListenerCount;
        
        /// <summary>
        /// The UnhandledException handler is attached before InitializeComponent runs, so
        /// exceptions raised through that event from this point on are logged instead of ending the
        /// app. The lifecycle handlers are attached after it.
        /// </summary>
        public App()
        {
            //Initializing Syncfusion UWP Components
            //If your License Key and syncfusion nuget version mismatches, please contact Syncfusion Support and ask for License for your Syncfusion version.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");
            UnhandledException += App_UnhandledException;
            this.InitializeComponent();
            Suspending += OnSuspending;
            Resuming += App_Resuming;
            this.EnteredBackground += App_EnteredBackground;
            this.LeavingBackground += App_LeavingBackground;

            // Neither call is awaited. LaunchEyeTrackingConsoleProject is async void and
            // InitMatrixFolder queues a Task.Run, so the constructor returns before the companion
            // process or the folders exist.
            LaunchEyeTrackingConsoleProject();
            InitMatrixFolder();
        }

        /// <summary>
        /// Handled is set before the await. In an async void handler, only the part before the
        /// first await runs while the runtime is still inspecting the event, so setting Handled
        /// later would not keep the app alive. Logging then continues asynchronously through the
        /// shared Matrix.App.
        /// </summary>
        private async void App_UnhandledException(object sender, Windows.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            await Matrix.App.LogExceptionAsync(e.Exception);
        }

        /// <summary>
        /// Records foreground state on ConsoleLinker. App_EnteredBackground sets it back to false.
        /// </summary>
        private void App_LeavingBackground(object sender, Windows.ApplicationModel.LeavingBackgroundEventArgs e)
        {
            ConsoleLinker.Instance.IsForeground = true;
        }

        /// <summary>
        /// Marks ConsoleLinker as background and forces a garbage collection. It then calls
        /// SetAgainUWPInForeground to reapply the player view for the current grid.
        /// </summary>
        private void App_EnteredBackground(object sender, Windows.ApplicationModel.EnteredBackgroundEventArgs e)
        {
            ConsoleLinker.Instance.IsForeground = false;
            GC.Collect();
            if (ConsoleLinker.Instance != null)
            {
                SetAgainUWPInForeground();
            }
        }

        /// <summary>
        /// Reads the current grid from the Autofac container. Only in player mode with a non-null
        /// grid does it ask the IPageManager from DependencyService to switch views.
        /// ComputerControl grids get the computer-control view with the grid passed in, FullScreen
        /// grids get the full-screen view, and other grid types change nothing. Any exception from
        /// resolving the service or from the page manager is caught here, so it never propagates
        /// out of the background transition.
        /// </summary>
        internal void SetAgainUWPInForeground()
        {
            try
            {
                var _grid = Matrix.App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>().CurrentGrid;
                if (AppViewModel.App.IsPlayer && _grid != null)
                {
                    var pageManager = DependencyService.Get<IPageManager>();
                    if (_grid.GridType == Matrix.Shared.Enums.GridType.ComputerControl)
                    {
                        pageManager.SetComputerControlView(_grid);
                    }
                    else if ((_grid.GridType == Matrix.Shared.Enums.GridType.FullScreen))
                    {
                        pageManager.SetFullScreenView();
                    }
                }
            }
            catch (Exception e )
            {

            }
        }

        /// <summary>
        /// FullTrustProcessLauncher exists only where FullTrustAppContract 1.0 is present, so the
        /// launch is skipped elsewhere. The returned operation is discarded, so the outcome of the
        /// launch is not observed here. A process from this same package that opens an app service
        /// connection is handled in OnBackgroundActivated.
        /// </summary>
        private async void LaunchEyeTrackingConsoleProject()
        {
            if (Windows.Foundation.Metadata.ApiInformation.IsApiContractPresent("Windows.ApplicationModel.FullTrustAppContract", 1, 0))
            {
                _ = FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
            }
        }

        /// <summary>
        /// The method is called when the app is activated in the background by another application
        /// </summary>
        /// <param name="args">Details about the extended execution including the reason associated with the request</param>
        protected override void OnBackgroundActivated(BackgroundActivatedEventArgs args)
        {
            // The base call runs for every background activation. The check below then limits
            // handling to app service connections whose caller has this package's own family name.
            // Other triggers and other callers get no stored deferral and no connection.
            base.OnBackgroundActivated(args);

            // Only take action if we are triggered by the service
            if (args.TaskInstance.TriggerDetails is AppServiceTriggerDetails appService &&
                appService.CallerPackageFamilyName == Package.Current.Id.FamilyName)
            {
                // Save the deferral so we can complete it when the service is done
                ConsoleLinker.Instance.AppServiceDeferral = args.TaskInstance.GetDeferral();
                //this is an asynchronous method that will get called Task.Canceled, so subscribe to it
                args.TaskInstance.Canceled += OnTaskCanceled;
                // The connection is stored and its RequestReceived is subscribed before
                // InvokeConnected is called. Listeners notified of the connection therefore find
                // ConsoleLinker.Connection already set and incoming requests already routed to
                // MessageReceived.
                ConsoleLinker.Instance.Connection = appService.AppServiceConnection;
                ConsoleLinker.Instance.Connection.RequestReceived += ConsoleLinker.Instance.MessageReceived; //full trust process calling msi_packaged process
                ConsoleLinker.Instance.InvokeConnected(this, args.TaskInstance.TriggerDetails as AppServiceTriggerDetails);
            }
        }

        //called from full trust process, this is in the foreground for most cases, but could happen in the background
        private void OnTaskCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            // Completing the stored deferral releases the background task. The null-conditional
            // call makes a cancellation with no stored deferral harmless. The deferral and
            // connection are cleared before InvokeDisconnected, so listeners see ConsoleLinker
            // with no connection.
            ConsoleLinker.Instance.AppServiceDeferral?.Complete();
            ConsoleLinker.Instance.AppServiceDeferral = null;
            ConsoleLinker.Instance.Connection = null;
            ConsoleLinker.Instance.InvokeDisconnected(this);
        }

        /// <summary>
        /// Nothing is restored on resume. Foreground state is tracked by App_LeavingBackground
        /// instead.
        /// </summary>
        private void App_Resuming(object sender, object e)
        {

        }

        /// <summary>
        /// Runs on the thread pool so the constructor does not block on storage calls. Documents
        /// gets Matrix with Profiles and Exports subfolders, and Pictures, Videos and Music each
        /// get Matrix with a Profiles subfolder. OpenIfExists makes every call repeatable, so later
        /// launches reuse the existing folders rather than failing or creating renamed copies. The
        /// task is not awaited, so exceptions inside it reach no caller.
        /// </summary>
        void InitMatrixFolder()
        {
            Task.Run(async () =>
            {
                Windows.Storage.StorageFolder storageFolder = await Windows.Storage
                .StorageFolder.GetFolderFromPathAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                // Path.Combine with a single segment returns it unchanged, so the folder name is
                // just Matrix, as in the other libraries.
                StorageFolder assetsFolder = await storageFolder.CreateFolderAsync(
                Path.Combine("Matrix"), CreationCollisionOption.OpenIfExists);

                StorageFolder profilesFolder = await assetsFolder.CreateFolderAsync("Profiles", CreationCollisionOption.OpenIfExists);
                await assetsFolder.CreateFolderAsync("Exports", CreationCollisionOption.OpenIfExists);


                // storageFolderDocuments, assetsFolder and profilesFolder are reused for each
                // library. Each block takes the library path from Environment.GetFolderPath and
                // repeats the Matrix and Profiles creation.
                StorageFolder storageFolderDocuments = await Windows.Storage
                .StorageFolder.GetFolderFromPathAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
                assetsFolder = await storageFolderDocuments.CreateFolderAsync(
                    "Matrix", CreationCollisionOption.OpenIfExists);
                profilesFolder = await assetsFolder.CreateFolderAsync("Profiles", CreationCollisionOption.OpenIfExists);

                storageFolderDocuments = await Windows.Storage
                .StorageFolder.GetFolderFromPathAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos));
                assetsFolder = await storageFolderDocuments.CreateFolderAsync(
                    "Matrix", CreationCollisionOption.OpenIfExists);
                profilesFolder = await assetsFolder.CreateFolderAsync("Profiles", CreationCollisionOption.OpenIfExists);

                storageFolderDocuments = await Windows.Storage
                .StorageFolder.GetFolderFromPathAsync(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic));
                assetsFolder = await storageFolderDocuments.CreateFolderAsync(
                    "Matrix", CreationCollisionOption.OpenIfExists);
                profilesFolder = await assetsFolder.CreateFolderAsync("Profiles", CreationCollisionOption.OpenIfExists);

            });
        }

        /// <summary>
        /// Invoked when the application is activated.
        /// </summary>
        /// <param name="e">Activation event data.</param>
        protected override async void OnActivated(IActivatedEventArgs e)
        {
            // Waits for ConsoleLinker before any UI is built. Because the method is async void,
            // the system gets control back at the await. The continuation resumes on the UI
            // thread's context, which defaulAppLoad needs for Window.Current and CoreInputView.
            await ConsoleLinker.Instance.AwaitConnection();
            defaulAppLoad(e);
        }


        /// <summary>
        /// Invoked when the application is launched normally by the end user.  Other entry points
        /// will be used such as when the application is launched to open a specific file.
        /// </summary>
        /// <param name="e">Details about the launch request and process.</param>
        protected async override void OnLaunched(LaunchActivatedEventArgs e)
        {

            // Takes the same path as OnActivated, so normal launches and other activations share
            // the wait and defaulAppLoad.
            await ConsoleLinker.Instance.AwaitConnection();
            defaulAppLoad(e);
        }

        /// <summary>
        /// The one-time setup runs only when the window has no Frame yet, so a later activation
        /// reuses the existing Frame, the Forms initialization and the service registrations.
        /// Everything after that block runs on every call: window sizing, the MessagingCenter
        /// subscriptions, the keyboard hook, navigation and window activation.
        /// </summary>
        void defaulAppLoad(IActivatedEventArgs e)
        {
            if (Window.Current.Content is not Frame rootFrame)
            {
                rootFrame = new Frame();
                rootFrame.NavigationFailed += OnNavigationFailed;
                // This list is passed to Forms.Init so renderers in these assemblies are
                // registered. Each entry uses a type only to reach its assembly, so several
                // entries may name the same assembly.
                List<Assembly> assembliesToInclude = new List<Assembly>();

                // The popup plugin is initialized before Forms.Init, and its own extra assemblies
                // are added first.
                Rg.Plugins.Popup.Popup.Init();
                var extraAssemblies = Popup.GetExtraAssemblies();
                assembliesToInclude.AddRange(extraAssemblies);

                assembliesToInclude.Add(typeof(ItemViewConverter).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfPopupLayoutRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfListViewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfPickerRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfNumericUpDownRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfRadioButtonRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfBorderRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfNavigationDrawerRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfRadialMenuRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfBadgeViewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfPdfDocumentViewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfRangeSliderRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfComboBoxRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfBorderRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(SfTabViewRenderer).GetTypeInfo().Assembly);

                assembliesToInclude.Add(typeof(Helpers.TranslateExtension).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(CameraPreviewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(CustomListViewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(DBrowserRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(DCollectionViewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(DDocsRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(DOverButtonRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(DPathLayoutRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(DPredictionRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(DynamicAnimationsRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(GridEditorViewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(KeySelectorRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(MatrixPopupRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(MouseOverContentViewRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(MouseOverLayoutRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(PdfReaderRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(PhotoRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(PhotoSlideRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(ReactiveLayoutRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(ShapeContainerRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(TimingClass).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.CustomGrid.SelectionControls.CentralAreaRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.CustomGrid.SelectionControls.HandleRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.CustomGrid.SelectionControls.SelectionBorderRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(CustomGridRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.IControls.Email.EmailReaderRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.IControls.Multimedia.AudioPlayerRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.IControls.Multimedia.MediaPlayerRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.IControls.Multimedia.VideoPlayerRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.IControls.BrowserSearchAreaRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(Matrix.UWP.Renderers.PlayerCustomGrid.PlayerCustomGridRenderer).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(CachedImage).GetTypeInfo().Assembly);
                assembliesToInclude.Add(typeof(CachedImageRenderer).GetTypeInfo().Assembly);
                
                // SetFlags has to run before Forms.Init, which is why it comes first.
                Xamarin.Forms.Forms.SetFlags("Shell_UWP_Experimental");
                // Init takes the activation args and the assembly list. The DependencyService
                // registrations that follow come after it and before any page is navigated to.
                Xamarin.Forms.Forms.Init(e, assembliesToInclude);
                // Each registration either maps a shared interface to a UWP type, such as
                // ITextToSpeech to Speak_UWP, or registers a concrete type by itself.
                // DependencyService.Get then returns an instance of the registered type, one
                // shared instance per type by default.
                DependencyService.Register<ITextToSpeech, Matrix.UWP.Speak_UWP>();
                DependencyService.Register<IMediaPlayer, UWPMediaPlayer>();
                DependencyService.Register<Matrix.Shared.Interfaces.Services.Utility.IImageService, Services.ImageService>();
                DependencyService.Register<Matrix.UWP.Alarm_UWP>();
                DependencyService.Register<Matrix.UWP.Renderers.DDocsRenderer>();
                DependencyService.Register<ItextInjector, TextInjector>();
                DependencyService.Register<ViewModelBase>();
                DependencyService.Register<GridViewModel>();
                DependencyService.Register<UserViewModel>();
                DependencyService.Register<ContentsViewModel>();
                DependencyService.Register<ImageManagementViewModel>();
                DependencyService.Register<PluginManagementViewModel>();
                DependencyService.Register<LeftPanelViewModel>();
                DependencyService.Register<TextImageViewModel>();
                DependencyService.Register<Matrix.Shared.Plugins.Jump.JumpPluginConfigurationViewModel>();
                DependencyService.Register<IPredictionEngine, Matrix.UWP.PredictionEngine_UWP>();
                // SetAgainUWPInForeground resolves IPageManager through this registration.
                DependencyService.Register<IPageManager, PageManager>();
                DependencyService.Register<IFolderManager, FolderManager>();
                DependencyService.Register<ISetManager, SetManager>();
                DependencyService.Register<IFolderPicker, FolderPicker>();
                DependencyService.Register<IMatrixUpdater, UWPMatrixUpdater>();
                DependencyService.Register<Matrix.EmailsManager>();
                DependencyService.Register<Matrix.Shared.Plugins.PluginBase>();
                DependencyService.Register<Matrix.View.Controls.IControls.IControlsHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.Contacts.ContactsHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreview>();
                DependencyService.Register<Matrix.View.Controls.IControls.Contacts.ContactPreview.ContactPreviewViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditor>();
                DependencyService.Register<Matrix.View.Controls.IControls.Contacts.ContactEditor.ContactEditorViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Internet.InternetHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreview>();
                DependencyService.Register<Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview.FavoriteWebsitePreviewViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Internet.DBrowser.DBrowser>();
                DependencyService.Register<Matrix.View.Controls.IControls.Internet.DBrowser.DBrowserViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DEmail.EmailsHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreview>();
                DependencyService.Register<Matrix.View.Controls.IControls.DEmail.EmailPreview.EmailPreviewViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReader>();
                DependencyService.Register<Matrix.View.Controls.IControls.DEmail.EmailReader.EmailReaderViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DEmail.EmailWriter.EmailWriter>();
                DependencyService.Register<Matrix.View.Controls.IControls.DEmail.EmailWriter.EmailWriterViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Audios.AudiosHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreview>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreviewViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayer>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayerViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Photos.PhotosHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.Photos.Photo.Photo>();
                DependencyService.Register<Matrix.View.Controls.IControls.Photos.Photo.PhotoViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Videos.VideosHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreview>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreviewViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer.VideoPlayer>();
                DependencyService.Register<Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer.VideoPlayerViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DPdfReader.PdfHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreview>();
                DependencyService.Register<Matrix.View.Controls.IControls.DPdfReader.PdfPreview.PdfPreviewViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DPdfReader.PdfReader.PdfReader>();
                DependencyService.Register<Matrix.View.Controls.IControls.DPdfReader.PdfReader.PdfReaderViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DDocs.TextDocumentsHelper>();
                DependencyService.Register<Matrix.View.Controls.IControls.DDocs.DDocs>();
                DependencyService.Register<Matrix.View.Controls.IControls.DDocs.DDocsViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreview>();
                DependencyService.Register<Matrix.View.Controls.IControls.DDocs.TextDocumentPreview.TextDocumentPreviewViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchArea>();
                DependencyService.Register<Matrix.View.Controls.IControls.Internet.BrowserSearchArea.BrowserSearchAreaViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DPrediction.DPrediction>();
                DependencyService.Register<Matrix.View.Controls.IControls.DPrediction.DPredictionViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.PredictionCell.PredictionCell>();
                DependencyService.Register<Matrix.View.Controls.IControls.PredictionCell.PredictionCellViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DCamera.DCamera>();
                DependencyService.Register<Matrix.View.Controls.IControls.DCamera.DCameraViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.PhotoSlide.PhotoSlide>();
                DependencyService.Register<Matrix.View.Controls.IControls.PhotoSlide.PhotoSlideViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DClock.DClock>();
                DependencyService.Register<Matrix.View.Controls.IControls.DClock.DClockViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DDate.DDate>();
                DependencyService.Register<Matrix.View.Controls.IControls.DDate.DDateViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.DMonitor.DMonitor>();
                DependencyService.Register<Matrix.View.Controls.IControls.DMonitor.DMonitorViewModel>();
                DependencyService.Register<Matrix.View.Controls.IControls.TextImage.TextImage>();

                // Initialize CachedImageRenderer
                CachedImageRenderer.Init();

                // PreviousExecutionState is read and discarded, so no state is restored after a
                // previous termination.
                _ = e.PreviousExecutionState;
                // Place the frame in the current Window
                Window.Current.Content = rootFrame;
            }

            // Recomputed on every call, from the display the current view is on.
            SetMaximizedUWPSize();
            // Each start handler unsubscribes its own start message and subscribes the matching
            // stop message, and each stop handler does the reverse. Start and stop messages are
            // therefore only acted on alternately.
            MessagingCenter.Subscribe<AppViewModel>(this,
                        "StartListeningForKeyDown",
                        sender => { StartListeningForKeyDown(); });

            MessagingCenter.Subscribe<AppViewModel>(this,
                        "StartListeningForKeyUp",
                        sender => { StartListeningForKeyUp(); });

            //Prevents the on-screen keyboard from displaying while in player mode
            CoreInputView inputView = Windows.UI.ViewManagement.Core.CoreInputView.GetForCurrentView();
            // The handler stays attached. BlockOnScreenKeyboard checks player mode each time the
            // keyboard is about to show.
            inputView.PrimaryViewShowing += BlockOnScreenKeyboard;

            // A normal launch navigates only when it is not a prelaunch and the frame has no page
            // yet, and it passes the launch arguments to MainPage. A prelaunch leaves the frame
            // empty, so the next real launch navigates. Activation kinds other than these two
            // navigate nowhere here.
            if (e is LaunchActivatedEventArgs launchActivatedEventArgs)
            {
                if (!launchActivatedEventArgs.PrelaunchActivated)
                {
                    if (rootFrame.Content == null)
                    {
                        rootFrame.Navigate
                            (
                            typeof(MainPage),
                            launchActivatedEventArgs.Arguments
                            );
                    }
                }
            }
            else if (e is StartupTaskActivatedEventArgs startupTaskActivatedEventArgs)
            {
                // A startup task activation passes its TaskId to MainPage. Unlike the launch
                // branch, this does not check rootFrame.Content, so it navigates even when a page
                // is already shown.
                rootFrame.Navigate
                    (
                    typeof(MainPage),
                    startupTaskActivatedEventArgs.TaskId
                    );
            }

            // Ensure the current window is active
            Window.Current.Activate();
        }

        /// <summary>
        /// Builds a ToastGeneric toast with two text lines, title first. SecurityElement.Escape
        /// replaces XML special characters, so a title such as "A &amp; B" becomes "A &amp;amp; B"
        /// and LoadXml can still parse the string.
        /// </summary>
        public static void ShowToastNotification(string title, string message)
        {
            string toastXmlString = @"
                    <toast>
                        <visual>
                            <binding template='ToastGeneric'>
                                <text>" + System.Security.SecurityElement.Escape(title) + @"</text>
                                <text>" + System.Security.SecurityElement.Escape(message) + @"</text>
                            </binding>
                        </visual>
                    </toast>";

            var toastXml = new Windows.Data.Xml.Dom.XmlDocument();
            toastXml.LoadXml(toastXmlString);

            // A new notifier is created on each call, and the toast is shown at once.
            var toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }

        /// <summary>
        /// Static handler checked each time the on-screen keyboard is about to show. In player mode
        /// it cancels the showing and also hides the view in case it is already visible. Outside
        /// player mode the keyboard shows normally.
        /// </summary>
        static void BlockOnScreenKeyboard(CoreInputView sender, CoreInputViewShowingEventArgs args)
        {

            if (Matrix.Shared.ViewModels.AppViewModel.App.IsPlayer)
            {
                args.TryCancel();
                sender.TryHide();

            }
        }


        /// <summary>
        /// Sets the launch size to the whole screen measured in view pixels, and sets a 192×48
        /// minimum window size.
        /// </summary>
        void SetMaximizedUWPSize()
        {
            var info = DisplayInformation.GetForCurrentView();
            var bounds = new Size(info.ScreenWidthInRawPixels, info.ScreenHeightInRawPixels);
            // Raw pixels are divided by RawPixelsPerViewPixel to get view pixels. Example: a
            // 3840×2160 screen at 200% scaling has a ratio of 2, giving a 1920×1080 launch size.
            // When ResolutionScale is Invalid the scale falls back to 1 and raw pixels are used
            // directly.
            var scale = info.ResolutionScale == ResolutionScale.Invalid ? 1 : info.RawPixelsPerViewPixel;
            var size = new Size(bounds.Width / scale, bounds.Height / scale);

            //Set the Minimum Size of the Window 
            ApplicationView.GetForCurrentView().SetPreferredMinSize(new Size(192, 48));

            //Iniialize the size at the time of launch of the App Window
            ApplicationView.PreferredLaunchViewSize = new Size(size.Width, size.Height);
            // Without this windowing mode the PreferredLaunchViewSize set above would not be used.
            ApplicationView.PreferredLaunchWindowingMode = ApplicationViewWindowingMode.PreferredLaunchViewSize;
        }

        /// <summary>
        /// The start message is unsubscribed first, so a repeated start message cannot raise
        /// _keyListenerCount twice before a stop. The dispatcher comes from the current thread's
        /// CoreWindow, so this has to run on the UI thread.
        /// </summary>
        void StartListeningForKeyUp()
        {
            MessagingCenter.Unsubscribe<AppViewModel>(this,
                "StartListeningForKeyUp"
                );

            var dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            // The post-increment compares the old value, so only the 0→1 transition attaches the
            // handler.
            if (_keyListenerCount++ == 0)
                dispatcher.AcceleratorKeyActivated += Dispatcher_AcceleratorKeyActivated;
            MessagingCenter.Subscribe<AppViewModel>(this,
                "StopListeningForKeyUp",
                sender =>
                {
                    StopListeningForKeyUp();
                }
                );
        }

        /// <summary>
        /// Mirrors StartListeningForKeyUp for key-down. It shares the same counter and handler, and
        /// subscribes StopListeningForKeyDown for the matching stop message.
        /// </summary>
        void StartListeningForKeyDown()
        {
            MessagingCenter.Unsubscribe<AppViewModel>(this,
                "StartListeningForKeyDown"
                );

            var dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            // If key-up listening is already on, the counter goes from 1 to 2 and the handler is
            // not attached a second time.
            if (_keyListenerCount++ == 0)
                dispatcher.AcceleratorKeyActivated += Dispatcher_AcceleratorKeyActivated;

            MessagingCenter.Subscribe<AppViewModel>(this,
                "StopListeningForKeyDown",
                sender =>
                {
                    StopListeningForKeyDown();
                }
                );
        }

        /// <summary>
        /// Both start methods share this handler, which stays attached once while key-down or
        /// key-up listening is on. It is detached when both have stopped.
        /// </summary>
        void Dispatcher_AcceleratorKeyActivated(CoreDispatcher sender, AcceleratorKeyEventArgs args)
        {

            // KeyDown and SystemKeyDown are forwarded only when WasKeyDown is false. Holding a key
            // therefore sends one KeyboardListener_KeyDownDetected message rather than one per
            // auto-repeat. KeyUp and SystemKeyUp are forwarded on KeyboardListener. Both messages
            // carry the VirtualKey name, for example "A" or "Enter", and both kinds are forwarded
            // whichever mode attached the handler.
            if ((args.EventType == CoreAcceleratorKeyEventType.KeyDown ||
                args.EventType == CoreAcceleratorKeyEventType.SystemKeyDown) && args.KeyStatus.WasKeyDown == false)
            {
                Debug.WriteLine("HandleKeyDown entered " + args.VirtualKey.ToString());
                MessagingCenter.Send<IKeyboardListener, string>(this, "KeyboardListener_KeyDownDetected", args.VirtualKey.ToString());
            }

            else if (args.EventType == CoreAcceleratorKeyEventType.KeyUp ||
                args.EventType == CoreAcceleratorKeyEventType.SystemKeyUp)
            {
                Debug.WriteLine("HandleKeyUp entered " + args.VirtualKey.ToString());
                MessagingCenter.Send<IKeyboardListener, string>(this, "KeyboardListener", args.VirtualKey.ToString());
            }
        }

        /// <summary>
        /// Invoked when Navigation to a certain page fails
        /// </summary>
        /// <param name="sender">The Frame which failed navigation</param>
        /// <param name="e">Details about the navigation failure</param>
        void OnNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // A failed navigation becomes an exception naming the page type. It is thrown on the
            // UI thread, where it can reach App_UnhandledException.
            throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
        }

        /// <summary>
        /// Invoked when application execution is being suspended.  Application state is saved
        /// without knowing whether the application will be terminated or resumed with the contents
        /// of memory still intact.
        /// </summary>
        /// <param name="sender">The source of the suspend request.</param>
        /// <param name="e">Details about the suspend request.</param>
        void OnSuspending(object sender, SuspendingEventArgs e)
        {
            // The deferral is completed straight away, so nothing is saved before suspension. Any
            // save step belongs between GetDeferral and Complete.
            var deferral = e.SuspendingOperation.GetDeferral();
            
            deferral.Complete();
        }

        /// <summary>
        /// Reverse of StartListeningForKeyUp. It drops the stop subscription and subscribes the
        /// start message again, so the next start from AppViewModel is accepted.
        /// </summary>
        void StopListeningForKeyUp()
        {
            MessagingCenter.Unsubscribe<AppViewModel>(this,
                "StopListeningForKeyUp"
                );

            MessagingCenter.Subscribe<AppViewModel>(this,
                "StartListeningForKeyUp",
                sender =>
                {
                    StartListeningForKeyUp();
                }
                );

            // The shared handler is detached only when no listening remains. If key-down listening
            // is still active, the handler stays, and key-up events still arrive through it.
            var dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            // The pre-decrement compares the new value, so only the 1→0 transition detaches the
            // handler.
            if (--_keyListenerCount == 0)
                dispatcher.AcceleratorKeyActivated -= Dispatcher_AcceleratorKeyActivated;
        }

        /// <summary>
        /// Reverse of StartListeningForKeyDown. It restores the start subscription so key-down
        /// listening can be turned on again.
        /// </summary>
        void StopListeningForKeyDown()
        {
            MessagingCenter.Unsubscribe<AppViewModel>(this,
                "StopListeningForKeyDown"
                );

            MessagingCenter.Subscribe<AppViewModel>(this,
                "StartListeningForKeyDown",
                sender =>
                {
                    StartListeningForKeyDown();
                }
                );

            var dispatcher = CoreWindow.GetForCurrentThread().Dispatcher;
            // This is the same counter as the key-up path. Detaching only at zero keeps key-up
            // listening working if it is still on.
            if (--_keyListenerCount == 0)
                dispatcher.AcceleratorKeyActivated -= Dispatcher_AcceleratorKeyActivated;
        }
    }
}
