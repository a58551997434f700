/*
 * Downloads files from a blob file store, reports progress to a popup view model or to an
 * FTP-style progress sink, and then installs the downloaded files by unzipping them. One static
 * HttpClient is reused across downloads. One static CancellationTokenSource is shared: the public
 * DownloadBlobFile creates it, the private streaming worker reads its token and clears it when it
 * finishes, and AbortDownload cancels it. DownloadInitialData picks assets from the resources view
 * model, retries each download until it succeeds or is aborted, and then unzips it behind a second
 * popup. Addresses pass through OnFileServer, so an environment setting can redirect them.
 */
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Autofac;
using Matrix.Helpers;

namespace Matrix.Shared.Services.Utility
{
    public static class FileDownloader
    {
        /// <summary>
        /// Created lazily by CreateHttpClient and then shared by every blob download, with a
        /// 30-minute timeout.
        /// </summary>
        private static HttpClient? httpClient;
        /// <summary>
        /// When this is null, the worker falls back to the default token, which can never be
        /// cancelled. It is set by the public DownloadBlobFile, cancelled by AbortDownload, and
        /// disposed and set back to null after each download.
        /// </summary>
        private static CancellationTokenSource? cancel;

        /// <summary>
        /// Ends with a slash so that a server path such as a folder and file name can be appended
        /// directly. CONTAINER_URL is the same location without the slash, and it is used to build
        /// the container client.
        /// </summary>
        private const string BLOB_BASE_URL = "https://filestore.example/aac-files/";
        private const string CONTAINER_URL = "https://filestore.example/aac-files";

        /// <summary>
        /// Returns the cached instance when there is one, so the timeout is set only once, on first
        /// creation.
        /// </summary>
        private static HttpClient CreateHttpClient()
        {
            if (httpClient != null)
                return httpClient;


            httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(30);

            return httpClient;
        }

        /// <summary>
        /// The address on this machine when the MATRIX_FILE_SERVER setting (environment variable) names a server there: the
        /// setting takes the place of the address's scheme, host and port, its path stays. Used for the file servers'
        /// addresses and the connectivity checks.
        /// </summary>
        public static string OnFileServer(string address)
        {
            var server = Environment.GetEnvironmentVariable("MATRIX_FILE_SERVER");
            // When the setting ends in a slash, TrimEnd removes it so that joining it to
            // PathAndQuery (which starts with "/") gives a single slash. The address must be
            // absolute, or the Uri constructor throws.
            return string.IsNullOrEmpty(server) ? address : server.TrimEnd('/') + new Uri(address).PathAndQuery;
        }

        /// <summary>
        /// Bridges WebClient's event-based download to await. It returns true only if the
        /// completion event reported no error and no cancellation, and the file exists afterwards.
        /// Any exception, including a bad URI, gives false.
        /// </summary>
        public static async Task<bool> DownloadFile(string url, string fullPathWhereToSave, int timeoutInMilliSec)
        {
            if (string.IsNullOrEmpty(url))
            {
                throw new ArgumentNullException("url");
            }

            if (string.IsNullOrEmpty(fullPathWhereToSave))
            {
                throw new ArgumentNullException("fullPathWhereToSave");
            }

            try
            {
                // For a path with no directory part, GetDirectoryName returns null and
                // CreateDirectory throws; the catch below turns that into false.
                Directory.CreateDirectory(Path.GetDirectoryName(fullPathWhereToSave));
                if (File.Exists(fullPathWhereToSave))
                {
                    File.Delete(fullPathWhereToSave);
                }

                using WebClient client = new();
                // The count starts at 0, so the wait below blocks until the completed handler
                // releases it.
                SemaphoreSlim downloadCompleted = new(0);
                bool result = false;

                client.DownloadProgressChanged += (s, e) =>
                {
                };
                client.DownloadFileCompleted += (s, e) =>
                {
                    result = !e.Cancelled && e.Error == null;

                    downloadCompleted.Release();
                };

                client.DownloadFileAsync(new Uri(url), fullPathWhereToSave);

                // The bool from WaitAsync is ignored. If the timeout elapses first, result is
                // still false and the method returns false. A timeout of -1 waits without limit.
                await downloadCompleted.WaitAsync(timeoutInMilliSec);

                return result && File.Exists(fullPathWhereToSave) ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Streams one blob to disk in 8 KB chunks. Every failure path deletes the partial file,
        /// clears the shared source and returns false; success clears the shared source and returns
        /// true.
        /// </summary>
        private static async Task<bool> DownloadBlobFile(string serverPath, string destinationPath, IProgress<float>? httpProgress, bool showAlert)
        {
            ResourceManager RSManager = new("Matrix.Resources.Resource", typeof(TranslateExtension).GetTypeInfo().Assembly);
            // The token is captured once here, so a cancel through the shared source still reaches
            // this loop after AbortDownload has set the field to null.
            CancellationToken token = cancel?.Token ?? default;

            try
            {
                // A blocking connectivity probe runs before any request. When it fails, the user
                // sees an alert only if showAlert is set.
                if (!CheckForInternetConnection())
                {

                    if (showAlert)
                    {
                        await MainPage.DisplayAlert("Matrix", RSManager.GetString("InternetDownloadError", CultureInfo.CurrentCulture), RSManager.GetString("Retry", CultureInfo.CurrentCulture));
                    }
                    return false;
                }

                httpClient = CreateHttpClient();

                var directory = Path.GetDirectoryName(destinationPath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                //URL base for all files
                string finalURL = OnFileServer(BLOB_BASE_URL + serverPath);

                using HttpResponseMessage response = await httpClient.GetAsync(finalURL, HttpCompletionOption.ResponseHeadersRead, token);

                if (!response.IsSuccessStatusCode)
                {
                    if (showAlert)
                    {
                        await MainPage.DisplayAlert("Matrix", RSManager.GetString("InternetDownloadError", CultureInfo.CurrentCulture), RSManager.GetString("Retry", CultureInfo.CurrentCulture));
                    }
                    return false;
                }

                // A missing Content-Length becomes -1, which turns progress reporting off; the
                // download itself still runs.
                var contentLength = response.Content.Headers.ContentLength ?? -1;
                var totalBytesRead = 0L;
                var canReportProgress = contentLength != -1 && httpProgress != null;

                using var stream = await response.Content.ReadAsStreamAsync();
                using var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true);

                var buffer = new byte[8192];
                var isMoreToRead = true;

                do
                {
                    if (token.IsCancellationRequested)
                        throw new OperationCanceledException();

                    var bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length, token);

                    if (bytesRead == 0)
                    {
                        isMoreToRead = false;
                        continue;
                    }

                    await fileStream.WriteAsync(buffer, 0, bytesRead, token);

                    totalBytesRead += bytesRead;

                    if (canReportProgress)
                    {
                        // The division is integer division, so whole percentages are reported. For
                        // example, 3,000,000 bytes read of 12,000,000 gives 25.
                        var progressPercentage = totalBytesRead * 100 / contentLength;
                        httpProgress.Report(progressPercentage);
                    }

                } while (isMoreToRead);

                // The source is disposed on success too, so every download needs a fresh source
                // from the public overload.
                cancel?.Dispose();
                cancel = null;

                return true;
            }
            catch (OperationCanceledException)
            {

                // A cancelled download leaves no partial file behind.
                cancel?.Dispose();
                cancel = null;
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                return false;
            }
            catch (Exception ex)
            {
                // Alerts are suppressed for exceptions whose message is exactly that text, and
                // also when showAlert is false.
                if (ex.Message != "A task was canceled." && showAlert)
                {
                    await MainPage.DisplayAlert("Matrix", RSManager.GetString("InternetDownloadError", CultureInfo.CurrentCulture), RSManager.GetString("Retry", CultureInfo.CurrentCulture));
                }

                cancel?.Dispose();
                cancel = null;
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }

                return false;
            }
        }

        /// <summary>
        /// Sets up cancellation and a progress adapter, runs the worker, and closes the popup it
        /// opened. It returns the worker's result, or false if setup or the popup calls throw.
        /// </summary>
        public static async Task<bool> DownloadBlobFile(string serverPath, string destinationPath, ProgressBarPopupViewModel? vm = null, IProgress<FtpProgress>? ftpProgress = null, bool showAlert = true)
        {
            try
            {
                // Replaces the shared source so that AbortDownload and the popup's abort act on
                // this download.
                cancel = new CancellationTokenSource();
                IProgress<float>? httpProgress = null;
                INavigationService? navigationService = null;

                if (vm != null)
                {
                    // Aborting from the popup reaches AbortDownload through Vm_ProcessAborted. The
                    // popup is shown before the download starts.
                    vm.ProcessAborted += Vm_ProcessAborted;
                    navigationService = App.Container.Resolve<INavigationService>();
                    await navigationService.ShowRGPopupAsync("Matrix.View.Popup.ProgressBarPopup", vm);

                    httpProgress = new Progress<float>(p =>
                    {
                        // The worker reports 0 to 100, and this scales it to 0 to 1 with two
                        // decimals; for example, 37 becomes 0.37. The property is set only when
                        // the value changes.
                        float actualProgress = (float)Math.Round(p / 100, 2);
                        if (actualProgress != vm.ProgressValue)
                            vm.ProgressValue = actualProgress;
                    });
                }
                else if (ftpProgress != null)
                {
                    httpProgress = new Progress<float>(p =>
                    {
                        // Only the first FtpProgress argument carries the percentage; the
                        // remaining values are zero.
                        FtpProgress findProgress = new(p, 0, TimeSpan.Zero, 0, TimeSpan.Zero);
                        ftpProgress.Report(findProgress);
                    });
                }

                bool res = await DownloadBlobFile(serverPath, destinationPath, httpProgress, showAlert);
                // The popup is closed whether or not the download succeeded.
                if (vm != null)
                    await navigationService.PopRGPopupAsync();

                return res;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The flags choose asset groups: the symbols database and SymbolStix are single named
        /// assets, while dictionaries and alarms add every asset in their group. The assets are
        /// processed one at a time in list order.
        /// </summary>
        public static async Task DownloadInitialData(bool downloadSymbolsDB = true, bool downloadDictionaries = true, bool downloadAllarms = true, bool downloadSymbolStix = true)
        {
            ResourcesToDownloadViewModel viewModel = new();
            await viewModel.InitializeAsync(null);
            IEnumerable<Asset> symbolsData = viewModel.GetAssetsByGroup("Symbols-Pictograms");
            Asset dbAsset = symbolsData.FirstOrDefault(x => x.Name == "Symbols Manager");
            Asset symbolStixAsset = symbolsData.FirstOrDefault(x => x.Name == "SymbolStix Symbols");
            IEnumerable<Asset> dictData = viewModel.GetAssetsByGroup("Dictionaries");
            IEnumerable<Asset> allarmsData = viewModel.GetAssetsByGroup("Alarms");
            List<Asset> filesToDownload = new();
            if (downloadSymbolsDB)
                filesToDownload.Add(dbAsset);

            if (downloadDictionaries)
                filesToDownload.AddRange(dictData);

            if (downloadAllarms)
                filesToDownload.AddRange(allarmsData);

            if (downloadSymbolStix)
                filesToDownload.Add(symbolStixAsset);


            // Supplies the translated task names shown in both popups.
            TranslateConverter translateExtension = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

            foreach (var asset in filesToDownload)
            {
                string sourceName = asset.FileName;
                string sourcePath = asset.SourcePath;
                try
                {

                    ProgressBarPopupViewModel pbvm = new(false)
                    {
                        CurrentItemName = sourceName,
                        CurrentTaskName = translateExtension.Convert("Downloading", null, null, null).ToString(),
                    };
                    bool dres = false;
                    bool aborted = false;
                    // Set when the user aborts from the download popup; this ends the retry loop
                    // below.
                    pbvm.ProcessAborted += (s, e) => aborted = true;

                    // This retries until a download succeeds, with no attempt limit, unless it is
                    // aborted: then the asset is skipped. Each attempt replaces the shared token and
                    // opens a new popup.
                    while (!dres && !aborted)
                        dres = await DownloadBlobFile(sourcePath, asset.DestinationPath, pbvm);
                    // An aborted asset is skipped without installing, and the loop moves on to the
                    // next one.
                    if (!dres)
                        continue;


                    //Cal que es finalitzi sempre la descarrega pq es faran crides a les funcions de desxiptar

                    FileDownloader.DisposeFtp();

                    // Resolved from the container for each asset.
                    IFileService _fileService = App.Container.Resolve<IFileService>();

                    ProgressBarPopupViewModel pbvm2 = new(false)
                    {
                        CurrentItemName = sourceName,
                        CurrentTaskName = translateExtension.Convert("Installation", null, null, null).ToString(),
                    };

                    // Unzip progress arrives as 0 to 100 and is scaled for the bar; for example,
                    // 50 becomes 0.5.
                    Action<float> progressCallback = (float progressPercentage) => { pbvm2.ProgressValue = progressPercentage / 100.0f; };

                    INavigationService navigationService = App.Container.Resolve<INavigationService>();

                    await navigationService.ShowRGPopupAsync("Matrix.View.Popup.ProgressBarPopup", pbvm2);

                    try
                    {
                        // Runs only after a successful download, because the archive must be
                        // complete before it is extracted.
                        await _fileService.UnZipFileInItsFolder(sourceName, asset.DestinationPath, progressCallback);

                        await navigationService.PopRGPopupAsync();

                    }
                    catch (Exception ex)
                    {
                        // The navigation service is resolved again and the popup closed, so a
                        // failed unzip does not leave it open; the error is otherwise ignored.
                        navigationService = App.Container.Resolve<INavigationService>();
                        await navigationService.PopRGPopupAsync();
                    }

                }
                catch (Exception e)
                {
                    // Any other failure for this asset clears the shared source, and the loop
                    // continues with the next asset.
                    FileDownloader.DisposeFtp();
                }

            }

        }

        /// <summary>
        /// Connected to the popup view model's abort event by the public DownloadBlobFile.
        /// </summary>
        private static void Vm_ProcessAborted(object sender, EventArgs e)
        {
            AbortDownload();
        }

        /// <summary>
        /// Cancels first, so a running read sees the request, then disposes the source and sets it
        /// to null.
        /// </summary>
        public static void AbortDownload()
        {
            cancel?.Cancel();

            DisposeFtp();
        }

        /// <summary>
        /// Also called after each download, so the next public download starts with no leftover
        /// source.
        /// </summary>
        public static void DisposeFtp()
        {
            cancel?.Dispose();
            cancel = null;
        }

        /// <summary>
        /// Opening a stream counts as online. Only a WebException counts as offline; any other
        /// exception propagates to the caller.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using var client = new WebClient();

                using var stream = client.OpenRead(OnFileServer("https://www.google.com/"));

                return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the files directly inside a blob folder whose names end with the given suffix.
        /// Names are returned relative to the folder.
        /// </summary>
        public static async Task<List<string>> ListFilesAsync(string remoteDirectory, string typeOfFiles)
        {
            List<string> fileList = new();
            try
            {
                // The container client is built from the address alone, with no credentials.
                var blobClient = new BlobContainerClient(new Uri(OnFileServer(CONTAINER_URL)));

                // The trailing slash makes the prefix match a folder, and it lets Substring strip
                // it exactly. For example, "Voices" becomes "Voices/": the blob "Voices/a.zip"
                // gives "a.zip" and is kept, while "Voices/sub/b.zip" gives "sub/b.zip" and is
                // dropped because it contains a slash.
                if (!remoteDirectory.EndsWith("/"))
                    remoteDirectory += "/";

                await foreach (var blobItem in blobClient.GetBlobsAsync(BlobTraits.None, BlobStates.None, remoteDirectory, default))
                {
                    string fileName = blobItem.Name.Substring(remoteDirectory.Length);

                    // The suffix match ignores case, so ".zip" also matches "A.ZIP".
                    if (!fileName.Contains("/") && fileName.EndsWith(typeOfFiles, StringComparison.OrdinalIgnoreCase))
                    {
                        fileList.Add(fileName);
                    }
                }
                return fileList;
            }
            catch (Exception ex)
            {
                // Any failure returns an empty list, the same result as an empty folder.
                return new List<string>();
            }
        }


    }
}
