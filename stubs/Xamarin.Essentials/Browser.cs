// Stand-in for Xamarin.Essentials: opens the page with this machine's handler for links.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
            return Task.CompletedTask;
        }
    }
}
