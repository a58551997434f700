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
    /// registers them, creates the app on the data folder given as argument, prints the page it shows and keeps running.
    /// </summary>
    public static class Program
    {
        static void Main(string[] args)
        {
            // The runtime makes the package's LocalState before the app starts.
            var folder = Directory.CreateDirectory(args[0]).FullName;
            // A UWP app runs in its installed folder, where the head's files (its dictionaries) are.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            StartHead();
            // The head hands the platform the assemblies of its renderers.
            Forms.Init(null, new[] { typeof(Speak_UWP).Assembly });
            RegisterHeadServices();
            var app = new Matrix.App(UseDataFolder(folder));
            while (app.MainPage == null) Thread.Sleep(100);
            Console.WriteLine(ShownPage(app).GetType().Name);
            Thread.Sleep(Timeout.Infinite);
        }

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
            DependencyService.Register<ITextToSpeech, Speak_UWP>();
            DependencyService.Register<IMediaPlayer, UWPMediaPlayer>();
            DependencyService.Register<IImageService, Matrix.UWP.Services.ImageService>();
            DependencyService.Register<Alarm_UWP>();
            DependencyService.Register<Matrix.UWP.Renderers.DDocsRenderer>();
            DependencyService.Register<ItextInjector, TextInjector>();
            DependencyService.Register<IPredictionEngine, PredictionEngine_UWP>();
            DependencyService.Register<IPageManager, PageManager>();
            DependencyService.Register<IFolderManager, FolderManager>();
            DependencyService.Register<ISetManager, SetManager>();
            DependencyService.Register<IFolderPicker, FolderPicker>();
            DependencyService.Register<IMatrixUpdater, UWPMatrixUpdater>();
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
