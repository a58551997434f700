/*
 * Upgrades the app's local data after a version change. Given the previously installed Version, it
 * first has the database migration service migrate data, then runs a chain of file steps. Each
 * file step applies only when the old version is at or below its own threshold. Both phases report
 * through Progress callbacks that write the title, the description and one 0–1 bar value, with
 * data migration filling the first half and file work the second. Steps return an UpdateStatus and
 * the chain stops at the first Failed, while Loading means a step was skipped as not needed.
 * InitializeAsync must run first, since it stores the version, builds the two commands and starts
 * the run; on completion the current software version is written to version.dat.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Runtime;
using Matrix.Shared.ViewModels;
using Matrix.Shared.Enums;
using System.Threading.Tasks;
using Matrix.Shared.Utility;
using Matrix.View.Popup;
using System.IO;
using Matrix.Shared.Interfaces;
using Matrix.Helpers;
using Autofac;
using Matrix.Shared.Models;
using System.Net.Http;
using System.Net;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Interfaces.Services;
using Matrix.DataAccess;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Command = Matrix.Shared.ViewModels.Command;

namespace Matrix.ViewModels
{
    internal class UpdatingViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised from the UpdateStatus setter with the new status, so a page can react to
        /// Updating, Failed or Completed without watching property-changed notifications.
        /// </summary>
        public event EventHandler<UpdateStatus> UpdateStatusChanged;

        #region ICommand

        public ICommand RestartUpdateCommand { get; private set; }

        public ICommand CloseMatrixCommand { get; private set; }

        #endregion ICommand

        #region Properties

        private UpdateStatus updateStatus;

        public UpdateStatus UpdateStatus
        {
            get => updateStatus;

            // Hands SetProperty an action that raises UpdateStatusChanged with the value being
            // set.
            set => SetProperty(ref updateStatus, value, nameof(UpdateStatus), () =>
            {
                UpdateStatusChanged?.Invoke(this, value);
            });
        }

        private string updateProgressTitle;

        public string UpdateProgressTitle
        {
            get => updateProgressTitle;
            set => SetProperty(ref updateProgressTitle, value);
        }

        private string updateProgressDescription;

        public string UpdateProgressDescription
        {
            get => updateProgressDescription;
            set => SetProperty(ref updateProgressDescription, value);
        }

        private double updateProgressValue;

        /// <summary>
        /// Overall bar position from 0 to 1. StartUpdate scales both phases into this range, while
        /// DownloadNewUser writes its download fraction straight in.
        /// </summary>
        public double UpdateProgressValue
        {
            get => updateProgressValue;
            set => SetProperty(ref updateProgressValue, value);
        }



        /// <summary>
        /// The version the update started from, stored by InitializeAsync.
        /// </summary>
        public Version OldVersion { get; private set; }
        public System.Resources.ResourceManager  ResourceManager { get; set; }

        #endregion //Properties

        #region Fields

        /// <summary>
        /// Prefix joined to blob-relative paths such as Resources/SymbolStix.zip before
        /// FileDownloader.OnFileServer turns them into the request URL.
        /// </summary>
        private const string BLOB_BASE_URL = "https://storage.example/resource-files/";
        public static CancellationTokenSource cancel;

        readonly INavigationService navigationService;
        readonly IGenericRepository<User> userRepository;
        readonly IDatabaseMigrationService databaseMigrationService;
        readonly IUpdateUserService updateUserService;
        #endregion Fields
        /// <summary>
        /// Shared by every blob download. The 30-minute timeout replaces HttpClient's default of
        /// 100 seconds so requests for large archives aren't cut off.
        /// </summary>
        HttpClient httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromMinutes(30) 
        };
        #region Ctor

        public UpdatingViewModel(INavigationService navigationService, IGenericRepository<User> userRepository, IDatabaseMigrationService migrationService, IUpdateUserService updateUserService)
        {   
            this.navigationService = navigationService;
            this.userRepository = userRepository;
            this.databaseMigrationService = migrationService;
            this.updateUserService = updateUserService;
            // Localized strings for popups and progress text are looked up by key in this resource
            // set, loaded from the assembly that defines TranslateExtension.
            ResourceManager = new System.Resources.ResourceManager("Matrix.Resources.Resource", typeof(Matrix.Helpers.TranslateExtension).GetTypeInfo().Assembly);

        }
        #endregion //Ctor

        #region Methods

        /// <summary>
        /// Does nothing unless the parameter is a Version; otherwise the commands stay null and no
        /// update starts. StartUpdate is not awaited, so this returns while the update keeps
        /// running and reports only through properties and UpdateStatusChanged.
        /// </summary>
        public async override Task InitializeAsync(object parameter)
        {
            if (parameter is not Version v)
                return;

            OldVersion = v;

            //initialize commands
            RestartUpdateCommand = new Command((arg) =>
            {
                // The command parameter must be a Version; anything else makes restartUpdate
                // return without restarting.
                restartUpdate(arg);
            });

            CloseMatrixCommand = new Command((arg) =>
            {
                closeMatrix(arg);
            });

            StartUpdate(v);
        }
        /// <summary>
        /// Being async void, its exceptions can't reach a caller, so every failure, including
        /// throws from the migration service, is caught below and turned into UpdateStatus.Failed.
        /// </summary>
        private async void StartUpdate(object arg)
        {
            if (arg is not Version oldversion)
                return;
            UpdateStatus = UpdateStatus.Updating;
            try
            {
                
                // Splits the bar into two equal halves: data migration, then file updating.
                int processesCount = 2;
                var dataMigratonProgressValue = 0d;
                // Maps the service's fraction onto the first half: a report of 0.6 gives 0.6 / 2 =
                // 0.3.
                Progress<(float progressPercentage, string title, string description)> dataMigratonProgressReporter = new(tuple =>
                {
                    UpdateProgressTitle = tuple.title;
                    UpdateProgressDescription = tuple.description;
                    //The first process is migrating the data
                    UpdateProgressValue = dataMigratonProgressValue = tuple.progressPercentage / processesCount;
                });
                //if an error while migrating data occours, it won't continue with the file migration and UpdatingPage won't either
                if (await databaseMigrationService.MigrateData(oldversion, dataMigratonProgressReporter) == UpdateStatus.Failed)
                {
                    UpdateStatus = UpdateStatus.Failed;
                    return;
                }
                // Pins the start of the second half at 0.5 even if the last migration report fell
                // short of 1.0, so the file phase always spans 0.5 to 1.0.
                dataMigratonProgressValue = .5d;
                var fileUpdatingProgressValue = dataMigratonProgressValue;
                // Shifts file-step fractions into the second half: a report of 0.6 becomes 0.6 / 2
                // + 0.5 = 0.8.
                Progress<(float progressPercentage, string title, string description)> fileUpdatingProgressReporter = new(tuple =>
                {
                    UpdateProgressTitle = tuple.title;
                    UpdateProgressDescription = tuple.description;
                    //The second process is migrating the files since the data has already been migrated
                    UpdateProgressValue = fileUpdatingProgressValue = tuple.progressPercentage / processesCount + dataMigratonProgressValue;
                });
                // UpdateMatrixFile returns Updating rather than Completed when everything
                // succeeds. That counts as success here because only Failed is tested.
                if (await UpdateMatrixFile(oldversion, fileUpdatingProgressReporter) == UpdateStatus.Failed)
                {
                    UpdateStatus = UpdateStatus.Failed;
                    return;
                }
                // Forces a full bar, then waits half a second so it is visible before the status
                // switches to Completed.
                UpdateProgressValue = 1;
                await Task.Delay(500);

                UpdateStatus = UpdateStatus.Completed;

                // Runs only after both phases succeed, so a failed or interrupted run writes
                // nothing to version.dat.
                File.WriteAllText(Path.Combine(AppViewModel.Folder, "version.dat"), AppViewModel.App.SoftwareVersion);
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("Exception catched on UpdatingViewModel.StartUpdate(...): " + e.Message);
                // Any exception, from either phase or from writing version.dat, lands here. The
                // status then becomes Failed, even if Completed was already set just above.
                UpdateStatus = UpdateStatus.Failed;
            }
        }
        /// <summary>
        /// Runs the file steps in a fixed order and returns at the first Failed; each step decides
        /// from oldVersion whether it applies. forceDownload only affects DownloadNewUser. An
        /// exception thrown by a step, such as a missing dictionary group, becomes Failed through
        /// the catch.
        /// </summary>
        private async Task<UpdateStatus> UpdateMatrixFile(Version oldVersion, IProgress<(float progressPercentage, string title, string description)> progress = null, bool forceDownload = false)
        {
            
            var result = UpdateStatus.Updating;
            try
            {
                // Set before the steps run. DownloadNewUser overwrites it with its own localized
                // title when it applies.
                UpdateProgressTitle = "Matrix resources";
                
                if (await DownloadNewUser(oldVersion, forceDownload, progress) == UpdateStatus.Failed)
                    return UpdateStatus.Failed;

                if (await downloadDictionaries(oldVersion, progress) == UpdateStatus.Failed)
                    return UpdateStatus.Failed;

                if (await copyUserBrowserData(oldVersion, progress) == UpdateStatus.Failed)
                    return UpdateStatus.Failed;
                
                var createMissingUserFoldersResult = await CreateMissingUserFolders(oldVersion, progress);
                if (createMissingUserFoldersResult == UpdateStatus.Failed)
                    return UpdateStatus.Failed;
                
                if (await DownloadSymbolStix(oldVersion, progress) == UpdateStatus.Failed)
                    return UpdateStatus.Failed;
                await RenameCereprocFolders(oldVersion, progress);

                if (await RenameSymbolstix(oldVersion, progress) == UpdateStatus.Failed)
                    return UpdateStatus.Failed;
            }
            catch (Exception ex)
            {
                result = UpdateStatus.Failed;
            }
            return result;
        }

        /// <summary>
        /// Applies to old versions up to 1.4.0.2. It fetches the new symbols database, moves each
        /// symbol image listed in the map from SymbolStix/color/png to its new relative path under
        /// SS, and finally deletes the whole SymbolStix folder. Returns Loading when the version is
        /// newer and nothing is done.
        /// </summary>
        private async Task<UpdateStatus> RenameSymbolstix(Version oldVersion, IProgress<(float progressPercentage, string title, string description)> progress)
        {
            var result = UpdateStatus.Loading;
            if (oldVersion <= new Version("1.4.0.2"))
            {
                result = UpdateStatus.Updating;
                try
                {
                    // Root directories
                    string symbolStixDirPath = Path.Combine(AppViewModel.Folder, "SymbolStix");
                    string sourceBase = Path.Combine(AppViewModel.Folder, "SymbolStix", "color", "png");
                    string destBase = Path.Combine(AppViewModel.Folder, "SS");

                    var symbolMapList = Matrix.Shared.Services.DatabaseMigrationService.LoadSymbolMap();

                    // Build dictionary map
                    var map = symbolMapList.ToDictionary(x => x.oldpath, x => x.newpath, StringComparer.OrdinalIgnoreCase);
                    
                    // The database download must succeed before any file is moved.
                    var res = await DownloadSymbolsDb(progress);
                    if (res == UpdateStatus.Failed)
                        return UpdateStatus.Failed;
                    // Process in background
                    await Task.Run(async () =>
                    {

                        // Move each mapped file to its new location
                        for (int i = 0; i < map.Count; i++)
                        {
                            // The loop runs on a worker thread so moving many files doesn't block
                            // the UI. Because the task is awaited, exceptions inside it still
                            // reach the catch. Entries are read by index so that i can drive the
                            // progress fraction.
                            KeyValuePair<string, string> entry = map.ElementAt(i);
                            string oldRelative = Matrix.Shared.Services.DatabaseMigrationService.NormalizePath(entry.Key);
                            string newRelative = Matrix.Shared.Services.DatabaseMigrationService.NormalizePath(entry.Value);

                            string srcPath = Path.Combine(sourceBase, oldRelative);
                            string destPath = Path.Combine(destBase, newRelative);

                            // Missing sources are skipped without error, so files absent from the
                            // install simply don't appear under SS.
                            if (!File.Exists(srcPath))
                            {
                                continue;
                            }

                            var destDir = Path.GetDirectoryName(destPath);

                            if (!Directory.Exists(destDir))
                                Directory.CreateDirectory(destDir);

                            // An existing destination is kept and its source is left in place;
                            // that source is then removed along with the SymbolStix folder.
                            if (File.Exists(destPath))
                            {
                                continue;
                            }
                            File.Move(srcPath, destPath);

                            // Progress is the fraction of map entries processed, reported on every
                            // fifth index. With 200 entries, i = 4 reports 5/200 = 0.025. Skipped
                            // entries don't report, even on a multiple of five.
                            var progressTuple = ((float)(i + 1) / map.Count, "Matrix resources", "Symbols");
                            if ((i + 1) % 5 == 0 )
                                progress.Report(progressTuple);
                        }

                        // Remove SymbolStix folder
                        if (Directory.Exists(symbolStixDirPath))
                            Directory.Delete(symbolStixDirPath, true);
                        return;
                    });
                }
                catch (Exception ex)
                {
                    return UpdateStatus.Failed;
                }
                result = UpdateStatus.Completed;
            }
            return result;
        }

        /// <summary>
        /// Shows a notice about a required update, then downloads the encrypted symbols database
        /// archive with a progress popup and unzips it in the app folder. It copies the extracted
        /// symbolsDB.db into Profiles and into every profile subfolder, then deletes the root copy
        /// and the archive. Without an internet connection it returns Failed before showing
        /// anything.
        /// </summary>
        private async Task<UpdateStatus> DownloadSymbolsDb(IProgress<(float progressPercentage, string title, string description)> progress)
        {
            // Runs once: the body returns on the first failed check.
            while (!await CheckInternetConnection())
            {
                return UpdateStatus.Failed;
            }
            var converter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

            var title = converter.Convert("MatrixUpdateInProgressTitle", null, null, null).ToString();
            var message = converter.Convert("NecessaryUpdate_Metacom", null, null, null).ToString();
            var accept = converter.Convert("Ok", null, null, null).ToString();

            // The alert offers only an OK button, so the user can't decline this download.
            await MainPage.DisplayAlert(title, message, accept);
            #region DownloadSymbolDB
            var processErrors = 0;
            try
            {
                string symbolDbPath = Path.Combine(AppViewModel.Folder, "symbolsDB_crypted.zip");
                var progressVm = new Matrix.Shared.ViewModels.Views.ProgressBarPopupViewModel(false)
                {
                    CurrentItemName = "SymbolsDB",
                    CurrentTaskName = ResourceManager.GetString("Downloading", CultureInfo.CurrentCulture),
                };
                // The popup is up only for the download and is closed right after it, whether the
                // download succeeded or not.
                await navigationService.ShowRGPopupAsync("Matrix.View.Popup.ProgressBarPopup", progressVm);
                var downloadSymbolsDB = new Progress<float>(p =>
                {
                    // Progress arrives as a 0–100 percentage from DownloadFromBlobStorage, but the
                    // popup expects 0–1, so 25 becomes 0.25.
                    progressVm.ProgressValue = (float)p / (float)100;

                });
                var result = await DownloadFromBlobStorage($"Resources/symbolsDB_crypted.zip", symbolDbPath, downloadSymbolsDB);
                await navigationService.PopRGPopupAsync();
                if (!result)
                    return UpdateStatus.Failed;
                // The extracted file is expected at AppViewModel.Folder/symbolsDB.db. If it isn't
                // there, the copy block is skipped and the method still reports Completed.
                await App.Container.Resolve<IFileService>().UnZipFileInItsFolder("symbolsDB_crypted.zip", symbolDbPath);

                // target file in the root
                var sourceRootFile = Path.Combine(AppViewModel.Folder, "symbolsDB.db");
                if (File.Exists(sourceRootFile))
                {
                    // Copy the file to the Profiles folder
                    var profileOriginal = Path.Combine(AppViewModel.Folder, "Profiles", "symbolsDB.db");

                    // File.Copy without the overwrite flag throws when the target exists, so any
                    // existing copy is deleted first.
                    if (File.Exists(profileOriginal))
                        File.Delete(profileOriginal);

                    // If the Profiles folder itself doesn't exist, this copy throws and the method
                    // returns Failed.
                    File.Copy(sourceRootFile, profileOriginal);

                    // Find target folders under Profiles
                    var profilesDir = Path.Combine(AppViewModel.Folder, "Profiles");
                    var subDirs = Directory.GetDirectories(profilesDir);

                    // Every subfolder of Profiles gets its own copy, whether or not it had one
                    // before.
                    foreach (var dir in subDirs)
                    {
                        var targetPath = Path.Combine(dir, "symbolsDB.db");

                        if (File.Exists(targetPath))
                            File.Delete(targetPath);

                        File.Copy(sourceRootFile, targetPath);

                        // Delete auxiliary files if they exist
                        var shmFile = Path.Combine(dir, "symbolsDB.db-wal");
                        // Leftover SQLite write-ahead log and shared-memory files from the old
                        // database are removed so they aren't applied to the fresh copy.
                        if (File.Exists(shmFile))
                            File.Delete(shmFile);

                        var walFile = Path.Combine(dir, "symbolsDB.db-shm");
                        if (File.Exists(walFile))
                            File.Delete(walFile);
                    }

                    // Finally, delete the original symbolsDB.db in the root
                    if (File.Exists(sourceRootFile))
                        File.Delete(sourceRootFile);
                }

                if (File.Exists(symbolDbPath))
                    File.Delete(symbolDbPath);
            }
            catch (Exception e)
            {
                processErrors = 1;
            }
            #endregion DownloadSymbolDB

            // Reached only through the catch, which also pops the progress popup before reporting
            // Failed.
            if (processErrors == 1)
            {
                await navigationService.PopRGPopupAsync();
                return UpdateStatus.Failed;
            }
            return UpdateStatus.Completed;
        }

        /// <summary>
        /// Applies to versions up to 1.2.48.0. For each voice folder under Voices/Cereproc not
        /// already ending in _it-IT, it appends _it-IT to every file name before its extension,
        /// then to the folder name. For example, Voices/Cereproc/Voice1/v.lic becomes
        /// Voices/Cereproc/Voice1_it-IT/v_it-IT.lic. Files are renamed first because moving the
        /// folder changes their paths. If Voices/Cereproc doesn't exist, GetDirectories throws and
        /// the method returns Failed.
        /// </summary>
        private async Task<UpdateStatus> RenameCereprocFolders(Version oldVersion, IProgress<(float progressPercentage, string title, string description)> progress)
        {
            Matrix.Shared.Enums.UpdateStatus result = Matrix.Shared.Enums.UpdateStatus.Loading;
            if (oldVersion <= new Version("1.2.48.0"))
            {
                result = Matrix.Shared.Enums.UpdateStatus.Updating;
                try
                {
                    var cereprocFolders = Directory.GetDirectories(Path.Combine(AppViewModel.Folder, "Voices", "Cereproc"));
                    foreach (var folderPath in cereprocFolders)
                    {
                        var folderName = Path.GetFileName(folderPath);
                        // Folders that already carry the suffix are left alone, so a second run
                        // doesn't add it to them again.
                        if (folderName.EndsWith("_it-IT", StringComparison.OrdinalIgnoreCase))
                            continue;

                        // Rename files inside folder first
                        foreach (var filePath in Directory.GetFiles(folderPath))
                        {
                            var fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
                            var extension = Path.GetExtension(filePath);

                            var newFileName = fileNameWithoutExt + "_it-IT" + extension;
                            var newFilePath = Path.Combine(folderPath, newFileName);

                            // File.Move throws if the new name already exists, which stops the
                            // remaining folders and returns Failed.
                            File.Move(filePath, newFilePath);
                        }

                        // Rename the folder itself
                        var parentDir = Path.GetDirectoryName(folderPath);
                        var newFolderName = folderName + "_it-IT";
                        var newFolderPath = Path.Combine(parentDir, newFolderName);
                        Directory.Move(folderPath, newFolderPath);
                    }
                }
                catch (Exception e)
                {
                    return Matrix.Shared.Enums.UpdateStatus.Failed;
                }
                result = Matrix.Shared.Enums.UpdateStatus.Completed;
            }
            return result;
        }

        /// <summary>
        /// Applies to versions up to 1.2.34.0. After a single internet check, it asks whether to
        /// install SymbolStix. On Yes it downloads SymbolStix.zip into the app folder, unzips it
        /// there and deletes the archive. Answering No still returns Completed.
        /// </summary>
        private async Task<UpdateStatus> DownloadSymbolStix(Version oldVersion, IProgress<(float progressPercentage, string title, string description)> progress)
        {
            Matrix.Shared.Enums.UpdateStatus result = Matrix.Shared.Enums.UpdateStatus.Loading;
            if (oldVersion <= new Version("1.2.34.0"))
            {
                result = Matrix.Shared.Enums.UpdateStatus.Updating;
                while (!await CheckInternetConnection())
                {
                    result = Matrix.Shared.Enums.UpdateStatus.Failed;
                    return result;
                }
                var converter = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

                var title = converter.Convert("MatrixUpdateInProgressTitle", null, null, null).ToString();
                var message = converter.Convert("DoYouWantSymbolStix", null, null, null).ToString();
                var yes = converter.Convert("Yes", null, null, null).ToString();
                var no = converter.Convert("No", null, null, null).ToString();

                var res = await MainPage.DisplayAlert(title, message, yes, no);


                try
                {
                    if (res) {
                        string symbolStixPath = Path.Combine(AppViewModel.Folder, "SymbolStix.zip");
                        // No progress reporter is passed, so this download shows no progress.
                        if (!await DownloadFromBlobStorage($"Resources/SymbolStix.zip", symbolStixPath))
                            return UpdateStatus.Failed;
                        await App.Container.Resolve<IFileService>().UnZipFileInItsFolder("SymbolStix.zip", symbolStixPath);
                        if (File.Exists(symbolStixPath))
                        {
                            File.Delete(symbolStixPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    return UpdateStatus.Failed;
                }
                result = Matrix.Shared.Enums.UpdateStatus.Completed;
            }
            return result;
        }
        public async Task<UpdateStatus> DownloadNewUser(Version oldVersion, bool forceDownload = false, IProgress<(float progressPercentage, string title, string description)> progress = null)
        {
            var result = UpdateStatus.Loading;
            if (oldVersion <= new Version("1.1.31.0") | forceDownload)
            {
                result = UpdateStatus.Updating;
                UpdateProgressTitle = ResourceManager.GetString("UpdateInProgress", CultureInfo.CurrentCulture);
                UpdateProgressDescription = ResourceManager.GetString("DownloadUMTXFile", CultureInfo.CurrentCulture);
                // Writes the download fraction straight into the bar without StartUpdate's
                // scaling, so 40 percent sets 0.4.
                IProgress<float> umtxDownloadProgress = new Progress<float>(p =>
                {
                    UpdateProgressValue = p / 100f;
                });
                string umtxPath = string.Empty;
                try
                {
                    //download the New user .umtx from the server
                    umtxPath = await updateUserService.DownloadNewDialogUserFromHTTP(umtxDownloadProgress);
                    //if an error occurs, the umtx can't be downloaded so return the status as Failed
                    if (string.IsNullOrEmpty(umtxPath))
                    {
                        result = UpdateStatus.Failed;
                        return result;
                    }
                }
                catch (Exception e)
                {
                    result = UpdateStatus.Failed;
                    return result;
                }

                //import the new user, if an issue occurs, then it will return null
                var newUser = await updateUserService.TryToImportUser(umtxPath);
                if (newUser == null)
                {
                    result = UpdateStatus.Failed;
                    return result;
                }

                //if any user exists in the database plus the one just imported..
                var allUsers = await userRepository.GetAllAsync();
                if (newUser != null)
                {
                    // Excludes the freshly imported user, so the prompt only appears when there is
                    // someone else to copy from.
                    var filteredUsers = allUsers?.Where(element => element.ID != newUser.ID);
                    if (filteredUsers?.Any() == true)
                    {
                        //it asks the user if wants to copy the preference from other users setting them in the new one
                        string yes = ResourceManager.GetString("Yes", CultureInfo.CurrentCulture);
                        string no = ResourceManager.GetString("No", CultureInfo.CurrentCulture);
                        string title = ResourceManager.GetString("News!", CultureInfo.CurrentCulture);
                        string message = ResourceManager.GetString("ImportUserSettingsMessage", CultureInfo.CurrentCulture);

                        if (await MainPage.DisplayAlert(title, message, yes, no))
                        {
                            //the selected user is null in case of No is selected
                            var selectedUser = await navigationService.ShowPopupAsync(new UserListPopup(filteredUsers)) as User;
                            if (selectedUser != null)
                            {
                                var userSettings = selectedUser.UserSettings;
                                // A selected user with blank settings ends the step as Completed
                                // without touching the new user.
                                if (string.IsNullOrWhiteSpace(userSettings))
                                {
                                    result = UpdateStatus.Completed;
                                    return result;
                                }
                                // Only UserSettings is copied; the new user keeps its other
                                // fields, and the change is saved under its ID.
                                newUser.UserSettings = userSettings;
                                await userRepository.UpdateAsync(newUser.ID, newUser);
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Applies to versions up to 1.1.40.0. It requires an internet connection, asks
        /// ResourcesToDownloadViewModel for its asset list, and downloads and unzips the archive of
        /// each asset in the Dictionaries group. If no group has that name, group is null and the
        /// loop throws, which UpdateMatrixFile's catch turns into Failed. The first failed download
        /// stops the remaining ones.
        /// </summary>
        private async Task<UpdateStatus> downloadDictionaries(Version oldVersion, IProgress<(float progressPercentage, string title, string description)> progress = null)
        {
            var result = UpdateStatus.Loading;
            //if the version is 1.1.40.0 or older, downloads the new dictionaries
            if (oldVersion <= new Version("1.1.40.0"))
            {
                result = UpdateStatus.Updating;

                //check for internet connection
                while (!await CheckInternetConnection())
                {
                    result = UpdateStatus.Failed;
                    return result;
                }

                //The Resource vm gets the list of the dictionaries
                var vm = new Matrix.Shared.ViewModels.Views.ResourcesToDownloadViewModel();
                await vm.InitializeAsync(null);
                var group = vm.AssetGroups.FirstOrDefault(g => g.Name == "Dictionaries");

                //for each dictionary needed
                foreach (var asset in group.Assets)
                {
                    // The blob name comes from the asset's file name without its extension, so an
                    // asset named it_dict.db is fetched as Resources/it_dict.zip.
                    var filename = Path.GetFileNameWithoutExtension(asset.FileName);
                    var zipName = filename + ".zip";
                    string blobSource = $"Resources/{zipName}";
                    // Destination path for the downloaded zip
                    string zipToDownload = asset.DestinationPath;
                    try
                    {
                        var progressVm = new Matrix.Shared.ViewModels.Views.ProgressBarPopupViewModel(true)
                        {
                            CurrentItemName = filename,
                            CurrentTaskName = ResourceManager.GetString("Downloading", CultureInfo.CurrentCulture),
                        };
                        //create the Progress bar
                        var downloadDitProgress = new Progress<float>(p =>
                        {
                            // Converts the 0–100 percentages into the 0–1 value the progress view
                            // model holds.
                            progressVm.ProgressValue = ((float)p) / ((float)100);
                        });
                        //if the downloading fails, it escapes instantly.
                        if (await DownloadFromBlobStorage(blobSource, zipToDownload, downloadDitProgress))
                        {
                            // Unzips using the archive's file name and the path it was downloaded
                            // to.
                            await App.Container.Resolve<IFileService>().UnZipFileInItsFolder(zipName, zipToDownload);
                        }
                        else
                        {
                            result = UpdateStatus.Failed;
                            return result;
                        }
                    }
                    catch (Exception e)
                    {
                        result = UpdateStatus.Failed;
                        return result;
                    }

                    // After extraction, removes any root copy of the dictionary database from the
                    // app folder, along with its zip and its SQLite -shm and -wal side files, if
                    // present.
                    var dictionaryDBPath = Path.Combine(AppViewModel.Folder, filename + ".db");
                    if (File.Exists(dictionaryDBPath))
                        File.Delete(dictionaryDBPath);
                    //delete the zip file
                    var zipDictionaryPath = Path.Combine(AppViewModel.Folder, zipName);
                    if (File.Exists(zipDictionaryPath))
                        File.Delete(zipDictionaryPath);
                    //delete the db-shm file
                    var shmFile = Path.Combine(AppViewModel.Folder, filename + ".db-shm");
                    if (File.Exists(shmFile))
                        File.Delete(shmFile);
                    //delete the db-wal file
                    var walFile = Path.Combine(AppViewModel.Folder, filename + ".db-wal");
                    if (File.Exists(walFile))
                        File.Delete(walFile);
                }
                result = UpdateStatus.Completed;
            }
            return result;
        }

        /// <summary>
        /// Treats the network as available when a GET through FileDownloader.OnFileServer answers
        /// within 5 seconds with success or 404; a 404 still proves a server responded. Any
        /// exception, including the timeout, gives false.
        /// </summary>
        async Task<bool> CheckInternetConnection()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5);
                    var response = await client.GetAsync(Matrix.Shared.Services.Utility.FileDownloader.OnFileServer("https://google.com/"));
                    return response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Streams a blob to destinationPath, creating its folder if needed and overwriting any
        /// existing file, and returns true on success. Any failure, including a non-success status,
        /// returns false and can leave a partial file behind.
        /// </summary>
        private async Task<bool> DownloadFromBlobStorage(string sourcePath, string destinationPath, IProgress<float> progress = null)
        {
            try
            {
                var dir = Path.GetDirectoryName(destinationPath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                string url = Matrix.Shared.Services.Utility.FileDownloader.OnFileServer(BLOB_BASE_URL + sourcePath);


                // ResponseHeadersRead returns as soon as headers arrive, so the body is copied in
                // 8 KB chunks instead of being buffered whole in memory.
                using (var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();
                    // Without a Content-Length header the total is unknown, so no progress is
                    // reported.
                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    var canReportProgress = totalBytes != -1 && progress != null;

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        long totalRead = 0;
                        var buffer = new byte[8192];
                        bool isMoreToRead = true;
                        do
                        {
                            var read = await contentStream.ReadAsync(buffer, 0, buffer.Length);

                            if (read == 0)
                            {
                                isMoreToRead = false;
                            }
                            else
                            {
                                await fileStream.WriteAsync(buffer, 0, read);
                                totalRead += read;
                                if (canReportProgress)
                                {
                                    // Gives a whole-number percent from long arithmetic: 3,000 of
                                    // 12,000 bytes gives 300,000 / 12,000 = 25. Multiplying before
                                    // dividing keeps the precision that dividing first would lose.
                                    var percentage = ((totalRead * 100) / totalBytes);
                                    progress.Report(percentage);
                                }
                            }
                        }
                        while (isMoreToRead);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Applies to versions up to 1.1.45.0. If the app folder has no EBWebView directory, it
        /// creates an empty one and returns Completed without touching profiles. Otherwise, for
        /// each user, it deletes Profiles/&lt;ID&gt;/EBWebView if present, calls CopyFolderTo with
        /// the shared EBWebView folder and that profile path, and reports one step per user.
        /// </summary>
        private async Task<UpdateStatus> copyUserBrowserData(Version oldVersion, IProgress<(float progressPercentage, string title, string description)> progress = null)
        {
            var result = UpdateStatus.Loading;
            if (oldVersion <= new Version("1.1.45.0"))
            {

                result = UpdateStatus.Updating;
                var localFolderPath = AppViewModel.Folder;
                var ebWebViewPath = Path.Combine(localFolderPath, "EBWebView");

                if (!Directory.Exists(ebWebViewPath))
                {
                    Directory.CreateDirectory(ebWebViewPath);
                    result = UpdateStatus.Completed;
                    return result;
                }

                var folderManager = DependencyService.Get<IFolderManager>();

                var allUsers = await userRepository.GetAllAsync();
                var usersCount = allUsers.Count();

                // result is set inside the lambda; awaiting the task ensures it is written before
                // being returned.
                await Task.Run(async () =>
                {
                    for (int i = 0; i < usersCount; i++)
                    {
                        var user = allUsers.ElementAt(i);
                        //precompute and pass to the task the folder path
                        var oldUserDataPath = Path.Combine(localFolderPath, "Profiles", user.ID, "EBWebView");

                        if (Directory.Exists(oldUserDataPath))
                            await folderManager.DeleteFolderAsync(oldUserDataPath);

                        folderManager.CopyFolderTo(ebWebViewPath, oldUserDataPath);

                        // Reports the fraction of users handled, with the user's name as
                        // description: the second of four users reports 2/4 = 0.5.
                        var progressTuple = ((float)(i + 1) / usersCount, "Matrix resources", user.Name);
                        progress.Report(progressTuple);

                    }
                    result = UpdateStatus.Completed;
                });
            }
            return result;
        }
        /// <summary>
        /// Applies to versions up to 1.2.20.0. For every user it creates the profile folder keyed
        /// by ID, with a CustomSymbols subfolder. It also creates folders named after the user
        /// under the documents, pictures, videos and music profile roots from IFolderManager. Runs
        /// on a worker thread and reports one step per user.
        /// </summary>
        private async Task<UpdateStatus> CreateMissingUserFolders(Version oldVersion, IProgress<(float progressPercentage, string title, string description)> progress)
        {
            var result = UpdateStatus.Loading;
            if (oldVersion <= new Version("1.2.20.0"))
            {
                result = UpdateStatus.Updating;
                var allUsers = await userRepository.GetAllAsync();
                var usersCount = allUsers.Count();
                var folderManager = DependencyService.Get<IFolderManager>();
                await Task.Run(async () =>
                {
                    for (int i = 0; i < usersCount; i++)
                    {
                        var newUser = allUsers.ElementAt(i);
                        // Null entries are skipped without a progress report.
                        if (newUser != null)
                        {
                            Matrix.Shared.Utility.UtilityMethods.CreateProfileFolder(newUser.ID);
                            Matrix.Shared.Utility.UtilityMethods.CreateProfileFolder(System.IO.Path.Combine(newUser.ID, "CustomSymbols"));
                            await folderManager.CreateFolderAsync(folderManager.GetDocumentsMatrixProfilesFolderPath(), newUser.Name);
                            await folderManager.CreateFolderAsync(folderManager.GetPicturesMatrixProfilesFolderPath(), newUser.Name);
                            await folderManager.CreateFolderAsync(folderManager.GetVideosMatrixProfilesFolderPath(), newUser.Name);
                            await folderManager.CreateFolderAsync(folderManager.GetMusicMatrixProfilesFolderPath(), newUser.Name);

                            var progressTuple = ((float)(i + 1) / usersCount, "Matrix resources", newUser.Name);
                            progress.Report(progressTuple);

                        }
                    }
                    result = UpdateStatus.Completed;
                });
            }
            return result;
        }
        /// <summary>
        /// Clears the visible progress before rerunning StartUpdate from the start, so the bar
        /// begins again at 0 rather than where the failed run stopped. The whole chain is repeated,
        /// and the version gates again decide which steps run.
        /// </summary>
        private void restartUpdate(object arg)
        {
            if (arg is not Version v)
                return;
            UpdateProgressTitle = null;
            UpdateProgressDescription = null;
            UpdateProgressValue = 0;
            StartUpdate(v);
        }

        private void closeMatrix(object arg)
        {
            // Resolved at call time through Xamarin.Forms' DependencyService rather than passed in
            // like the constructor's services.
            var pageManager = DependencyService.Get<IPageManager>();
            pageManager.CloseCurrentApp(true);
        }

        #endregion //Methods
    }
}
