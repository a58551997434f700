// Stand-in for the Xamarin.Forms platform (UWP head): the platform services; work for the main thread goes to the window's dispatcher, as on UWP.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.UWP
{
    public class PlatformServices : IPlatformServices
    {
        static readonly HttpClient Http = new HttpClient();
        // Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption
        static readonly double[] NamedSizes = { 14, 10, 12, 16, 22, 14, 46, 24, 20, 12 };

        static Windows.UI.Core.CoreDispatcher Dispatcher => Windows.UI.Xaml.Window.Current.Dispatcher;

        public bool IsInvokeRequired => !Dispatcher.HasThreadAccess;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.UWP;

        public void BeginInvokeOnMainThread(Action action) => OnMainThread(action);

        // As the platform does, what the action throws is thrown again on the main thread, to the application's UnhandledException.
        static Task OnMainThread(Action action) => Dispatcher.RunAsync(Windows.UI.Core.CoreDispatcherPriority.Normal, () =>
        {
            try { action(); }
            catch (Exception e) { SynchronizationContext.Current.Post(_ => ExceptionDispatchInfo.Capture(e).Throw(), null); }
        }).AsTask();

        public Ticker CreateTicker() => new TimerTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        public string GetMD5Hash(string input) => GetHash(input);

        public Color GetNamedColor(string name) => Color.Default;

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => NamedSizes[(int)size];

        /// <summary>
        /// A view's own size, as its native control measures it: a text's lines at its font size (a character half the size wide,
        /// a line 1.2 times it high), wrapped to the width given; other views have none (their size requests give it).
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var text = view is Label label ? label.Text ?? label.FormattedText?.ToString() : view is Button button ? button.Text
                : view is InputView input ? (string.IsNullOrEmpty(input.Text) ? input.Placeholder : input.Text) : null;
            if (text == null && !(view is InputView)) return new SizeRequest();
            var size = (view as IFontElement)?.FontSize ?? NamedSizes[0];
            var lines = (text ?? "").Split('\n');
            var width = lines.Max(line => line.Length) * size / 2;
            var rows = lines.Sum(line => Math.Max(1, Math.Ceiling(line.Length * size / 2 / Math.Max(size, widthConstraint))));
            return new SizeRequest(new Size(Math.Min(width, widthConstraint), rows * size * 1.2));
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync().ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new UserStore();

        public void OpenUriAction(Uri uri) => Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });

        public void QuitApplication() => Environment.Exit(0);

        // The callback runs on the main thread, as a DispatcherTimer's.
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Task.Run(async () =>
            {
                var again = true;
                do
                {
                    await Task.Delay(interval).ConfigureAwait(false);
                    await OnMainThread(() => again = callback()).ConfigureAwait(false);
                }
                while (again);
            });
        }

        // Ticks run on the main thread, one at a time: a tick comes while none waits there.
        class TimerTicker : Ticker
        {
            Timer timer;
            int waiting;

            protected override void EnableTimer() => timer = new Timer(_ =>
            {
                if (Interlocked.Exchange(ref waiting, 1) == 0)
                    OnMainThread(() => { waiting = 0; SendSignals(-1); });
            }, null, 0, 16);

            protected override void DisableTimer()
            {
                timer?.Dispose();
                timer = null;
            }
        }

        class UserStore : IIsolatedStorageFile
        {
            readonly IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

            public Task CreateDirectoryAsync(string path) => Task.Run(() => store.CreateDirectory(path));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(store.DirectoryExists(path));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(store.FileExists(path));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(store.GetLastWriteTime(path));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(store.OpenFile(path, mode, access, share));
        }
    }

    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        // The UWP system styles come from the window's resources; without a window there are none. An application asks for them as it
        // is created (it is Application.Current then): from then on the platform shows its pages, as the head's window does.
        public IResourceDictionary GetSystemResources()
        {
            if (Application.Current != null) new Platform(Application.Current);
            return new ResourceDictionary();
        }
    }
}
