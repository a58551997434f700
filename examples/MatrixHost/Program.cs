using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.ViewModels;
using Matrix.UWP;
using Xamarin.Forms;

namespace MatrixHost
{
    /// <summary>
    /// Does what the UWP runtime does for the head before its App creates Matrix.App: creates the head's App and hands it the
    /// console's App Service connections, starts the Xamarin.Forms platform, registers the head's services as the head's App
    /// registers them, creates the app on the data folder given as argument (all on the app's main thread), prints the page it
    /// shows and keeps running.
    /// </summary>
    public static class Program
    {
        static void Main(string[] args)
        {
            // The runtime makes the package's LocalState before the app starts.
            var folder = Directory.CreateDirectory(args[0]).FullName;
            // A UWP app runs in its installed folder, where the head's files (its dictionaries) are.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            UseUserFolders();
            OnMainThread(() =>
            {
                StartHead();
                // The head hands the platform the assemblies of its renderers.
                Forms.Init(null, new[] { typeof(Speak_UWP).Assembly });
                RegisterHeadServices();
                var app = new Matrix.App(UseDataFolder(folder));
                // The first page the app sets, printed as it comes on the screen.
                void Shown(object sender, System.ComponentModel.PropertyChangedEventArgs e)
                {
                    if (app.MainPage == null) return;
                    app.PropertyChanged -= Shown;
                    SizeWindow();
                    Console.WriteLine(ShownPage(app).GetType().Name);
                }
                app.PropertyChanged += Shown;
                Shown(app, null);
            }).Wait();
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>The app takes its window's size, as the head's window gives it once sized (the screen, App.SetMaximizedUWPSize).</summary>
        public static void SizeWindow()
        {
            var bounds = Windows.UI.Xaml.Window.Current.Bounds;
            AppViewModel.App.AppSize = new Size(bounds.Width, bounds.Height);
        }

        /// <summary>
        /// Runs the work on the app's main thread, the window's dispatcher, where the UWP runtime creates the head's App and
        /// launches it; the task ends once the work has run.
        /// </summary>
        public static System.Threading.Tasks.Task OnMainThread(Action work) =>
            Windows.UI.Xaml.Window.Current.Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () => work()).AsTask();

        /// <summary>
        /// Gives the app's process the package's data folder, as the UWP runtime does: the folder is the package's LocalState
        /// (UWP_LOCALFOLDER) and the process's LocalApplicationData (XDG_DATA_HOME). Returns it, for the head's App to start
        /// Matrix.App on.
        /// </summary>
        public static string UseDataFolder(string folder)
        {
            Environment.SetEnvironmentVariable("UWP_LOCALFOLDER", folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            return Windows.Storage.ApplicationData.Current.LocalFolder.Path;
        }

        /// <summary>
        /// Gives the process the user's known folders, as Windows always has them: Documents, Pictures, Videos and Music in the
        /// user's home, made if missing (the head's App makes its Matrix folders in them as it starts).
        /// </summary>
        public static void UseUserFolders()
        {
            foreach (var folder in new[] { Environment.SpecialFolder.MyDocuments, Environment.SpecialFolder.MyPictures, Environment.SpecialFolder.MyVideos, Environment.SpecialFolder.MyMusic })
                Directory.CreateDirectory(Environment.GetFolderPath(folder, Environment.SpecialFolderOption.DoNotVerify));
        }

        /// <summary>
        /// The head's App (which starts the console, MATRIX_FULLTRUST_PROCESS), activated in the background by each console that
        /// connects (port MATRIX_APPSERVICE_PORT).
        /// </summary>
        public static System.Net.Sockets.TcpListener StartHead()
        {
            var listener = Windows.UI.Xaml.Application.ListenForAppServices();
            Activator.CreateInstance(typeof(Speak_UWP).Assembly.GetType("Matrix.UWP.App"));
            return listener;
        }

        /// <summary>
        /// The services the head (007) implements, as its App.defaulAppLoad registers them; and, as it subscribes them there, the
        /// head's App (StartHead's) starts listening to the keyboard when the app asks.
        /// </summary>
        public static void RegisterHeadServices()
        {
            DependencyService.Register<ITextToSpeech, Matrix.UWP.Speak_UWP>();
            DependencyService.Register<IMediaPlayer, UWPMediaPlayer>();
            DependencyService.Register<Matrix.Shared.Interfaces.Services.Utility.IImageService, Matrix.UWP.Services.ImageService>();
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
            keyboardListener = Windows.UI.Xaml.Application.Current;
            MessagingCenter.Subscribe<AppViewModel>(keyboardListener, "StartListeningForKeyDown", sender => HeadListens("StartListeningForKeyDown"));
            MessagingCenter.Subscribe<AppViewModel>(keyboardListener, "StartListeningForKeyUp", sender => HeadListens("StartListeningForKeyUp"));
        }

        /// <summary>The head's App that listens to the keyboard, kept here (MessagingCenter holds its subscribers weakly).</summary>
        static Windows.UI.Xaml.Application keyboardListener;

        /// <summary>The head App's own StartListeningForKeyDown/Up: its handler takes the window's keys.</summary>
        static void HeadListens(string start) =>
            keyboardListener.GetType().GetMethod(start, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(keyboardListener, null);

        /// <summary>The page on top: the current page of a navigation page, else the main page itself.</summary>
        public static Page ShownPage(Application app) => app.MainPage is NavigationPage nav ? nav.CurrentPage : app.MainPage;
    }
}
