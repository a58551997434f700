using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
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
            Forms.Init();
            MatrixHost.Program.RegisterHeadServices();
            var app = new Matrix.App(Directory.CreateTempSubdirectory().FullName);
            for (int i = 0; app.MainPage == null && i < 300; i++) await Task.Delay(100);
            return app;
        }));

        /// <summary>The page the example host prints when it starts the app on the folder.</summary>
        static string HostShows(string folder)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "MatrixHost.dll")}\" \"{folder}\"") { RedirectStandardOutput = true };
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
            Environment.SetEnvironmentVariable("UWP_LOCALFOLDER", folder);
            try
            {
                Assert.Equal("", LauncherTests.RunLauncher(explorer + ":" + Environment.GetEnvironmentVariable("PATH")));
                var versionFile = Path.Combine(folder, "version.dat");
                for (int i = 0; !File.Exists(versionFile) && i < 3000; i++) await Task.Delay(100);
                Assert.True(File.Exists(versionFile));
            }
            finally
            {
                Environment.SetEnvironmentVariable("UWP_LOCALFOLDER", null);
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
        public async Task Console_StartedByTheHead_ConnectsAndAnswersTheApp()
        {
            await SharedApp.Value;
            var console = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../009_EyeTrackingConsole/bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48/EyeTrackingConsole.exe"));
            var free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            Environment.SetEnvironmentVariable("MATRIX_APPSERVICE_PORT", ((System.Net.IPEndPoint)free.LocalEndpoint).Port.ToString());
            free.Stop();
            Environment.SetEnvironmentVariable("MATRIX_FULLTRUST_PROCESS", console);
            var listener = MatrixHost.Program.StartHead();
            var linker = Matrix.Shared.Utility.ConsoleLinker.Instance;
            try
            {
                Assert.True(await linker.CheckUirtPresenceAsync().WaitAsync(TimeSpan.FromSeconds(60)));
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
