/*
 * Presents a fixed catalogue of downloadable resource packages, grouped for the UI, and lets the
 * user tick them one at a time or by group. It then downloads the ticked packages one after
 * another over HTTP and installs each. InitializeAsync must run first, because it sets the local
 * folder that every destination path is built from and then builds the groups. DownloadAssets
 * drives each run and shares its progress properties, a cancellation token source and the
 * itemsToDownload record with the download, unzip and installer helpers. Most packages are zip
 * files that are extracted beside their download, cleaned up and, for databases, copied into the
 * current user's profile folder; two packages run installers instead. Completion is signalled when
 * the number of recorded installs reaches the number requested, and AbortDownload stops both the
 * loop and the transfer in progress.
 */
using Autofac;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.MatrixAI;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Utility;
using Matrix.View.Popup;
using Matrix.View.Popup.WaitingPopups;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.ObjectModel;
using Matrix.Helpers;
using FFImageLoading;

namespace Matrix.Shared.ViewModels.Views
{
    public class ResourcesToDownloadViewModel : BaseViewModel
    {
        #region Events

        public event EventHandler AssetsDownloadStarted;
        /// <summary>
        /// Raised by CheckDownloadEnded or by the installation-event handler once every requested
        /// asset is recorded as installed. It is not raised for a run in which any zip download
        /// failed, because failed assets are never recorded.
        /// </summary>
        public event EventHandler AssetsDownloadAndUnzipCompleted;
        /// <summary>
        /// Raised by AbortDownload on every call, even when no download is running.
        /// </summary>
        public event EventHandler DownloadAborted;

        #endregion

        #region Commands

        /// <summary>
        /// Each command casts its CommandParameter to string (a group name or a resource name) and
        /// calls the matching method; the bool results are discarded.
        /// </summary>
        public ICommand CheckAssetsByGroupCommand { get; internal set; }
        public ICommand UncheckAssetsByGroupCommand { get; internal set; }
        public ICommand DownloadCheckedAssetsCommand { get; internal set; }
        public ICommand CheckSingleResourceCommand { get; internal set; }
        public ICommand AbortDownloadCommand { get; internal set; }

        #endregion

        #region Properties

        ObservableCollection<AssetGroup> _assetGroups;
        public ObservableCollection<AssetGroup> AssetGroups
        {
            get { return _assetGroups; }
            set
            {
                if (value == _assetGroups)
                    return;

                _assetGroups = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Root folder taken from AppViewModel.Folder in InitializeAsync. Every asset's
        /// DestinationPath and the symbols database lookup are built under it.
        /// </summary>
        private string localFolderPath { get; set; }

        bool _canStartDownload;
        /// <summary>
        /// True only when at least one asset is checked. It is recomputed in the constructor and in
        /// CheckSingleResource.
        /// </summary>
        public bool CanStartDownload
        {
            get { return _canStartDownload; }
            set
            {
                if (value == _canStartDownload)
                    return;
                _canStartDownload = value;
                OnPropertyChanged();
            }
        }

        int _assetsToDownloadCount;
        /// <summary>
        /// Number of assets in the current run, set once when DownloadAssets starts.
        /// CheckDownloadEnded compares the count of recorded installs against it.
        /// </summary>
        public int AssetsToDownloadCount
        {
            get { return _assetsToDownloadCount; }
            set
            {
                if (value == _assetsToDownloadCount)
                    return;
                _assetsToDownloadCount = value;
                OnPropertyChanged();
            }
        }

        int _downloadedAssetsCount;
        /// <summary>
        /// Position of the asset being downloaded, counted from 1. It is incremented before each
        /// download starts, so while the second of five assets downloads it reads 2.
        /// </summary>
        public int DownloadedAssetsCount
        {
            get { return _downloadedAssetsCount; }
            set
            {
                if (value == _downloadedAssetsCount)
                    return;
                _downloadedAssetsCount = value;
                OnPropertyChanged();
            }
        }

        string _currentDownloadingAssetName;
        public string CurrentDownloadingAssetName
        {
            get { return _currentDownloadingAssetName; }
            set
            {
                if (value == _currentDownloadingAssetName)
                    return;
                _currentDownloadingAssetName = value;
                OnPropertyChanged();
            }
        }

        int _currentDownloadProgress;
        /// <summary>
        /// Percentage from 0 to 100 of the current file's bytes. DownloadFromBlobStorage updates it
        /// after every buffer, and DownloadAssets resets it to 0 at the start of each asset.
        /// </summary>
        public int CurrentDownloadProgress
        {
            get { return _currentDownloadProgress; }
            set
            {
                if (value == _currentDownloadProgress)
                    return;
                _currentDownloadProgress = value;
                OnPropertyChanged();
            }
        }

        bool _hasDownloadErrors;
        /// <summary>
        /// Set when a zip asset fails to download; cleared at the start of every run.
        /// </summary>
        public bool HasDownloadErrors
        {
            get { return _hasDownloadErrors; }
            set
            {
                if (value == _hasDownloadErrors)
                    return;
                _hasDownloadErrors = value;
                OnPropertyChanged();
            }
        }

        int _installedAssetsCount;
        /// <summary>
        /// Incremented once per asset by each install path. The downloader's event handler adds a
        /// further increment when it reports success.
        /// </summary>
        public int InstallingAssetsCount
        {
            get { return _installedAssetsCount; }
            set
            {
                if (value == _installedAssetsCount)
                    return;
                _installedAssetsCount = value;
                OnPropertyChanged();
            }
        }

        string _currentInstallingAssetName;
        public string CurrentInstallingAssetName
        {
            get { return _currentInstallingAssetName; }
            set
            {
                if (value == _currentInstallingAssetName)
                    return;
                _currentInstallingAssetName = value;
                OnPropertyChanged();
            }
        }

        double _installationProgress;
        /// <summary>
        /// Percentage of the current asset's installation. Zip extraction moves it in whole-file
        /// steps, and every install path sets it to 100 when it ends.
        /// </summary>
        public double CurrentInstallationProgress
        {
            get { return _installationProgress; }
            set
            {
                if (value == _installationProgress)
                    return;
                _installationProgress = value;
                OnPropertyChanged();
            }
        }

        bool _isInstallationCompleted;
        /// <summary>
        /// True after the last requested asset has been recorded. Reset to false at the start of a
        /// run and at the start of each extraction.
        /// </summary>
        public bool IsInstallationCompleted
        {
            get { return _isInstallationCompleted; }
            set
            {
                if (value == _isInstallationCompleted)
                    return;
                _isInstallationCompleted = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Assets recorded as installed in the current run, keyed by asset. Its Count is the
        /// completion test, so an asset is added only after its install step ends. Cleared at the
        /// start of each run.
        /// </summary>
        private Dictionary<Asset, bool> itemsToDownload { get; set; } = new Dictionary<Asset, bool>();
        /// <summary>
        /// Checked at the top of each loop pass, so an abort stops the run before the next asset
        /// starts.
        /// </summary>
        private bool isOperationCanceled = false;
        /// <summary>
        /// Created per run, then disposed and set to null in the finally block of DownloadAssets.
        /// Outside a run it is null, and AbortDownload's Cancel call is skipped.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// One client shared by every download; its Timeout bounds each request at 30 minutes.
        /// </summary>
        private HttpClient httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
        /// <summary>
        /// Joined by plain concatenation with each asset's SourcePath, e.g. this prefix followed by
        /// Resources/Alarms.zip, before FileDownloader.OnFileServer is applied.
        /// </summary>
        private const string BLOB_BASE_URL = "https://assetstorage.example/aac-files/";

        public ResourcesToDownloadViewModel()
        {
            CheckAssetsByGroupCommand = new Command(async (groupName) =>
            {
                CheckAssetsByGroup((string)groupName);
            });

            UncheckAssetsByGroupCommand = new Command(async (groupName) =>
            {
                UncheckAssetsByGroup((string)groupName);
            });

            CheckSingleResourceCommand = new Command(async (resName) =>
            {
                CheckSingleResource((string)resName);
            });

            DownloadCheckedAssetsCommand = new Command(async (n) =>
            {
                DownloadCheckedAssets();
            });

            AbortDownloadCommand = new Command(async (n) =>
            {
                AbortDownload();
            });

            // AssetGroups is still null here, so GetAllAssets returns null and ?.Count() yields
            // null. Since null > 0 is false, CanStartDownload starts as false.
            CanStartDownload = GetAllCheckedAssets()?.Count() > 0 ? true : false;
        }

        public override Task InitializeAsync(object parameter)
        {
            // Must come before populateAssetGroups, whose DestinationPath values are built from
            // localFolderPath.
            localFolderPath = AppViewModel.Folder;
            populateAssetGroups();
            return base.InitializeAsync(parameter);
        }

        private void populateAssetGroups()
        {
            // The ?? keeps an existing collection, so calling InitializeAsync again leaves the
            // previous groups and their check states in place. The download writes each zip to its
            // DestinationPath, and extraction unpacks it into that same folder.
            AssetGroups = AssetGroups ?? new ObservableCollection<AssetGroup>
            {
                new AssetGroup
                {
                    Name = "Voices",
                    Assets = new ObservableCollection<Asset>
                    {
                        new Asset
                        {
                            // GroupName repeats the enclosing group's Name. GetAssetsByGroup
                            // matches on the group's Name, not on this field.
                            GroupName = "Voices",
                            Name = "Acapela",
                            FileName = "Acapela.zip",
                            SourcePath = "Resources/Voices/Acapela.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Voices", "Acapela.zip")
                        },
                        new Asset
                        {
                            GroupName = "Voices",
                            Name = "CereProc",
                            FileName = "CereProc_new.zip",
                            SourcePath = "Resources/Voices/CereProc_new.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Voices", "CereProc_new.zip")
                        },
                    }
                },
                new AssetGroup
                {
                    Name = "Alarms",
                    Assets = new ObservableCollection<Asset>
                    {
                        new Asset
                        {
                            // DestinationPath sits directly under localFolderPath, so this archive
                            // is extracted into that root folder.
                            GroupName = "Alarms",
                            Name = "Alarms",
                            FileName = "Alarms.zip",
                            SourcePath = "Resources/Alarms.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Alarms.zip")
                        },
                    }
                },
                new AssetGroup
                {
                    Name = "Symbols-Pictograms",
                    Assets = new ObservableCollection<Asset>
                    {
                        new Asset
                        {
                            // This asset's Name is compared in MoveDbFileToUserFolder, which
                            // copies the extracted symbolsDB.db into the user's profile folder.
                            // The next asset's Name selects the unzip-and-run branch in
                            // DownloadAssets. One asset in this group takes IsEnabled from an app
                            // flag, and CheckAssets leaves disabled assets unticked.
                            GroupName = "Symbols-Pictograms",
                            Name = "Symbols Manager",
                            FileName = "symbolsDB_crypted.zip",
                            SourcePath = "Resources/symbolsDB_crypted.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Profiles", "symbolsDB_crypted.zip")
                        },
                        new Asset
                        {
                            GroupName = "Symbols-Pictograms",
                            Name = "ARASAAC Downloader",
                            FileName = "ArasaacDownloader.zip",
                            SourcePath = "Resources/ArasaacDownloader.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Arasaac.zip")
                        },
                        new Asset
                        {
                            GroupName = "Symbols-Pictograms",
                            Name = "SymbolStix Symbols",
                            FileName = "SymbolStix_crypted.zip",
                            SourcePath = "Resources/SymbolStix_crypted.zip",
                            DestinationPath = Path.Combine(localFolderPath, "SymbolStix_crypted.zip")
                        },
                        new Asset
                        {
                            GroupName = "Symbols-Pictograms",
                            Name = "Metacom Symbols",
                            IsEnabled = AppViewModel.App.CanUseMetacom,
                            FileName = "Metacom_crypted.zip",
                            SourcePath = "Resources/Metacom_crypted.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Metacom_crypted.zip")
                        },
                    }
                },
                new AssetGroup
                {
                    Name = "Dictionaries",
                    Assets = new ObservableCollection<Asset>
                    {
                        new Asset
                        {
                            // Dictionary file names contain "Dictionary", which removeOldTempFiles
                            // and MoveDbFileToUserFolder test in order to clear the old database
                            // files and copy the new one; for example, Dictionary_ITA.zip gives
                            // Dictionary_ITA.db.
                            GroupName = "Dictionaries",
                            Name = "Italiano (IT)",
                            FileName = "Dictionary_ITA.zip",
                            SourcePath = "Resources/Dictionary_ITA.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Profiles", "Dictionary_ITA.zip")
                        },
                        new Asset
                        {
                            GroupName = "Dictionaries",
                            Name = "English (US)",
                            FileName = "Dictionary_ENU.zip",
                            SourcePath = "Resources/Dictionary_ENU.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Profiles", "Dictionary_ENU.zip")
                        },
                        new Asset
                        {
                            GroupName = "Dictionaries",
                            Name = "Русский (RU)",
                            FileName = "Dictionary_RUS.zip",
                            SourcePath = "Resources/Dictionary_RUS.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Profiles", "Dictionary_RUS.zip")
                        },
                        new Asset
                        {
                            GroupName = "Dictionaries",
                            Name = "Deutsch (DE)",
                            FileName = "Dictionary_DEU.zip",
                            SourcePath = "Resources/Dictionary_DEU.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Profiles", "Dictionary_DEU.zip")
                        },
                        new Asset
                        {
                            GroupName = "Dictionaries",
                            Name = "Español (ES)",
                            FileName = "Dictionary_ESN.zip",
                            SourcePath = "Resources/Dictionary_ESN.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Profiles", "Dictionary_ESN.zip")
                        },
                        new Asset
                        {
                            GroupName = "Dictionaries",
                            Name = "Français (FR)",
                            FileName = "Dictionary_FRA.zip",
                            SourcePath = "Resources/Dictionary_FRA.zip",
                            DestinationPath = Path.Combine(localFolderPath, "Profiles", "Dictionary_FRA.zip")
                        },
                    }
                },
                new AssetGroup
                {
                    Name = "Matrix AI",
                    Assets = new ObservableCollection<Asset>
                    {
                        new Asset
                        {
                            // This Name selects the installer branch in DownloadAssets. The file
                            // is an executable that is run, not extracted.
                            GroupName = "Matrix AI",
                            Name = "Matrix AI",
                            FileName = "OllamaSetup.exe",
                            SourcePath = "Resources/Additional_installers/OllamaSetup.exe",
                            DestinationPath = Path.Combine(localFolderPath, "OllamaSetup.exe")
                        },
                    }
                },
               };
        }

        /// <summary>
        /// Flattens every group's assets into one list. Returns null while AssetGroups is not built
        /// and an empty list when no group has assets. Any exception during enumeration is
        /// swallowed, and the assets gathered so far are returned.
        /// </summary>
        public IEnumerable<Asset> GetAllAssets()
        {
            if (AssetGroups == null)
                return null;

            List<Asset> assets = new List<Asset>();
            try
            {
                foreach (AssetGroup group in AssetGroups)
                {
                    assets.AddRange(group.Assets);
                }
            }
            catch (Exception)
            {
            }
            
            return assets;
        }

        /// <summary>
        /// Works like GetAllAssets but only for groups whose Name equals groupName (ordinal,
        /// case-sensitive). An unknown name gives an empty list, for which CheckAssets and
        /// UncheckAssets then return false.
        /// </summary>
        public IEnumerable<Asset> GetAssetsByGroup (string groupName)
        {
            if (AssetGroups == null)
                return null;

            List<Asset> assets = new List<Asset>();
            try
            {
                foreach (AssetGroup group in AssetGroups.Where((element) => element.Name == groupName))
                {
                    assets.AddRange(group.Assets);
                }
            }
            catch (Exception)
            {
            }

            return assets;
        }

        /// <summary>
        /// Returns null or the empty list unchanged when there is nothing to filter. Otherwise it
        /// returns a deferred Where query, so IsChecked is read again each time the result is
        /// enumerated; DownloadAssets' Count() and its foreach each re-read it.
        /// </summary>
        public IEnumerable<Asset> GetAllCheckedAssets()
        {
            var assets = GetAllAssets();
            if (assets == null || (assets != null && assets.Count() < 1))
                return assets;

            IEnumerable<Asset> checkedAssets = null;

            try
            {
                checkedAssets = assets.Where((element) => element.IsChecked);
            }
            catch (Exception)
            {
            }

            return checkedAssets;
        }

        /// <summary>
        /// Mirrors GetAllCheckedAssets with the condition inverted, and its result is deferred in
        /// the same way.
        /// </summary>
        public IEnumerable<Asset> GetAllUncheckedAssets()
        {
            var assets = GetAllAssets();
            if (assets == null || (assets != null && assets.Count() < 1))
                return assets;

            IEnumerable<Asset> uncheckedAssets = null;

            try
            {
                uncheckedAssets = assets.Where((element) => !element.IsChecked);
            }
            catch (Exception)
            {
            }

            return uncheckedAssets;
        }

        /// <summary>
        /// Ticks every enabled asset in the sequence and leaves disabled ones unchanged. Returns
        /// false for null or empty input and true once the loop completes.
        /// </summary>
        public bool CheckAssets (IEnumerable<Asset> assets)
        {
            if (assets == null || (assets != null && assets.Count() < 1))
                return false;

            bool checkResults = false;
            try
            {
                foreach (Asset asset in assets)
                {
                    if (asset.IsEnabled)
                        asset.IsChecked = true;
                }
                checkResults = true;
            }
            catch (Exception)
            {
            }

            return checkResults;
        }

        public bool CheckAssetsByGroup (string groupName)
        {
            var assets = GetAssetsByGroup(groupName);
            return CheckAssets(assets);
        }

        /// <summary>
        /// Clears IsChecked on every asset, enabled or not. Like CheckAssets, it returns false for
        /// null or empty input.
        /// </summary>
        private bool UncheckAssets(IEnumerable<Asset> assets)
        {
            if (assets == null || (assets != null && assets.Count() < 1))
                return false;

            bool checkResults = false;
            try
            {
                foreach (Asset asset in assets)
                {
                    asset.IsChecked = false;
                }
                checkResults = true;
            }
            catch (Exception)
            {
            }

            return checkResults;
        }

        public bool UncheckAssetsByGroup(string groupName)
        {
            var assets = GetAssetsByGroup(groupName);
            return UncheckAssets(assets);
        }

        /// <summary>
        /// Refreshes CanStartDownload from the current check states of all assets.
        /// </summary>
        public void CheckSingleResource(string resName)
        {
            CanStartDownload = GetAllCheckedAssets()?.Count() > 0 ? true : false;
            // Replaces the shared client with a new one that has the same 30-minute timeout; later
            // downloads use this instance.
            httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromMinutes(30);
        }

        /// <summary>
        /// Downloads and installs the given assets in order. Returns true only if every download
        /// and, on the installer paths, every install step reported success. A null or empty
        /// sequence returns false before any state is touched. An exception escaping a step shows
        /// an alert and is rethrown, and the token source is always disposed.
        /// </summary>
        private async Task<bool> DownloadAssets(IEnumerable<Asset> assets)
        {
            if (assets == null || (assets != null && assets.Count() < 1))
                return false;

            bool downloadResult = true;
            HasDownloadErrors = false;
            IsInstallationCompleted = false;
            // Clearing the record and zeroing the counters first lets CheckDownloadEnded compare a
            // fresh count against this run's AssetsToDownloadCount.
            itemsToDownload.Clear();
            CurrentInstallationProgress = 0;
            CurrentDownloadProgress = 0;

            // Setup
            AssetsToDownloadCount = assets.Count();
            DownloadedAssetsCount = 0;
            InstallingAssetsCount = 0;
            isOperationCanceled = false;
            // A new source is needed for each run because the finally block disposes the previous
            // one, and a cancelled source cannot be reset.
            cancellationTokenSource = new CancellationTokenSource();


            try
            {
                // Get Local Directory
                string localstate = Windows.Storage.ApplicationData.Current.LocalFolder.Path;

                // Download each asset based on URL
                foreach (Asset item in assets)
                {
                    // An abort takes effect here, between assets; a transfer already running is
                    // stopped through the token instead.
                    if (isOperationCanceled)
                        break;

                    // Update state based on what asset we are downloading
                    CurrentDownloadProgress = 0;
                    CurrentInstallationProgress = 0;
                    CurrentDownloadingAssetName = item.Name;
                    DownloadedAssetsCount++;

                    var status = false;

                    // Special Handling for Arasaac Executable
                    if (item.Name == "ARASAAC Downloader")
                    {
                        // Download using Blob Storage
                        status = await DownloadFromBlobStorage(item.SourcePath, item.DestinationPath, cancellationTokenSource.Token);


                        // Get the directory paths
                        string exePath = Path.Combine(localstate, "Arasaac", "Arasaac_Downloader.exe");
                        // Path.Combine with a single argument returns it unchanged, so the working
                        // directory is the app's local state folder.
                        string workingDir = Path.Combine(localstate);


                        // Listen for installation complete
                        ConsoleLinker.Instance.ArasaacInstallationEvent += Istance_ArasaacInstallationEvent;

                        // Update state based on what asset is being installed
                        CurrentInstallingAssetName = item.Name;
                        // The handler subscribed above may run later; on success it adds its own
                        // record and increment, and it always unsubscribes itself after firing.
                        InstallingAssetsCount += 1;
                        // Setting the value to 1 marks the install as started before the awaited
                        // unzip-and-run call.
                        CurrentInstallationProgress = 1;

                        // Unzip and exe the arasaac downloader
                        await ConsoleLinker.Instance.UnzipAndRunExecutable(item.DestinationPath, exePath, workingDir);
                        CurrentInstallationProgress = 100;

                        // Update the download result and progress
                        downloadResult &= status;
                        // The asset is recorded whatever status was, so on this path a failed
                        // download still counts toward completion.
                        itemsToDownload.Add(item, true);
                        CheckDownloadEnded();
                    }
                    else if (item.Name == "Matrix AI")
                    {
                        // Download using Blob Storage
                        status = await DownloadFromBlobStorage(item.SourcePath, item.DestinationPath, cancellationTokenSource.Token);

                        // Resolves the app-level converter resource, which translates the five
                        // instruction keys shown in the popup.
                        var t = Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as TranslateConverter;

                        List<string> instructions = new List<string> {
                        t.Convert("MatrixAIInstallMessage1", null, null, null).ToString(),
                        t.Convert("MatrixAIInstallMessage2", null, null, null).ToString(),
                        t.Convert("MatrixAIInstallMessage3", null, null, null).ToString(),
                        t.Convert("MatrixAIInstallMessage4", null, null, null).ToString(),
                        t.Convert("MatrixAIInstallMessage5", null, null, null).ToString(), };

                        // The popup stays open through the installer, the loopback exemption and
                        // the model download, and is popped at the end of this branch.
                        await App.Container.Resolve<INavigationService>().ShowRGPopupAsync(new LoadingPopup(instructions, 60, "", ""));

                        // Started without awaiting so that the timed task below can run while the
                        // installer is in progress.
                        var ollamaInstallation = ConsoleLinker.Instance.InstallExe(item.DestinationPath, true);
                        // After 5 seconds this task restores the app window. It is not awaited, so
                        // it runs independently of the steps below.
                        var ollamaLock = Task.Run(async () => {
                            await Task.Delay(TimeSpan.FromSeconds(5));
                            await ConsoleLinker.Instance?.UnminimizeMatrix();
                        });

                        // The non-short-circuit & still awaits the installer when the download
                        // failed. status stays true only if both the download and the installer
                        // succeeded.
                        status = status & await ollamaInstallation;

                        CurrentInstallingAssetName = item.Name;
                        InstallingAssetsCount += 1;

                        // Fixed 5-second pause between the end of the installer and the loopback
                        // exemption call.
                        await Task.Delay(TimeSpan.FromSeconds(5));

                        await ConsoleLinker.Instance.AddLoopbackExemption();

                        // The model download result is folded into status the same way, so any
                        // failed step makes this branch report false.
                        var downloadModel = await App.Container.Resolve<IMatrixAIService>().DownloadDefaultModelAsync();
                        status = status & downloadModel;

                        await Task.Delay(1000);

                        await App.Container.Resolve<INavigationService>().PopRGPopupAsync();
                        CurrentInstallationProgress = 100;

                        // Update the download result and progress
                        downloadResult &= status;
                        // As in the other installer branch, the asset is recorded regardless of
                        // status.
                        itemsToDownload.Add(item, true);
                        CheckDownloadEnded();
                    }
                    else
                    {
                        // Download using Blob Storage
                        status = await DownloadFromBlobStorage(item.SourcePath, item.DestinationPath, cancellationTokenSource.Token);

                        // Check result of download and update progress
                        if (status)
                        {
                            // When the server sent no Content-Length, progress was never updated
                            // during the transfer, so it is forced from 0 to 100 here.
                            if (CurrentDownloadProgress != 100)
                            {
                                CurrentDownloadProgress = 100;
                            }

                            // Pass the file unzip
                            await UnZipAssetInItsFolder(item);

                            // Only successful downloads get recorded, inside
                            // UnZipAssetInItsFolder, which also runs CheckDownloadEnded.
                            downloadResult &= status;
                        }
                        else
                        {
                            // A failed asset is never recorded, so itemsToDownload cannot reach
                            // AssetsToDownloadCount and the completion event is not raised for
                            // this run.
                            downloadResult = false;
                            HasDownloadErrors = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The alert is posted to the main thread, and the exception is then rethrown to
                // the awaiting caller.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await MainPage.DisplayAlert("Error", e.Message, "ok");
                });
                throw e;
            }
            finally
            {
                // Cleanup
                cancellationTokenSource?.Dispose();
                // Setting the field to null after Dispose lets AbortDownload's ?. skip a disposed
                // source.
                cancellationTokenSource = null;
            }

            return downloadResult;
        }

        /// <summary>
        /// Streams the file at the storage prefix plus sourcePath to destinationPath, overwriting
        /// any existing file, and returns true on success. Every failure (cancellation, an HTTP
        /// error status, an I/O error or any other exception) deletes the partial file and returns
        /// false instead of throwing.
        /// </summary>
        private async Task<bool> DownloadFromBlobStorage(string sourcePath, string destinationPath, CancellationToken cancellationToken)
        {
            try
            {
                // Ensure destination directory exists
                string directory = Path.GetDirectoryName(destinationPath);
                // The folder tree is created first because a FileStream opened with
                // FileMode.Create does not create missing directories.
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                // Build full URL
                string url = Matrix.Shared.Services.Utility.FileDownloader.OnFileServer(BLOB_BASE_URL + sourcePath);

                // Download with progress reporting
                using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    // A non-success status code throws HttpRequestException here, which the catch
                    // below turns into a false result.
                    response.EnsureSuccessStatusCode();

                    // ResponseHeadersRead returns once the headers arrive, so the body is read as
                    // a stream. Without a Content-Length header, totalBytes is -1 and no progress
                    // is reported.
                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    var canReportProgress = totalBytes != -1;

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        var totalRead = 0L;
                        var buffer = new byte[8192];
                        var read = 0;

                        // Copies in 8 KB chunks; ReadAsync returns 0 at the end of the stream,
                        // which ends the loop.
                        while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken)) > 0)
                        {
                            // The token is also checked between chunks, so an abort stops at the
                            // next chunk even when the read itself completed.
                            cancellationToken.ThrowIfCancellationRequested();
                            await fileStream.WriteAsync(buffer, 0, read, cancellationToken);
                            totalRead += read;

                            // Update download progress
                            if (canReportProgress)
                            {
                                // Multiplies before dividing in long arithmetic: 4,000,000 of
                                // 10,000,000 bytes gives 400,000,000 / 10,000,000 = 40.
                                CurrentDownloadProgress = (int)((totalRead * 100) / totalBytes);
                            }
                        }
                    }
                }

                return true;
            }
            catch (OperationCanceledException)
            {
                // Deleting the partial file keeps a truncated zip from being left at the
                // destination.
                TryDeletePartialFile(destinationPath);
                return false;
            }
            catch (HttpRequestException)
            {
                TryDeletePartialFile(destinationPath);
                return false;
            }
            catch (IOException)
            {
                TryDeletePartialFile(destinationPath);
                return false;
            }
            catch (Exception)
            {
                TryDeletePartialFile(destinationPath);
                return false;
            }
        }

        /// <summary>
        /// Best-effort removal: any failure is ignored so that the caller still returns its false
        /// result.
        /// </summary>
        private void TryDeletePartialFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
                // Swallow cleanup exceptions to not interrupt main error handling
            }
        }

        /// <summary>
        /// Handles the installer-finished notification; e must be a boxed bool, or the cast throws.
        /// On true it sets progress to 100, records a new Asset carrying the downloader's name, and
        /// raises completion when the record count reaches the requested count. In either case it
        /// unsubscribes from the sender.
        /// </summary>
        private void Istance_ArasaacInstallationEvent(object sender, object e)
        {
            if ((bool)e)
            {
                CurrentInstallationProgress = 100;

                // Update the download result and progress
                var item = new Asset { Name = "ARASAAC Downloader" };
                CurrentInstallingAssetName = item.Name;
                InstallingAssetsCount += 1;
                itemsToDownload.Add(item, true);

                if (itemsToDownload.Count == AssetsToDownloadCount)
                {
                    // Send event
                    IsInstallationCompleted = true;
                    AssetsDownloadAndUnzipCompleted?.Invoke(this, EventArgs.Empty);
                }
            }

            ((ConsoleLinker)sender).ArasaacInstallationEvent -= Istance_ArasaacInstallationEvent;
        }

        /// <summary>
        /// Can be called at any time. The flag stops the loop before the next asset, and Cancel
        /// ends an active transfer through an OperationCanceledException inside
        /// DownloadFromBlobStorage, which then returns false. DownloadAborted is raised on every
        /// call.
        /// </summary>
        internal void AbortDownload()
        {
            isOperationCanceled = true;

            // Cancel any in-progress file operations
            cancellationTokenSource?.Cancel();

            // Notify the system that operations are cancelled
            DownloadAborted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Collects the currently checked assets and runs them through DownloadAssets.
        /// </summary>
        private async Task<bool> DownloadCheckedAssets()
        {
            var assetsToDownload = GetAllCheckedAssets();
            return await DownloadAssets(assetsToDownload);
        }

        private async Task<bool> DownloadAllAssets()
        {
            var assetsToDownload = GetAllAssets();
            return await DownloadAssets(assetsToDownload);
        }

        /// <summary>
        /// Extracts the asset's downloaded zip into the folder that holds it, on a pool thread. It
        /// then records the asset, deletes old files and the zip, copies database files to the user
        /// folder and checks for completion, in that order. Exceptions from opening or extracting
        /// the zip fault the returned task and reach the catch block in DownloadAssets.
        /// </summary>
        private Task UnZipAssetInItsFolder(Asset asset)
        {
            IsInstallationCompleted = false;

            // Extract address of zip file
            var fileName = asset.FileName;
            // Removes the file name from the path to get the target folder; for example,
            // .../Profiles/Dictionary_ITA.zip gives .../Profiles/.
            var folder = asset.DestinationPath.Replace(fileName, "");

            float progress = 0f;
            float progressOverall = 0f;
            int fileCompleted = 0;

            return Task.Run(() => {
                // A null password means the archive is extracted without one.
                string password = null;

                // Create the FastZip object
                using (ZipFile zf = new ZipFile(asset.DestinationPath))
                {
                    // ZipFile is opened only to count the entries for the per-file progress step;
                    // FastZip opens and extracts the archive on its own.
                    int fileCount = (int)zf.Count;

                    // Add the events
                    FastZipEvents events = new FastZipEvents
                    {
                        Progress = (sender, e) =>
                        {
                            progress = e.PercentComplete;
                            // PercentComplete reaches 100 once per file, so each completed file
                            // advances overall progress by one step.
                            if(progress == 100)
                            {
                                // Uses integer arithmetic: with 3 entries the steps are 100*1/3 =
                                // 33, then 66, then 100.
                                progressOverall = 100 * (++fileCompleted) / fileCount;
                                CurrentInstallationProgress = progressOverall;
                                CurrentInstallingAssetName = asset.Name;
                            }
                        }
                    };

                    // set the events to the fastzip handler
                    FastZip fastZip = new FastZip(events);

                    fastZip.ExtractZip(asset.DestinationPath, folder, password);
                }

                // Runs only after extraction succeeds; the record added below is what
                // CheckDownloadEnded counts.
                InstallingAssetsCount += 1;
                CurrentInstallationProgress = 100;

                // Add Assets into local list
                itemsToDownload.Add(asset, true);

                // removeOldTempFiles must run before MoveDbFileToUserFolder: it first deletes the
                // user's old dictionary database files and the zip, and the new database is copied
                // in afterwards.
                removeOldTempFiles(asset);
                MoveDbFileToUserFolder(asset);

                CheckDownloadEnded();
            });
        }
        /// <summary>
        /// Copies a freshly extracted database into LocalApplicationData/Profiles/&lt;current user
        /// ID&gt;, overwriting any existing copy. Returns silently when there is no current user,
        /// when the source .db is missing, for any asset other than the symbols manager or a
        /// dictionary, and on any exception.
        /// </summary>
        private void MoveDbFileToUserFolder(Asset asset)
        {
            if (asset == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(asset.FileName) || string.IsNullOrWhiteSpace(asset.DestinationPath))
            {
                return;
            }

            try
            {
                var currentState = App.Container.Resolve<ICurrentStateService>();

                if (currentState?.CurrentUser == null || string.IsNullOrWhiteSpace(currentState.CurrentUser.ID))
                {
                    return;
                }

                var userFolderPath = Path.Combine(
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                    "Profiles",
                    currentState.CurrentUser.ID);

                if (!Directory.Exists(userFolderPath))
                {
                    Directory.CreateDirectory(userFolderPath);
                }

                string sourceDbPath;
                string targetFileName;

                // For the symbols manager, the fixed file symbolsDB.db under
                // localFolderPath/Profiles is copied under the same name by the File.Copy at the
                // end of the method.
                if (asset.Name.Equals("Symbols Manager", StringComparison.OrdinalIgnoreCase))
                {
                    sourceDbPath = Path.Combine(localFolderPath, "Profiles", "symbolsDB.db");

                    if (!File.Exists(sourceDbPath))
                    {
                        return;
                    }

                    targetFileName = "symbolsDB.db";
                }
                else if (asset.FileName.Contains("Dictionary", StringComparison.OrdinalIgnoreCase))
                {
                    // For dictionaries, the .db beside the zip (Dictionary_ENU.zip gives
                    // Dictionary_ENU.db) is copied here, and the method returns before reaching
                    // the final copy.
                    sourceDbPath = Path.ChangeExtension(asset.DestinationPath, ".db");

                    if (!File.Exists(sourceDbPath))
                    {
                        return;
                    }

                    var dbFileName = Path.ChangeExtension(asset.FileName, ".db");
                    targetFileName = Path.Combine(userFolderPath, dbFileName);
                    File.Copy(sourceDbPath, targetFileName, true);
                    return;
                }
                else
                {
                    return;
                }

                File.Copy(sourceDbPath, Path.Combine(userFolderPath, targetFileName), true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises completion once every requested asset is recorded. The event fires before
        /// progress and IsInstallationCompleted are set, so handlers still see the earlier values.
        /// </summary>
        private void CheckDownloadEnded()
        {
            if (itemsToDownload.Count == AssetsToDownloadCount)
            {
                // Send event
                AssetsDownloadAndUnzipCompleted?.Invoke(this, EventArgs.Empty);
                CurrentInstallationProgress = 100;
                IsInstallationCompleted = true;
            }
        }

        /// <summary>
        /// For dictionary assets, disposes the prediction engine and then deletes the user's old
        /// .db, .db-wal and .db-shm files named after the zip (e.g. Dictionary_ITA.db) in &lt;zip
        /// folder&gt;/&lt;user ID&gt;. For every asset it then deletes the downloaded file. Any
        /// failure, including a missing user folder, ends the cleanup silently and can leave the
        /// zip in place.
        /// </summary>
        private void removeOldTempFiles(Asset asset)
        {
            try
            {
                if (asset.FileName.Contains("Dictionary"))
                {
                    Xamarin.Forms.DependencyService.Get<IPredictionEngine>().Dispose();

                    var oldfilename = Path.GetFileNameWithoutExtension(asset.FileName);
                    var dir = Path.GetDirectoryName(asset.DestinationPath);

                    // Remove files from User Profile Library folder
                    var currentState = App.Container.Resolve<ICurrentStateService>();
                    if (currentState.CurrentUser != null)
                    {
                        var currentUserId = currentState.CurrentUser.ID;
                        var userProfileFolder = Path.Combine(dir, currentUserId);
                        var dbFiles = Directory.GetFiles(userProfileFolder, $"{oldfilename}.db");
                        foreach (var dbFile in dbFiles)
                        {
                            File.Delete(dbFile);
                        }

                        var walFiles = Directory.GetFiles(userProfileFolder, $"{oldfilename}.db-wal");
                        foreach (var dbFile in walFiles)
                        {
                            File.Delete(dbFile);
                        }

                        var shmFiles = Directory.GetFiles(userProfileFolder, $"{oldfilename}.db-shm");
                        foreach (var dbFile in shmFiles)
                        {
                            File.Delete(dbFile);
                        }
                    }
                }

                // Deletes the downloaded zip; this line is reached only if the dictionary steps
                // above did not throw.
                File.Delete(asset.DestinationPath);
            }
            catch (Exception)
            {
            }
        }
    }
}
