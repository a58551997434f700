// Stand-in for WinUI's WebView2 (Microsoft.UI.Xaml.Controls, Microsoft.Web.WebView2.Core): navigation, history and its
// events without a web engine; a script runs nowhere and answers "null", as WebView2 does for a script without a result.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace Microsoft.Web.WebView2.Core
{
    public sealed class CoreWebView2Settings
    {
        public bool IsScriptEnabled { get; set; } = true;
        public bool IsWebMessageEnabled { get; set; } = true;
        public string UserAgent { get; set; } = "Mozilla/5.0 (Windows NT 10.0; Win64; x64) Edg/120.0";
    }

    public sealed class CoreWebView2NavigationStartingEventArgs
    {
        internal CoreWebView2NavigationStartingEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public bool Cancel { get; set; }
    }

    public sealed class CoreWebView2NavigationCompletedEventArgs
    {
        /// <summary>
        /// Always true: a navigation here never fails, even to a host that cannot be reached,
        /// whereas WebView2 sets IsSuccess to false when a page does not load.
        /// </summary>
        public bool IsSuccess { get; internal set; } = true;
    }

    public sealed class CoreWebView2NewWindowRequestedEventArgs
    {
        internal CoreWebView2NewWindowRequestedEventArgs(string uri) { Uri = uri; }
        public string Uri { get; }
        public bool Handled { get; set; }
    }

    public sealed class CoreWebView2WebMessageReceivedEventArgs
    {
        internal CoreWebView2WebMessageReceivedEventArgs(string source, string message) { Source = source; WebMessageAsJson = message; }
        public string Source { get; }
        public string WebMessageAsJson { get; }
        public string TryGetWebMessageAsString() => WebMessageAsJson;
    }

    /// <summary>The browser core: navigation raises starting (which may cancel it) and completed; pages are not loaded.</summary>
    public sealed class CoreWebView2
    {
        readonly Microsoft.UI.Xaml.Controls.WebView2 view;

        internal CoreWebView2(Microsoft.UI.Xaml.Controls.WebView2 view) { this.view = view; }

        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        /// <summary>
        /// The host name of the address stands in for the title, whereas WebView2 gives the page's
        /// own title.
        /// </summary>
        public string DocumentTitle => view.Source?.Host ?? "";
        public string Source => view.Source?.AbsoluteUri;

        public event TypedEventHandler<CoreWebView2, CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event TypedEventHandler<CoreWebView2, CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        /// <summary>
        /// Nothing in this stub raises NewWindowRequested or WebMessageReceived, whereas in
        /// WebView2 they come from a page opening a window or posting a message.
        /// </summary>
        public event TypedEventHandler<CoreWebView2, CoreWebView2NewWindowRequestedEventArgs> NewWindowRequested;
        public event TypedEventHandler<CoreWebView2, CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public void Navigate(string uri) => view.Navigate(new Uri(uri), true);
        /// <summary>
        /// Does nothing, so a navigation already asked for still completes, whereas WebView2 stops
        /// a navigation in progress.
        /// </summary>
        public void Stop() { }
        public IAsyncOperation<string> ExecuteScriptAsync(string javaScript) => Task.FromResult("null").AsAsyncOperation();

        internal bool Starting(CoreWebView2NavigationStartingEventArgs args)
        {
            NavigationStarting?.Invoke(this, args);
            return !args.Cancel;
        }

        internal void Completed() => NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
    }
}

namespace Microsoft.UI.Xaml.Controls
{
    public sealed class WebView2 : Control
    {
        public static DependencyProperty SourceProperty { get; } = DependencyProperty.Register(nameof(Source), typeof(Uri), typeof(WebView2), null);

        readonly List<Uri> history = new List<Uri>();
        int current = -1;

        public CoreWebView2 CoreWebView2 { get; private set; }
        public bool AllowFocusWhenDisabled { get; set; }
        public bool AllowFocusOnInteraction { get; set; }
        public FocusState FocusState { get; private set; }
        public bool CanGoBack => current > 0;
        public bool CanGoForward => current < history.Count - 1;

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set { if (value != Source) Navigate(value, true); }
        }

        public event TypedEventHandler<WebView2, CoreWebView2NavigationStartingEventArgs> NavigationStarting;
        public event TypedEventHandler<WebView2, CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;
        public event TypedEventHandler<WebView2, CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        public IAsyncAction EnsureCoreWebView2Async()
        {
            CoreWebView2 = CoreWebView2 ?? new CoreWebView2(this);
            return Task.CompletedTask.AsAsyncAction();
        }

        public IAsyncOperation<string> ExecuteScriptAsync(string javascriptCode) => Task.FromResult("null").AsAsyncOperation();

        /// <summary>Shows the given page: navigation to an about:blank address, with no engine to draw the markup.</summary>
        public void NavigateToString(string htmlContent) => Navigate(new Uri("about:blank"), true);

        public void GoBack() { if (CanGoBack) Navigate(history[--current], false); }
        public void GoForward() { if (CanGoForward) Navigate(history[++current], false); }
        public void Reload() { if (Source != null) Navigate(Source, false); }
        public void Close() => CoreWebView2 = null;

        /// <summary>
        /// As the engine does, the navigation starts after the call that asks for it has returned: the core's starting event, then
        /// the control's with the same arguments; a cancel from either stops it.
        /// </summary>
        internal async void Navigate(Uri uri, bool newEntry)
        {
            await Task.Yield();
            var args = new CoreWebView2NavigationStartingEventArgs(uri.AbsoluteUri);
            var cancelled = CoreWebView2 != null && !CoreWebView2.Starting(args);
            NavigationStarting?.Invoke(this, args);
            if (cancelled || args.Cancel) return;
            if (newEntry)
            {
                history.RemoveRange(current + 1, history.Count - current - 1);
                history.Add(uri);
                current++;
            }
            SetValue(SourceProperty, uri);
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs());
            CoreWebView2?.Completed();
        }
    }
}
