// Stand-in for the UWP host API: the head's package (its folder, and as the package manager finds it, with no App Installer
// source, so no update information), and the launcher that opens a file with the desktop's program for it, and an address in
// the default browser (Debian's sensible-browser, which takes BROWSER).
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public enum PackageUpdateAvailability { Unknown, NoUpdates, Available, Required, Error }

    public sealed class PackageUpdateAvailabilityResult
    {
        internal PackageUpdateAvailabilityResult(PackageUpdateAvailability availability) { Availability = availability; }
        public PackageUpdateAvailability Availability { get; }
    }

    public sealed class AppInstallerInfo
    {
        public Uri Uri { get; internal set; }
    }

    public partial class Package
    {
        public string DisplayName => Id.FamilyName;

        /// <summary>The folder the head runs from.</summary>
        public StorageFolder InstalledLocation => new StorageFolder(AppContext.BaseDirectory);

        public IAsyncOperation<PackageUpdateAvailabilityResult> CheckUpdateAvailabilityAsync() =>
            Task.FromResult(new PackageUpdateAvailabilityResult(PackageUpdateAvailability.Unknown)).AsAsyncOperation();

        public AppInstallerInfo GetAppInstallerInfo() => null;
    }

    public partial class PackageId
    {
        public string FullName => $"{FamilyName}_{Version.Major}.{Version.Minor}.{Version.Build}.{Version.Revision}_neutral";
    }
}

namespace Windows.Management.Deployment
{
    public partial class PackageManager
    {
        public Package FindPackageForUser(string userSecurityId, string packageFullName) => Package.Current.Id.FullName == packageFullName ? Package.Current : null;
    }
}

namespace Windows.System
{
    public sealed class LauncherOptions
    {
        public bool TreatAsUntrusted { get; set; }
    }

    public static class Launcher
    {
        /// <summary>Opens the address in the default browser.</summary>
        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri, LauncherOptions options) =>
            Task.Run(() => { using (Process.Start(new ProcessStartInfo("sensible-browser", "\"" + uri.AbsoluteUri + "\"") { UseShellExecute = false })) return true; }).AsAsyncOperation();

        public static IAsyncOperation<bool> LaunchFileAsync(StorageFile file) =>
            Task.Run(() => { using (Process.Start(new ProcessStartInfo("xdg-open", "\"" + file.Path + "\"") { UseShellExecute = false })) return true; }).AsAsyncOperation();
    }
}
