using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Models;
using Matrix.Shared.Models.PredictionDbTables;
using Matrix.View.Controls.IControls.PredictionCell;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests
{
    /// <summary>These tests change the process (environment, current application): they run alone.</summary>
    [CollectionDefinition("Process environment", DisableParallelization = true)]
    public class ProcessEnvironment { }

    /// <summary>The app as the example host starts it on a data folder, and the head's services it registers.</summary>
    [Collection("Process environment")]
    public class HeadTests
    {
        /// <summary>
        /// The app of this test process, started once as the example host starts it (one app a process, as under UWP).
        /// </summary>
        internal static readonly Lazy<Task<Matrix.App>> SharedApp = new Lazy<Task<Matrix.App>>(() => Task.Run(async () =>
        {
            // A new user of this machine: a home with none of the user's folders yet (dotnet keeps its packages where they are).
            Environment.SetEnvironmentVariable("NUGET_PACKAGES", Environment.GetEnvironmentVariable("NUGET_PACKAGES") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".nuget", "packages"));
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory().FullName);
            MatrixHost.Program.UseUserFolders();
            Matrix.App app = null;
            await MatrixHost.Program.OnMainThread(() =>
            {
                // The head's App, its App Service listener on a free port and let go (no console connects to this app).
                Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", FreePort());
                MatrixHost.Program.StartHead().Stop();
                Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", null);
                Forms.Init(null, new[] { typeof(Matrix.UWP.Speak_UWP).Assembly });
                MatrixHost.Program.RegisterHeadServices();
                app = new Matrix.App(MatrixHost.Program.UseDataFolder(Directory.CreateTempSubdirectory().FullName));
            });
            for (int i = 0; app.MainPage == null && i < 300; i++) await Task.Delay(100);
            await MatrixHost.Program.OnMainThread(MatrixHost.Program.SizeWindow);
            StartedAsFirstInstallation = Matrix.Shared.ViewModels.AppViewModel.App.FirstInstallation;
            return app;
        }));

        /// <summary>Whether the shared app, started on an empty folder, took its start for a first installation.</summary>
        internal static bool StartedAsFirstInstallation;

        /// <summary>
        /// A loopback port no other process listens on, for the App Service listener of the app a test starts: below the
        /// ephemeral range (32768 and up), whose ports the system also hands to outgoing connections while the listener starts.
        /// </summary>
        internal static string FreePort()
        {
            while (true)
            {
                var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, Random.Shared.Next(20000, 32768));
                try { free.Start(); }
                catch (System.Net.Sockets.SocketException) { continue; }
                var port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString();
                free.Stop();
                return port;
            }
        }

        /// <summary>The page the example host prints when it starts the app on the folder.</summary>
        internal static string HostShows(string folder)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "MatrixHost.dll")}\" \"{folder}\"") { RedirectStandardOutput = true };
            start.Environment["MATRIX_APPSERVICE_PORT"] = FreePort();
            using var host = Process.Start(start);
            var line = host.StandardOutput.ReadLineAsync();
            var page = line.Wait(60000) ? line.Result : null;
            host.Kill();
            return page;
        }

        [Fact]
        public async Task Launcher_StartsTheAppOnThePackageFolder()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var explorer = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/explorer"));
            var appFolder = Environment.GetEnvironmentVariable("UWP_LOCALFOLDER");
            Environment.SetEnvironmentVariable("UWP_LOCALFOLDER", folder);
            Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", FreePort());
            try
            {
                Assert.Equal("", LauncherTests.RunLauncher(explorer + ":" + Environment.GetEnvironmentVariable("PATH")));
                var versionFile = Path.Combine(folder, "version.dat");
                for (int i = 0; !File.Exists(versionFile) && i < 3000; i++) await Task.Delay(100);
                Assert.True(File.Exists(versionFile));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UWP_LOCALFOLDER", appFolder);
                Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", null);
                // The host keeps running: end the processes started on this folder (dotnet run and the host).
                foreach (var process in Process.GetProcesses().Where(p => File.Exists($"/proc/{p.Id}/cmdline") && File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(folder)))
                    process.Kill();
            }
        }

        [Fact]
        public void App_OnEmptyFolder_MigratesWritesVersionAndSignsIn_AndAgain()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var version = typeof(Matrix.UWP.Speak_UWP).Assembly.GetName().Version.ToString();

            Assert.Equal("AuthenticationPage", HostShows(folder));
            Assert.True(File.Exists(Path.Combine(folder, "Matrix.db")));
            Assert.Equal(version, File.ReadAllText(Path.Combine(folder, "version.dat")));
            Assert.Equal("AuthenticationPage", HostShows(folder));
        }

        [Fact]
        public async Task Console_StartedByTheHead_ConnectsToTheApp_AndIsLetGoWhenItEnds()
        {
            await SharedApp.Value;
            var console = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../009_EyeTrackingConsole/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48/EyeTrackingConsole.exe"));
            Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", FreePort());
            Environment.SetEnvironmentVariable("MATRIX_FULLTRUST_PROCESS", console);
            var linker = Matrix.Shared.Utility.ConsoleLinker.Instance;
            var connected = new TaskCompletionSource<string>();
            linker.AppServiceConnected += (sender, details) => connected.TrySetResult(details.Name);
            var listener = MatrixHost.Program.StartHead();
            try
            {
                // Xvfb refuses clients while it resets after its last one has left: a console that found no display is started again.
                for (int i = 0; i < 3 && await Task.WhenAny(connected.Task, Task.Delay(15000)) != connected.Task; i++)
                    await Windows.ApplicationModel.FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
                Assert.Equal("EyeTrackingConsole", await connected.Task.WaitAsync(TimeSpan.FromSeconds(15)));
                Assert.NotNull(linker.Connection);
            }
            finally
            {
                listener.Stop();
                Environment.SetEnvironmentVariable("MATRIX_FULLTRUST_PROCESS", null);
                Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", null);
                foreach (var process in Process.GetProcesses().Where(p => File.Exists($"/proc/{p.Id}/cmdline") && File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(console)))
                    process.Kill();
            }
            // The console's end closes the connection: the head lets it go.
            for (int i = 0; linker.Connection != null && i < 100; i++) await Task.Delay(100);
            Assert.Null(linker.Connection);
        }

        [Fact]
        public async Task Speech_OfAPhrase_PlaysAudioToItsEnd()
        {
            await SharedApp.Value;
            var speech = new Matrix.UWP.Speak_UWP();
            var ended = new TaskCompletionSource<bool>();
            speech.CurrentPhraseEndReached += () => ended.TrySetResult(true);

            var started = DateTime.Now;
            await speech.RequestSystemTTSPlayAsync("hello world, this is Matrix speaking");

            Assert.Same(ended.Task, await Task.WhenAny(ended.Task, Task.Delay(20000)));
            Assert.True(DateTime.Now - started > TimeSpan.FromSeconds(1));
        }

        [Fact]
        public async Task Prediction_OfATypedPrefix_FillsThePlayerCellsWithCompletions()
        {
            await SharedApp.Value;
            var state = Matrix.App.Container.Resolve<Matrix.Shared.Interfaces.Services.ICurrentStateService>();
            var user = new User { ID = "speller" };
            var db = Path.Combine(Matrix.Shared.ViewModels.AppViewModel.Folder, "Profiles", user.ID, "Dictionary_ENU.db");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            using (var words = new PredictionDbContext(db))
            {
                words.Database.EnsureCreated();
                words.HWords.AddRange(new HTable { Word = "help", UseStats = 9 }, new HTable { Word = "hello", UseStats = 3 });
                words.SaveChanges();
            }
            await state.SetCurrentUser(user);
            state.CurrentUserSettings.UserPredictionLanguage = Matrix.Shared.Enums.Language.English;
            // As the player starts: its service, then its prediction cells.
            Matrix.Shared.ViewModels.AppViewModel.App.PlayerService = Matrix.App.Container.Resolve<Matrix.Shared.Interfaces.Services.IPlayerService>();
            var cells = Enumerable.Range(0, 3).Select(i => new PredictionCellViewModel { CurrentValue = new PredictionCellConf() }).ToList();
            var engine = new Matrix.UWP.PredictionEngine_UWP { PredictionCellsVMInPlayer = cells };
            for (int i = 0; engine.TextPredictionDbContext == null && i < 100; i++) await Task.Delay(100);

            await engine.AutoCompleteOnValueChangedAsync(engine.GetWordsList("I need hel"), false);

            Assert.Equal(new[] { "\"hel\"", "help", "hello" }, engine.CurrentNextWordList);
            Assert.Equal(engine.CurrentNextWordList, cells.Select(cell => cell.WordToDisplay));
            Matrix.Shared.ViewModels.AppViewModel.App.PlayerService.ResetPlayerService();
            await state.SetCurrentUser(null);
        }

        [Fact]
        public async Task ImageService_ResizesToFitAndConvertsBmpToJpeg()
        {
            var images = new Matrix.UWP.Services.ImageService();
            using var bitmap = new SKBitmap(40, 20);
            bitmap.Erase(SKColors.Red);
            var source = new MemoryStream();
            using (var image = SKImage.FromBitmap(bitmap)) image.Encode(SKEncodedImageFormat.Png, 100).SaveTo(source);

            var (bytes, name) = await images.ConvertIfNeededToJpegAsync(source.ToArray(), "photo.bmp");

            Assert.Equal(new System.Drawing.Size(100, 50), images.AspectFitSize(40, 20, 100, 100));
            Assert.Equal("photo.jpg", name);
            Assert.Equal(SKEncodedImageFormat.Jpeg, SKCodec.Create(new MemoryStream(bytes)).EncodedFormat);
        }
    }
}
