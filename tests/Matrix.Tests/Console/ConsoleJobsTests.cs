using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.PcControl;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using Matrix.View;
using Xamarin.Forms;
using Xunit;

namespace Matrix.Tests
{
    /// <summary>
    /// The app with its console running, as the head starts it: the console of
    /// tests/EyeTrackingConsole.Tests, whose tracker is started behind the tracker-code check. The
    /// shell stand-in is on its PATH, and its browser (BROWSER) and the files it runs are a script
    /// that logs what it is given.
    /// </summary>
    public sealed class AppWithConsole : IAsyncLifetime
    {
        static readonly string Console = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../EyeTrackingConsole.Tests/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48/EyeTrackingConsole.Tests.exe"));
        public readonly string Recorder = NewRecorder();
        public App App;
        System.Net.Sockets.TcpListener head;
        string path;

        public async Task InitializeAsync()
        {
            App = await HeadTests.SharedApp.Value;
            Application.Current = App;
            Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", HeadTests.FreePort());
            Environment.SetEnvironmentVariable("MATRIX_FULLTRUST_PROCESS", Console);
            Environment.SetEnvironmentVariable("BROWSER", Recorder);
            // A machine where the Mill Mouse program has never run: no settings of it in the user's configuration.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory().FullName);
            path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/explorer")) + ":" + path);
            head = MatrixHost.Program.StartHead();
            await ConsoleConnected();
            var state = App.Container.Resolve<ICurrentStateService>();
            // A user as the app makes one, with a profile folder (where the browser data of the user is kept when another signs in).
            UtilityMethods.CreateProfileFolder("console-jobs");
            await LeavesTheAppAsFound.Run(() => state.SetCurrentUser(new User { ID = "console-jobs" }));
            // Signed in once the app's user change has ended (its loading popup gone, the browser data moved).
            for (int i = 0; (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.OfType<Matrix.View.Popup.WaitingPopups.LoadingPopup>().Any() || !AppViewModel.App.ChangeUserBrowserDataTask.IsCompleted) && i < 100; i++)
                await Task.Delay(100);
        }

        static async Task ConsoleConnected()
        {
            // A console that found no display (Xvfb resetting between clients) has ended: it is started again. One still starting is
            // waited for (a second console would take the connection the first made).
            for (int i = 0; i < 3 && !await Connected(); i++)
                if (!ConsoleProcesses().Any())
                {
                    await Windows.ApplicationModel.FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
                }
            Assert.True(await Connected(), "the console did not connect");
        }

        /// <summary>
        /// The console started again, its tracker running: the app stops the tracker when a user is chosen, and could start it
        /// again only with an accepted code.
        /// </summary>
        public static async Task ConsoleStartedAgain()
        {
            await ConsoleEnded();
            await Windows.ApplicationModel.FullTrustProcessLauncher.LaunchFullTrustProcessForCurrentAppAsync();
            await ConsoleConnected();
        }

        static async Task ConsoleEnded()
        {
            foreach (var process in ConsoleProcesses())
                process.Kill();
            for (int i = 0; ConsoleLinker.Instance.Connection != null && i < 100; i++) await Task.Delay(100);
        }

        /// <summary>A script that logs what it is given, a line a run, in its path with ".log" added.</summary>
        internal static string NewRecorder()
        {
            var recorder = Path.Combine(Directory.CreateTempSubdirectory().FullName, "record.sh");
            File.WriteAllText(recorder, "#!/bin/sh\necho \"$@\" >> \"$0.log\"\n");
            File.SetUnixFileMode(recorder, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            return recorder;
        }

        static async Task<bool> Connected()
        {
            for (int i = 0; ConsoleLinker.Instance.Connection == null && i < 150; i++) await Task.Delay(100);
            return ConsoleLinker.Instance.Connection != null;
        }

        public async Task DisposeAsync()
        {
            // The user changes in the app of these tests (another test may have created an application since).
            await LeavesTheAppAsFound.Run(() =>
            {
                AppViewModel.App.IsPlayer = false;
                Application.Current = App;
                return App.Container.Resolve<ICurrentStateService>().SetCurrentUser(null);
            });
            head.Stop();
            foreach (var name in new[] { "MATRIX_APPSERVICE_PORT", "MATRIX_FULLTRUST_PROCESS", "BROWSER", "XDG_CONFIG_HOME" })
                Environment.SetEnvironmentVariable(name, null);
            Environment.SetEnvironmentVariable("PATH", path);
            await ConsoleEnded();
        }

        static IEnumerable<Process> ConsoleProcesses() =>
            Process.GetProcesses().Where(p => File.Exists($"/proc/{p.Id}/cmdline") && File.ReadAllText($"/proc/{p.Id}/cmdline").Contains(Console));
    }

    /// <summary>The app's jobs that its console does, from the app's side.</summary>
    [Collection("Process environment")]
    public class ConsoleJobsTests : IClassFixture<AppWithConsole>
    {
        readonly AppWithConsole app;
        /// <summary>Each job runs in the player (a page shown under it may have left it).</summary>
        public ConsoleJobsTests(AppWithConsole app)
        {
            this.app = app;
            AppViewModel.App.IsPlayer = true;
        }

        static Task RunPcControl(string action, string param = "", string file = "") =>
            new PcControlPlugin().RunConfig(new PcControlConfiguration { PluginWorkItemData = new PluginWorkItem { ActionValue = action }, Param = param, PersonalizedFilePath = file });

        [Fact]
        public async Task Calibration_FromItsPage_MovesEachTargetShowsTheResultsAndCloses()
        {
            await AppWithConsole.ConsoleStartedAgain();
            App.Container.Resolve<ICurrentStateService>().CurrentUserSettings.OcularParameters.TargetNumber = 5;
            var targets = new System.Collections.Generic.HashSet<Point>();
            int done = 0;

            await App.Container.Resolve<ICalibrationStarter>().StartCalibrationAsync();
            var page = Assert.IsType<CalibrationPage>(MatrixHost.Program.ShownPage(app.App));
            var target = page.FindByName<Xamarin.Forms.View>("cTarget");
            target.PropertyChanged += (sender, e) => targets.Add(new Point(target.TranslationX, target.TranslationY));
            page.FindByName<Xamarin.Forms.Shapes.Ellipse>("eCenter").PropertyChanged += (sender, e) => done += e.PropertyName == "Fill" && ((Xamarin.Forms.Shapes.Ellipse)sender).Fill == Brush.Green ? 1 : 0;
            for (int i = 0; MatrixHost.Program.ShownPage(app.App) == page && i < 1200; i++) await Task.Delay(100);

            Assert.NotSame(page, MatrixHost.Program.ShownPage(app.App));
            Assert.True(targets.Count >= 5);
            Assert.Equal(4, done);
            var results = page.MainLayout.Children.OfType<Frame>().Select(frame => ((Label)frame.Content).Text).ToList();
            Assert.Equal(5, results.Count);
            Assert.All(results, result => int.Parse(result));
        }

        [Fact]
        public async Task BrowserCellKeys_AreSentByTheConsole()
        {
            // The keys of the Browser cell "FacebookMessengerForwardMessage", as BrowserPlugin sends them.
            Assert.True(await ConsoleLinker.Instance.InjectShortcutUsingSendKeys(new[] { "{CTRL}", "{F1}" }));
        }

        [Fact]
        public async Task PcControlCells_RunAFileAndOpenAnAddress()
        {
            await RunPcControl("AWM_RunFile", "report.txt", app.Recorder);
            await RunPcControl("AWM_RunBrowser", "https://example.org/matrix");

            var log = app.Recorder + ".log";
            for (int i = 0; (!File.Exists(log) || File.ReadAllLines(log).Length < 2) && i < 100; i++) await Task.Delay(100);
            Assert.Equal(new[] { "report.txt", "https://example.org/matrix" }, File.ReadAllLines(log).OrderByDescending(line => line.EndsWith(".txt")));
        }

        [Fact]
        public async Task VolumeUpCell_ReportsTheNewLevel()
        {
            var reported = new System.Collections.Generic.List<object>();
            EventHandler<object> levelChanged = (sender, level) => reported.Add(level);
            ConsoleLinker.Instance.SystemSoundVolumePercentageChanged += levelChanged;
            try
            {
                await RunPcControl("V_IncreaseVolume");
                await RunPcControl("V_IncreaseVolume");
            }
            finally { ConsoleLinker.Instance.SystemSoundVolumePercentageChanged -= levelChanged; }

            Assert.Equal(2, reported.Count);
            Assert.Equal((int)reported[0] + 10, reported[1]);
        }

        [Fact]
        public async Task UnzipAndRun_OfAMissingArchive_TellsTheAppItFailed()
        {
            var installed = new TaskCompletionSource<object>();
            EventHandler<object> ended = (sender, result) => installed.TrySetResult(result);
            ConsoleLinker.Instance.ArasaacInstallationEvent += ended;
            try
            {
                var folder = Directory.CreateTempSubdirectory().FullName;
                await ConsoleLinker.Instance.UnzipAndRunExecutable(Path.Combine(folder, "Arasaac.zip"), Path.Combine(folder, "Arasaac", "Arasaac_Downloader.exe"), folder);
                Assert.Same(installed.Task, await Task.WhenAny(installed.Task, Task.Delay(20000)));
                Assert.Equal(false, await installed.Task);
            }
            finally { ConsoleLinker.Instance.ArasaacInstallationEvent -= ended; }
        }

        [Fact]
        public async Task ResourcesPopup_Arasaac_IsDownloaded_ItsDownloaderUnzippedAndRunByTheConsole_AndThePopupLearnsItEnded()
        {
            // The ARASAAC downloader: a program that fetches the pictograms into its folder (here it writes one) and ends.
            var downloader = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Arasaac_Downloader");
            File.WriteAllText(downloader + ".cs", "class Downloader { static void Main() { System.IO.File.WriteAllText(\"Arasaac/pictogram.txt\", \"arasaac\"); } }");
            using (var compiler = Process.Start("mcs", $"-out:{downloader}.exe {downloader}.cs")) compiler.WaitForExit();
            using var server = DownloadTests.ServeFiles(("aac-files/Resources/ArasaacDownloader.zip", DownloadTests.Pack(("Arasaac/Arasaac_Downloader.exe", File.ReadAllBytes(downloader + ".exe")))));
            try
            {
                var popup = await DownloadTests.Download(new string[0], "ARASAAC Downloader");

                var model = (Shared.ViewModels.Views.ResourcesToDownloadViewModel)popup.BindingContext;
                for (int i = 0; i < 300 && model.InstallingAssetsCount < 2; i++)
                    await Task.Delay(100);
                Assert.Equal(2, model.InstallingAssetsCount);
                Assert.Equal("arasaac", File.ReadAllText(Path.Combine(AppViewModel.Folder, "Arasaac", "pictogram.txt")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MATRIX_FILE_SERVER", null);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
            }
        }

        [Fact]
        public async Task TurningTheAIOn_DoesNotHoldTheConnection()
        {
            var settings = App.Container.Resolve<ICurrentStateService>().CurrentUserSettings;
            settings.MatrixAIIsActive = true;
            try
            {
                // The AI's start asks the console for the Ollama server; a later message is answered, the server's reply key too.
                var later = ConsoleLinker.Instance.StartOllamaServer();
                Assert.Same(later, await Task.WhenAny(later, Task.Delay(20000)));
                Assert.True(await later);
            }
            finally { settings.MatrixAIIsActive = false; }
        }
    }
}
