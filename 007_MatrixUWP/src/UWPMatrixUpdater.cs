/*
 * Checks whether the installed app package has an update through its App Installer information and
 * reports the result to the user in localized alerts. When an update is required, it downloads the
 * .appinstaller file into the app folder and launches it, which hands the install to the system
 * installer. A loading popup covers each slow step and is popped afterwards. The navigation
 * service is resolved once, when the updater is constructed. Any exception is shown as an alert,
 * and a popup is then popped.
 */
using System;
using System.Net.Http;
using System.IO;
using System.Threading.Tasks;
using Matrix.Shared.Interfaces;
using Windows.Storage;
using Windows.ApplicationModel;
using Windows.System;
using Windows.Management.Deployment;
using Autofac;
using Matrix.Shared.Interfaces.Services;
using Xamarin.Forms;
using Matrix.Helpers;
using Matrix.View.Popup.WaitingPopups;
using Windows.ApplicationModel.Core;
using Windows.UI.Core;
using Windows.UI.Popups;
using Matrix.Shared.ViewModels;
using Windows.UI.ViewManagement;

namespace Matrix.UWP
{
    public class UWPMatrixUpdater : IMatrixUpdater
    {
        INavigationService navigationService;
        public UWPMatrixUpdater()
        {
            // Resolved from the shared container at construction, so Matrix.App.Container must
            // already be built when this updater is created.
            navigationService = Matrix.App.Container.Resolve<INavigationService>();
        }

        public async Task Update()
        {
            try
            {
                PackageManager pkgManager = new PackageManager();
                var loadingPopup = new LoadingPopup("", "", "");
                // This popup covers only the update check and is popped before any alert appears.
                await navigationService.ShowRGPopupAsync(loadingPopup);

                // Messages are looked up by key through this resource. If it is missing or has
                // another type, the as-cast yields null and the first Convert call throws into the
                // catch block.
                TranslateConverter translateConverter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

                string message = string.Empty;

                // Get package information
                Package currentPackage = pkgManager.FindPackageForUser(string.Empty, Package.Current.Id.FullName);
                // Availability drives the switch below. Any value other than Required, Available
                // or NoUpdates falls to the default branch.
                var updateResult = await currentPackage.CheckUpdateAvailabilityAsync();

                await navigationService.PopRGPopupAsync();

                switch (updateResult.Availability)
                {
                    // Only a required update downloads and launches the installer. Available uses
                    // the same positive message but does nothing further.
                    case PackageUpdateAvailability.Required:
                        message = translateConverter.Convert("CheckUpdatesDescriptionPositive", null, null, null).ToString();
                        await Matrix.MainPage.DisplayAlert("Matrix", message, "Ok");
                        var loadingPopupPositive = new LoadingPopup("", "", "");
                        await navigationService.ShowRGPopupAsync(loadingPopupPositive);

                        // Download the install file and save it to the local storage for later use.
                        string localFilePath = Path.Combine(AppViewModel.Folder, "Matrix Application.appinstaller");
                        // The download runs on a thread-pool task. File.WriteAllBytes replaces any
                        // earlier installer file at the same path.
                        await Task.Run(async () =>
                        {
                            Uri appInstallerFileUri = currentPackage.GetAppInstallerInfo().Uri;
                            using (var httpClient = new HttpClient())
                            {
                                var response = await httpClient.GetAsync(appInstallerFileUri);
                                response.EnsureSuccessStatusCode(); // Throw if not a success code.
                                File.WriteAllBytes(localFilePath, await response.Content.ReadAsByteArrayAsync());
                            }
                        });

                        // The saved path is reopened as a StorageFile because
                        // Launcher.LaunchFileAsync takes a StorageFile rather than a path.
                        StorageFile storageFile = await StorageFile.GetFileFromPathAsync(localFilePath);
                        if (storageFile != null)
                        {
                            await Launcher.LaunchFileAsync(storageFile);
                        }

                        // The popup is popped once the launch request returns. The installation
                        // itself is not awaited here.
                        await navigationService.PopRGPopupAsync();

                        break;
                    case PackageUpdateAvailability.Available:
                        message = translateConverter.Convert("CheckUpdatesDescriptionPositive", null, null, null).ToString();
                        await Matrix.MainPage.DisplayAlert("Matrix", message, "Ok");
                        break;
                    case PackageUpdateAvailability.NoUpdates:
                        message = translateConverter.Convert("CheckUpdatesDescriptionNegative", null, null, null).ToString();
                        await Matrix.MainPage.DisplayAlert("Matrix", message, "Ok");
                        break;
                    default:
                        message = translateConverter.Convert("CheckUpdatesDescriptionNotAvailable", null, null, null).ToString();
                        await Matrix.MainPage.DisplayAlert("Matrix", message, "Ok");
                        System.Diagnostics.Debug.WriteLine("No update information associated with app " + Package.Current.DisplayName);
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception message becomes the alert title and the stack trace its body.
                await Matrix.MainPage.DisplayAlert(ex.Message, ex.StackTrace, "Ok");

                await navigationService.PopRGPopupAsync();
            }
        }
    }
}
