// Stand-in for Xamarin.Essentials: opens the page with the UWP launcher, as the library does on UWP.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum BrowserLaunchMode { SystemPreferred, External }

    public static class Browser
    {
        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode) => OpenAsync(new Uri(uri), launchMode);

        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode) => Windows.System.Launcher.LaunchUriAsync(uri, new Windows.System.LauncherOptions()).AsTask();
    }
}
