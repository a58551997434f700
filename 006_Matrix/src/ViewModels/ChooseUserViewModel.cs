/*
 * Drives the user selection screen. It lists users from the user repository and lets the person
 * add, edit, delete, search and import them. It also fetches user files and per-language
 * dictionary and symbol databases from a blob storage container over HTTP. Selecting a user is the
 * hub: the SelectedUser setter stores the user as current, creates its folders and starts loading
 * its databases, which come from a shared local copy or a downloaded zip. Every download goes
 * through DownloadFromBlobStorage, which streams to a file and reports percent progress that
 * callers scale to 0–1 for a progress popup. Login then reads the selected user's starting set to
 * choose the first structure and its starting grid.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces.Services.Core;
using Matrix.Shared.Interfaces.Services.Utility;
using Matrix.Shared.Models;
using Matrix.Shared.Services;
using Matrix.Shared.Services.Utility;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.Views;
using Matrix.View.Editor;
using Matrix.View.Player;
using Matrix.View.Popup;
using Matrix.View.Popup.WaitingPopups;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Grid = Matrix.Shared.Models.Grid;
using Command = Xamarin.Forms.Command;

namespace Matrix.ViewModels
{
    /// <summary>
    /// The base constructor receives navigationService, currentStateService and userRepository, and
    /// the methods below use them without declaring their own fields. AddCommand, DeleteCommand and
    /// EditCommand are also not declared here, yet the constructor assigns them.
    /// </summary>
    internal class ChooseUserViewModel : EditorBaseViewModel
    {
        #region Properties &  Attributes
        readonly IGenericRepository<StructureSet> structureSetRepository;
        readonly IGenericRepository<Structure> structuresRepository;
        readonly IGenericRepository<Grid> gridRepository;

        readonly IUserService userService;
        readonly IStyleService cellStyleService;
        readonly IUpdateUserService updateUserService;

        /// <summary>
        /// Relative source paths such as "Resources/x.zip" are appended to this prefix in
        /// DownloadFromBlobStorage, and the result is passed through FileDownloader.OnFileServer
        /// before the request.
        /// </summary>
        private const string BLOB_BASE_URL = "https://filestorage.example/content-files/";

        public Command DownloadUserCommand { get; protected set; }
        public Command CheckUpdatesCommand { get; protected set; }
        public Command ImportUserCommand { get; protected set; }
        public Command SearchCommand { get; protected set; }
        public Command GoToSettingsCommand { get; protected set; }
        public Command LoginCommand { get; protected set; }
        ObservableCollection<User> users;
        User selectedUser;
        private ResourceManager resourceManager { get; set; }
        /// <summary>
        /// Resolved once from the Xamarin DependencyService global instance. It owns the four
        /// per-user documents, pictures, videos and music folders, which are keyed by user name
        /// rather than by ID.
        /// </summary>
        private IFolderManager folderManager { get; set; } = DependencyService.Get<IFolderManager>(DependencyFetchTarget.GlobalInstance);
        /// <summary>
        /// One client serves every blob download, with a 30-minute timeout instead of HttpClient's
        /// 100-second default, so a large zip can keep streaming for up to half an hour.
        /// CheckInternetConnection does not use it; that method builds its own short-lived client.
        /// </summary>
        private HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromMinutes(30) };
        public ObservableCollection<User> Users
        {
            get => users;
            set
            {
                SetProperty(ref users, value);
            }
        }
        public User SelectedUser
        {
            get => selectedUser;
            set
            {
              
                // The callback's order matters. The current state must hold the user before
                // LoadDBs runs, because LoadPredictionDB reads CurrentUserSettings and
                // LoadSymbolsDB builds its target path from CurrentUser.ID. LoadDBs is async void,
                // so the callback returns before any database prompt or download finishes.
                SetProperty(ref selectedUser, value, onChanged: async () =>
                {
                    await currentStateService.SetCurrentUser(value);
                    await CreateUserFolders(value);
                    this.LoadDBs(value);
                });
            }
        }

        #endregion
        #region Sharing
        #endregion

        #region UI
        #endregion

        #region Flow Control
        #endregion

        #region Methods
        /// <summary>
        /// Stores the injected repositories and services and builds a ResourceManager over the
        /// resource set in the assembly that contains TranslateExtension. It also wires every
        /// command and subscribes to the favorite-flag event, which Dispose later removes.
        /// </summary>
        public ChooseUserViewModel(
          IGenericRepository<User> userRepository,
          IGenericRepository<StructureSet> structureSetRepository,
          IGenericRepository<Structure> structuresRepository,
          IGenericRepository<Grid> gridRepository,
          ICurrentStateService currentStateService,
          INavigationService navigationService,
          IUserService userService,
          IStyleService cellStyleService,
          IUpdateUserService updateUserService) : base(navigationService, currentStateService, userRepository)
        {
            this.structureSetRepository = structureSetRepository;
            this.structuresRepository = structuresRepository;
            this.gridRepository = gridRepository;
            this.userService = userService;
            this.cellStyleService = cellStyleService;
            this.updateUserService = updateUserService;
            resourceManager = new ResourceManager("Matrix.Resources.Resource",
                                                                typeof(Matrix.Helpers.TranslateExtension).GetTypeInfo().Assembly);
            // The lambdas for Edit, Search and CheckUpdates discard the returned Task, so the
            // command returns as soon as the first await is reached in each of them.
            AddCommand = new Command(async (a) => await add(a));
            DeleteCommand = new Command((a) => delete(a));
            EditCommand = new Command((a) => Edit(a));
            ImportUserCommand = new Command((a) => import(a));
            CheckUpdatesCommand = new Command((a) => CheckUpdates(a));
            // The command parameter is ignored here, and the picker opens with its cancel button
            // because hasCancelButton defaults to true.
            DownloadUserCommand = new Command((a) => promptToDownloadMatrixUserAsync());
            SearchCommand = new Command((a) => Search(a));
            GoToSettingsCommand = new Command((a) => GoToSettings(a));
            LoginCommand = new Command(async () => loginAsync());
            // Keeps the IsFavoriteUser flags on the listed User objects in step with the service.
            // Dispose unsubscribes with the same handler.
            userService.OldUserIsFavoriteFlagChanged += UserService_UserIsFavoriteFlagChanged;
        }

        /// <summary>
        /// Moves the favorite mark between users. It clears the flag on the user whose ID matches
        /// the event's old value and sets it on the one matching the new value. Both lookups search
        /// the current Users, which after a Search may hold only a filtered subset.
        /// </summary>
        private void UserService_UserIsFavoriteFlagChanged(object sender, PropertyValueChangedEventArgs<string> e)
        {
            // An old or new favorite ID that is not in Users is skipped.
            var oldFavorite = Users.FirstOrDefault(x => x.ID == e.OldValue);
            if (oldFavorite != null)
                oldFavorite.IsFavoriteUser = false;
            var newFavorite = Users.FirstOrDefault(x => x.ID == e.NewValue);
            if (newFavorite != null)
                newFavorite.IsFavoriteUser = true;
        }

        /// <summary>
        /// Users are loaded first so the final lookup can find the current user. On a first
        /// installation, initial data is fetched and the user picker opens without a cancel button.
        /// The current user is then looked up by ID, so SelectedUser becomes the instance inside
        /// Users; if no ID matches, null is assigned.
        /// </summary>
        public override async Task InitializeAsync(object parameter)
        {
            await loadAllUsersAsync();
            await base.InitializeAsync(parameter);
            if (AppViewModel.App.FirstInstallation)
            {
                await FileDownloader.DownloadInitialData(true, true, true, true);
                await promptToDownloadMatrixUserAsync(false);
            }
            // The flag is cleared whether or not the branch ran, so a later InitializeAsync on
            // this App instance skips the initial download.
            AppViewModel.App.FirstInstallation = false;
            if (currentStateService.CurrentUser != null)
                SelectedUser = Users.FirstOrDefault(x => x.ID == currentStateService.CurrentUser.ID);
        }
        public async void GoToSettings(object a)
        {
            // Reads SelectedUser.ID, so a user must already be selected when the settings command
            // fires.
            await navigationService.ShowRGPopupAsync<SettingsPopup>(new SettingsPopup(this.SelectedUser.ID));
        }
        /// <summary>
        /// Pushes the image chooser over this view through the app-wide popup navigation command. A
        /// fresh ImageManagementViewModel resolved from the container serves as the popup's
        /// context.
        /// </summary>
        public void GoToChooseImage()
        {
            AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo()
            {
                Command = Commands.PopupNavigationPush,
                NavigationParent = "Matrix.View.Editor.ChooseUserView",
                NavigationTarget = "Matrix.View.Popup.ChooseImagePopup",
                Context = App.Container.Resolve<ImageManagementViewModel>()
            });
        }
        /// <summary>
        /// Maps the prediction language to a database file name and its full path inside the given
        /// directory. For example, English with directory P yields (P/Dictionary_ENU.db,
        /// Dictionary_ENU.db). A language with no case leaves both values at their initial
        /// string.Empty.
        /// </summary>
        private (string path, string dbName) getFullPredictionDBPath(Language language, string predictionDBDirectory)
        {
            var dbNamePredicted = string.Empty;
            var dictionaryPath = string.Empty;
            switch (language)
            {
                case Language.Italiano:
                    dbNamePredicted = "Dictionary_ITA.db";
                    dictionaryPath = Path.Combine(predictionDBDirectory, dbNamePredicted);
                    break;
                case Language.English:
                    dbNamePredicted = "Dictionary_ENU.db";
                    dictionaryPath = Path.Combine(predictionDBDirectory, dbNamePredicted);
                    break;
                case Language.Français:
                    dbNamePredicted = "Dictionary_FRA.db";
                    dictionaryPath = Path.Combine(predictionDBDirectory, dbNamePredicted);
                    break;
                case Language.Deutsch:
                    dbNamePredicted = "Dictionary_DEU.db";
                    dictionaryPath = Path.Combine(predictionDBDirectory, dbNamePredicted);
                    break;
                case Language.Español:
                    dbNamePredicted = "Dictionary_ESN.db";
                    dictionaryPath = Path.Combine(predictionDBDirectory, dbNamePredicted);
                    break;
                case Language.Русский:
                    dbNamePredicted = "Dictionary_RUS.db";
                    dictionaryPath = Path.Combine(predictionDBDirectory, dbNamePredicted);
                    break;
            }

            return (dictionaryPath, dbNamePredicted);
        }
        /// <summary>
        /// Finds the prediction database in three steps. It first looks for the per-user file in
        /// Profiles/userID. If that is absent, it copies the shared file from Profiles. If the
        /// shared file is also absent, it hands off to HandleMissingPredictionDB. The prediction
        /// engine's Init is called after all three steps, whether or not a file was found. The
        /// language comes from the current user's settings rather than from newUser.
        /// </summary>
        private async Task LoadPredictionDB(User newUser, bool forceDownload = false)
        {
            if (newUser == null)
                return;
            var language = currentStateService.CurrentUserSettings.UserPredictionLanguage;
            var predictionDBDirectory = Path.Combine(AppViewModel.Folder, "Profiles", newUser.ID);
            (string path, string dbName) = getFullPredictionDBPath(language, predictionDBDirectory);

            var predictionDBPath = path;
            var predictionDBName = dbName;
            if (!File.Exists(predictionDBPath))
            {
                // Holds the full path of the shared database file directly in Profiles, one level
                // above the per-user folders. It serves both as the copy source and as the
                // location where the downloaded zip is extracted.
                var basePredictionDBDirectory = Path.Combine(Path.Combine(AppViewModel.Folder, "Profiles"), predictionDBName);
                if (File.Exists(basePredictionDBDirectory))
                    File.Copy(basePredictionDBDirectory, predictionDBPath);
                else
                {
                    await HandleMissingPredictionDB(basePredictionDBDirectory, predictionDBPath, predictionDBName, forceDownload);
                }
            }
            Xamarin.Forms.DependencyService.Get<IPredictionEngine>().Init();
        }
        /// <summary>
        /// Acts only when ISymbolsService.Init returns false. It then fetches symbolsDB.db into
        /// LocalApplicationData/Profiles/currentUserID and calls Init once more. The target folder
        /// comes from currentStateService.CurrentUser, so the current user must be set before this
        /// runs.
        /// </summary>
        private async Task LoadSymbolsDB(User newUser, bool forceDownload = false)
        {
            if (newUser == null)
                return;
            var symbolsService = App.Container.Resolve<ISymbolsService>();
            if (!symbolsService.Init())
            {
                var symbolDBName = "symbolsDB.db";
                var basePredictionDBDirectory = Path.Combine(AppViewModel.Folder, "Profiles", symbolDBName);
                var finalPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Profiles", currentStateService.CurrentUser.ID, symbolDBName);

                await HandleMissingPredictionDB(basePredictionDBDirectory, finalPath, symbolDBName, forceDownload);
                App.Container.Resolve<ISymbolsService>().Init();
            }
        }
        /// <summary>
        /// Runs the two loaders one after the other, prediction first and symbols second, so their
        /// prompts and downloads never overlap.
        /// </summary>
        private async void LoadDBs(User newUser, bool forceDownload = false)
        {
            await LoadPredictionDB(newUser, forceDownload);
            await LoadSymbolsDB(newUser, forceDownload);
        }

        /// <summary>
        /// downloadedAsset is the shared path where the extracted database is expected, and
        /// predictionDBPath is the per-user destination. Unless forceDownload is set, the user is
        /// asked a localized yes/no question first. Then connectivity is checked, the zip is
        /// downloaded and unzipped, and the file is copied into place. Any exception is caught and
        /// dropped, so a failed download leaves the destination file missing.
        /// </summary>
        private async Task HandleMissingPredictionDB(string downloadedAsset, string predictionDBPath, string predictionDBName, bool forceDownload = false)
        {
            var ret = true;
            var translateConv = Application.Current.Resources[nameof(TranslateConverter)] as TranslateConverter;
            if (!forceDownload)
            {
                var title = translateConv.Convert("Error", null, null, null).ToString();
                var message = translateConv.Convert("DoYouWantDictionary", null, null, null).ToString();
                var strYes = translateConv.Convert("Yes", null, null, null).ToString();
                var strNo = translateConv.Convert("No", null, null, null).ToString();
                ret = await MainPage.DisplayAlert(title, message, strYes, strNo);
            }
            // A "No" answer, or a failed reachability check, returns before any download is
            // attempted.
            if (ret == false || false == await CheckInternetConnection())
                return;

            var dbNameWithoutExtension = Path.GetFileNameWithoutExtension(predictionDBName);
            var zipName = dbNameWithoutExtension + ".zip";
            var localFolderToDownload = "Resources/" + zipName;
            // Example: predictionDBName "Dictionary_ENU.db" with downloadedAsset
            // ".../Profiles/Dictionary_ENU.db" gives zipName "Dictionary_ENU.zip", remote path
            // "Resources/Dictionary_ENU.zip" and local zip ".../Profiles/Dictionary_ENU.zip".
            // Replace swaps every occurrence of the database name in the path.
            var zipToDownload = downloadedAsset.Replace(predictionDBName, zipName);

            try
            {
                // Create the ViewModel
                var progressPopupViewModel = new ProgressBarPopupViewModel(true)
                {
                    CurrentItemName = dbNameWithoutExtension,
                    CurrentTaskName = translateConv.Convert("Downloading", null, null, null).ToString()
                };
                // DownloadFromBlobStorage reports values from 0 to 100, and dividing by 100 maps
                // them to the 0–1 range of ProgressValue. Progress<T> posts each report to the
                // synchronization context captured when it is created.
                IProgress<float> progress = new Progress<float>((p) =>
                {
                    progressPopupViewModel.ProgressValue = (p / 100);
                });
                var downloadStatus = await DownloadFromBlobStorage(localFolderToDownload, zipToDownload, progress);
                if (downloadStatus)
                {
                    // The zip is extracted next to itself. The copy then expects the archive to
                    // have produced downloadedAsset; if it did not, File.Copy throws and the catch
                    // ends the method.
                    await App.Container.Resolve<IFileService>().UnZipFileInItsFolder(zipName, zipToDownload, null);
                    System.IO.File.Copy(downloadedAsset, predictionDBPath);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Delegates to the platform's IMatrixUpdater. Any exception from the update is caught and
        /// dropped.
        /// </summary>
        private async Task CheckUpdates(object a)
        {
            try
            {
                await DependencyService.Get<IMatrixUpdater>().Update();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows a loading popup and builds the remote folder from the three-letter language of
        /// App.Culture. It lists .umtx files there, retrying when none are found. It then closes
        /// the loading popup and either reports that nothing was found or opens a picker. A chosen
        /// file is downloaded and imported.
        /// </summary>
        private async Task promptToDownloadMatrixUserAsync(bool hasCancelButton = true)
        {
            await navigationService.ShowRGPopupAsync<LoadingPopup>(new LoadingPopup("", "", ""));

            List<string> availableFiles = null;
            string remoteDirectory = string.Empty;

            try
            {
                // Setting CurrentCulture also affects the later resourceManager lookups that pass
                // CultureInfo.CurrentCulture. Example: culture "it-IT" has
                // ThreeLetterWindowsLanguageName "ITA", giving remoteDirectory
                // "Resources/Users-umtx/ITA/".
                CultureInfo.CurrentCulture = new CultureInfo(App.Culture);
                string language = CultureInfo.CurrentCulture.ThreeLetterWindowsLanguageName.ToUpper();
                remoteDirectory = $"Resources/Users-umtx/{language}/";
                
                // Makes up to three listing attempts, i = 0, 1 and 2. It waits one second only
                // after the first two empty results, so the worst case is three listings and two
                // seconds of delay. ListBlobFilesAsync returns an empty list on error, which
                // counts here as a failed attempt.
                for (int i = 0; i < 3; i++)
                {
                    availableFiles = await ListBlobFilesAsync(remoteDirectory, ".umtx");
                    if (availableFiles != null && availableFiles.Any())
                        break;
                    
                    if (i < 2)
                        await Task.Delay(1000);
                }

                // The loading popup is closed before either the not-found alert or the file picker
                // appears.
                await navigationService.PopRGPopupAsync();

                if (availableFiles == null || !availableFiles.Any())
                {
                    var translateConv = Application.Current.Resources[nameof(TranslateConverter)] as TranslateConverter;
                    var title = translateConv.Convert("UserFilesNotFoundTitle", null, null, null).ToString();
                    var message = translateConv.Convert("UserFilesNotFoundMessage", null, null, null).ToString();
                    var ok = translateConv.Convert("Ok", null, null, null).ToString();

                    await Application.Current.MainPage.DisplayAlert(title, message, ok);
                    return;
                }

                var translateConvLocalized = Application.Current.Resources[nameof(TranslateConverter)] as TranslateConverter;
                var title2 = translateConvLocalized.Convert("SelectUserToDownload", null, null, null).ToString();
                var popup = new SelectUserFilePopup(title2, availableFiles, hasCancelButton);
                await navigationService.ShowPopupAsync<SelectUserFilePopup>(popup);

                // The picker's PopupClosedTask completes with the chosen file name. A null or
                // empty name means the person closed the picker without choosing, and nothing is
                // downloaded.
                string selectedFileNameToImport = await popup.PopupClosedTask;
  
                if (string.IsNullOrEmpty(selectedFileNameToImport))
                    return;
                await DownloadAndImportMatrixUserAsync(selectedFileNameToImport, remoteDirectory);
            }
            catch (Exception ex)
            {
                // A failure anywhere in the try ends in a PopRGPopupAsync call, with no message
                // shown.
                await navigationService.PopRGPopupAsync();
            }
        }

        /// <summary>
        /// Returns false only when the download yields no local file. Otherwise it imports through
        /// updateUserService, reloads Users from the repository and selects the imported user. That
        /// selection runs the setter, which sets the current user, creates folders and loads
        /// databases.
        /// </summary>
        private async Task<bool> DownloadAndImportMatrixUserAsync(string fileNameToDownload, string remoteDirectory)
        {
            string localFile = await DownloadSelectedUserFromBlob(fileNameToDownload, remoteDirectory);
            
            if (string.IsNullOrEmpty(localFile))
                return false;

            var insertedUser = await updateUserService.TryToImportUser(localFile);
            await loadAllUsersAsync();
            // The assigned instance is the one returned by TryToImportUser, not the matching
            // object inside the reloaded Users.
            SelectedUser = insertedUser;
            return true;
        }

        /// <summary>
        /// Shows a progress popup for the chosen file and downloads it into AppViewModel.Folder
        /// under the same file name. It then pops the popup and returns the local path, or
        /// string.Empty when the download reported failure or an exception occurred.
        /// </summary>
        private async Task<string> DownloadSelectedUserFromBlob(string fileName, string remoteDirectory)
        {
            try
            {
                var vm = new ProgressBarPopupViewModel(false)
                {
                    CurrentItemName = fileName,
                    CurrentTaskName = resourceManager.GetString("UpdateInProgress", CultureInfo.CurrentCulture)
                };

                await navigationService.ShowRGPopupAsync("Matrix.View.Popup.ProgressBarPopup", vm);

                IProgress<float> progress = new Progress<float>((p) =>
                {
                    vm.ProgressValue = (p / 100);
                });

                // TrimEnd removes the trailing slash before one is added, so
                // "Resources/Users-umtx/ITA/" and "a.umtx" join as
                // "Resources/Users-umtx/ITA/a.umtx" without a double slash.
                string sourcePath = $"{remoteDirectory.TrimEnd('/')}/{fileName}";
                string destinationPath = Path.Combine(AppViewModel.Folder, fileName);
                
                bool downloadStatus = await DownloadFromBlobStorage(sourcePath, destinationPath, progress);
                await navigationService.PopRGPopupAsync();

                return downloadStatus ? destinationPath : string.Empty;

            }
            catch (Exception ex)
            {
                await navigationService.PopRGPopupAsync();
                return string.Empty;
            }
        }
        /// <summary>
        /// Builds the name Dialog_LANG.umtx from the current culture's three-letter Windows
        /// language name, for example Dialog_ITA.umtx. It downloads that file into
        /// AppViewModel.Folder and returns the local path, or string.Empty on failure. The progress
        /// view model is filled in, but no popup is shown here.
        /// </summary>
        public async Task<string> downloadNewDialogUserFromFTP()
        {
            try
            {
                ProgressBarPopupViewModel vm = new ProgressBarPopupViewModel(true);
                vm.CurrentItemName = resourceManager.GetString("DownloadUMTXFile", CultureInfo.CurrentCulture);
                

                vm.CurrentTaskName = resourceManager.GetString("UpdateInProgress", CultureInfo.CurrentCulture);

                IProgress<float> progress = new Progress<float>((p) =>
                {
                    vm.ProgressValue = (p / 100);
                });

                var culture = CultureInfo.CurrentCulture;
                string language = culture.ThreeLetterWindowsLanguageName.ToUpper();
                string fileName = "Dialog_" + language;

                string sourcePath = $"Resources/Users-umtx/{fileName}.umtx";
                string destinationPath = Path.Combine(AppViewModel.Folder, $"{fileName}.umtx");

                bool downloadStatus = await DownloadFromBlobStorage(sourcePath, destinationPath, progress);
                return downloadStatus ? destinationPath : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Uses a separate client with a 5-second timeout to GET the file server root. Any 2xx
        /// answer or a 404 counts as reachable, since either means the server responded. A timeout,
        /// DNS failure or other exception returns false.
        /// </summary>
        private async Task<bool> CheckInternetConnection()
        {
            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(5);
                    var response = await client.GetAsync(FileDownloader.OnFileServer("https://filestorage.example/"));
                    return response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.NotFound;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the container with the given prefix and no credentials passed to the client. It
        /// keeps only direct children whose names end with the extension, compared
        /// case-insensitively. Example: for "Resources/Users-umtx/ITA", the blob
        /// "Resources/Users-umtx/ITA/a.UMTX" yields "a.UMTX" and is kept, while
        /// ".../ITA/old/b.umtx" yields "old/b.umtx" and is skipped. On an exception, the names
        /// gathered so far are returned.
        /// </summary>
        private async Task<List<string>> ListBlobFilesAsync(string directory, string extension)
        {
            List<string> files = new List<string>();
            
            try
            {
                var containerClient = new Azure.Storage.Blobs.BlobContainerClient(
                    new Uri(FileDownloader.OnFileServer("https://filestorage.example/content-files")));

                if (!directory.EndsWith("/"))
                    directory += "/";

                await foreach (var blob in containerClient.GetBlobsAsync(Azure.Storage.Blobs.Models.BlobTraits.None, Azure.Storage.Blobs.Models.BlobStates.None, directory, default))
                {
                    string fileName = blob.Name.Substring(directory.Length);
                    if (!fileName.Contains("/") && fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        files.Add(fileName);
                    }
                }
            }
            catch (Exception)
            {
            }

            return files;
        }

        // IProgress<float> provides Value from 0 to 100
        private async Task<bool> DownloadFromBlobStorage(string sourcePath, string destinationPath, IProgress<float> progress = null)
        {
            // Creates the destination folder if needed, then requests with ResponseHeadersRead so
            // the body is streamed in 8 KB chunks instead of buffered in memory. A non-success
            // status throws in EnsureSuccessStatusCode, and any exception returns false.
            // FileMode.Create overwrites an existing file.
            try
            {
                string destinationDirectory = Path.GetDirectoryName(destinationPath);
                if (!Directory.Exists(destinationDirectory))
                    Directory.CreateDirectory(destinationDirectory);

                string downloadUrl = FileDownloader.OnFileServer(BLOB_BASE_URL + sourcePath);

                using (var response = await httpClient.GetAsync(downloadUrl, HttpCompletionOption.ResponseHeadersRead))
                {
                    response.EnsureSuccessStatusCode();

                    var totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    // Without a Content-Length header the total stays -1, and no progress is
                    // reported for that download.
                    var canReportProgress = totalBytes != -1 && progress != null;

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(destinationPath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        var totalRead = 0L;
                        var buffer = new byte[8192];
                        var isMoreToRead = true;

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
                                    // The division is done on longs before conversion to float, so
                                    // the reported value is a whole percent. Example: 4096 of
                                    // 10000 bytes gives 409600 / 10000 = 40, which callers turn
                                    // into 0.4.
                                    float prog = totalRead * 100L / totalBytes;
                                    progress.Report(prog);
                                }
                            }
                        } while (isMoreToRead);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Search for users by name
        /// if not empty return only users whose name or username contain the search parameter
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private async Task Search(object a)
        {
            // An empty parameter reloads all users first and still runs the query. Because
            // Contains("") is true for any name, the filtered result then matches every user. When
            // nothing matches, an alert shows the search text and the current list is left
            // unchanged.
            var searchParameter = a.ToString().ToLower();
            if (string.IsNullOrEmpty(searchParameter))
                await loadAllUsersAsync();

            var filteredUsers = await userRepository.SearchAsync(x => x.Name.ToLower().Contains(searchParameter) ||
                                                                      x.Username.ToLower().Contains(searchParameter));

            if (filteredUsers.Count() == 0)
            {
                await MainPage.DisplayAlert($"No users found", searchParameter, "Ok");
                return;
            }
            Users = new ObservableCollection<User>(filteredUsers);
        }

        /// <summary>
        /// Imports through the container's IEntityImportService, creates folders for the returned
        /// user, then reloads the list. The imported user is not selected. CreateUserFolders does
        /// nothing for a null user.
        /// </summary>
        private async void import(object a)
        {

            User user = await App.Container.Resolve<IEntityImportService>().ImportUserFromFile();
            await CreateUserFolders(user);
            await this.loadAllUsersAsync();
        }

        /// <summary>
        /// Show the user properties popup for the selected user and wait for a return
        /// if a user is returned, rename its folders when the name changed and update the user in the db
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private async Task Edit(object a)
        {
            // The four folder paths come from the name held before the popup opens, so they still
            // point at the old folders once the user is renamed.
            var oldUsername = SelectedUser.Name;
            var oldDocsUserFolder = Path.Combine(folderManager.GetDocumentsMatrixProfilesFolderPath(), oldUsername);
            var oldPicUserFolder = Path.Combine(folderManager.GetPicturesMatrixProfilesFolderPath(), oldUsername);
            var oldVidUserFolder = Path.Combine(folderManager.GetVideosMatrixProfilesFolderPath(), oldUsername);
            var oldMusUserFolder = Path.Combine(folderManager.GetMusicMatrixProfilesFolderPath(), oldUsername);

            AddEditUserPopup ppage = new AddEditUserPopup(SelectedUser);
            object outPut = await Application.Current.MainPage.Navigation.ShowPopupAsync(ppage);

            if (outPut == null) { return; }
            if (!(outPut is User user)) { return; }
            // Only the four name-keyed media folders follow a rename. The profile folder is keyed
            // by ID and stays where it is. The rename calls are not awaited before the repository
            // update.
            if (oldUsername != user.Name)
            {
                folderManager.RenameFolderAsync(oldDocsUserFolder, user.Name);
                folderManager.RenameFolderAsync(oldPicUserFolder, user.Name);
                folderManager.RenameFolderAsync(oldVidUserFolder, user.Name);
                folderManager.RenameFolderAsync(oldMusUserFolder, user.Name);
            }

            await userRepository.UpdateAsync(user.ID, user);
        }

        /// <summary>
        /// Ask for confirmation before deleting the user by calling the delete prompt
        /// if 1 = "Yes" then delete the selected user in userservice and in the observable collection
        /// </summary>
        /// <param name="a"></param>
        private async void delete(object a)
        {
            // Only a popup result of true continues. The ID and name are copied before the
            // deletion, and the symbols service is disposed before the profile folder that
            // LoadSymbolsDB fills is deleted.
            var outPut = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());

           

            if (outPut == null) { return; }
            if (!(bool)outPut) { return; }
            var userIDToDelete = selectedUser.ID;
            var userNameToDelete = selectedUser.Name;

            await navigationService.ShowRGPopupAsync<LoadingPopup>(new LoadingPopup("", "", ""));

            App.Container.Resolve<ISymbolsService>().Dispose();
            // The repository deletion runs on a thread-pool thread. The view waits for it while
            // the loading popup is shown.
            await System.Threading.Tasks.Task.Run(async () =>
            {
                await userService.DeleteAsync(userIDToDelete);
            });

            // DeleteUserFolders is async void, so the popup is popped and the user removed from
            // Users without waiting for the folders to go.
            DeleteUserFolders(userIDToDelete, userNameToDelete);
            await navigationService.PopRGPopupAsync();
            Users.Remove(SelectedUser);
        }

        /// <summary>
        /// Deletes the four media folders by user name, then recursively deletes Profiles/userID.
        /// An exception is caught and dropped, which leaves any folders after the failing step in
        /// place. A blank ID or name returns before anything is deleted.
        /// </summary>
        protected async void DeleteUserFolders(string userID, string userName)
        {
            if (string.IsNullOrWhiteSpace(userID) || string.IsNullOrWhiteSpace(userName))
                return;
            try
            {
                var docsUserFolder = folderManager.GetDocumentsMatrixProfilesFolderPath();
                var picturesUserFolder = folderManager.GetPicturesMatrixProfilesFolderPath();
                var musicUserFolder = folderManager.GetMusicMatrixProfilesFolderPath();
                var videosUserFolder = folderManager.GetVideosMatrixProfilesFolderPath();
                await folderManager.DeleteFolderAsync(Path.Combine(docsUserFolder, userName));
                await folderManager.DeleteFolderAsync(Path.Combine(picturesUserFolder, userName));
                await folderManager.DeleteFolderAsync(Path.Combine(musicUserFolder, userName));
                await folderManager.DeleteFolderAsync(Path.Combine(videosUserFolder, userName));

                Directory.Delete(Path.Combine(AppViewModel.Folder, "Profiles", userID), true);
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Show the user properties popup for a new user and wait for a return
        /// if a user is returned, populate it, create its folders and publish the new user to the db
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        private async Task add(object a)
        {
                
            // Passing null opens the popup in new-user mode. A User result is completed with an ID
            // and default style, given its folders, inserted, appended to Users and then selected.
            // The setter then sets the current user and loads its databases.
            AddEditUserPopup ppage = new AddEditUserPopup(null);

            //Show the popup
            object outPut = await navigationService.ShowPopupAsync<AddEditUserPopup>(ppage);

            if (outPut == null) { return; }
            User newUser = (outPut as User);

            populateUser(ref newUser);
            await CreateUserFolders(newUser);
            User insertedUser = await userRepository.InsertAsync(newUser);
            Users.Add(insertedUser);
            this.SelectedUser = insertedUser;
        }

        /// <summary>
        /// Creates Profiles/ID and its CustomSymbols subfolder, plus one folder named after the
        /// user in each of the documents, pictures, videos and music profile locations. It does
        /// nothing for a null user.
        /// </summary>
        private async Task CreateUserFolders(User newUser)
        {
            if (newUser != null)
            {
                Matrix.Shared.Utility.UtilityMethods.CreateProfileFolder(newUser.ID);
                Matrix.Shared.Utility.UtilityMethods.CreateProfileFolder(Path.Combine(newUser.ID, "CustomSymbols"));
                await folderManager.CreateFolderAsync(folderManager.GetDocumentsMatrixProfilesFolderPath(), newUser.Name);
                await folderManager.CreateFolderAsync(folderManager.GetPicturesMatrixProfilesFolderPath(), newUser.Name);
                await folderManager.CreateFolderAsync(folderManager.GetVideosMatrixProfilesFolderPath(), newUser.Name);
                await folderManager.CreateFolderAsync(folderManager.GetMusicMatrixProfilesFolderPath(), newUser.Name);
            }
        }
        /// <summary>
        /// With no starting set, this opens the structure-set list. Otherwise it takes the first
        /// structure whose parent is that set and stores both as current. It then opens the player
        /// on the grid flagged IsStartingGrid, or on the first grid of that structure. If the set
        /// has no structure, nothing happens.
        /// </summary>
        private async Task loginAsync()
        {
            if (String.IsNullOrEmpty(SelectedUser.StartingSetID))
            {
                await navigationService.NavigateTo<StructureSetsView>(() => new StructureSetsView(), null);
            }
            else
            {
                var structureSet = await structureSetRepository.GetByIdAsync(SelectedUser.StartingSetID);
                var structures = await structuresRepository.SearchAsync(s => s.ParentStructureSetId == SelectedUser.StartingSetID);
                var startingStructure = structures.FirstOrDefault();
                if (startingStructure != null)
                {
                    await currentStateService.SetCurrentStructureSetAndStructure(structureSet, startingStructure);
                    var grids = await gridRepository.SearchAsync(x => x.Structure_ID.Equals(startingStructure.ID));
                    var startingGrid = grids.FirstOrDefault(g => g.IsStartingGrid);
                    if(startingGrid != null)
                    {
                        await navigationService.NavigateTo<PlayerPlayStructure>(() => PlayerPlayStructure.CreateInstance(startingGrid.ID), startingGrid.ID);                        
                    }
                    else
                    {
                        var SelectedGrid = grids.FirstOrDefault();
                        await navigationService.NavigateTo<PlayerPlayStructure>(() => PlayerPlayStructure.CreateInstance(SelectedGrid.ID), SelectedGrid.ID);
                    }
                }
            }
        }
        /// <summary>
        /// Waits for the app's pending ChangeUserBrowserDataTask before unsubscribing from the
        /// favorite event and disposing the base.
        /// </summary>
        public override async Task Dispose()
        {
            await AppViewModel.App.ChangeUserBrowserDataTask;
            userService.OldUserIsFavoriteFlagChanged -= UserService_UserIsFavoriteFlagChanged;
            await base.Dispose();
        }
        //Load all users from the db and set the user collection to it
        private async Task loadAllUsersAsync()
        {
            var usersResult = await userRepository.GetAllAsync();
            Users = new ObservableCollection<User>(usersResult);
        }

        /// <summary>
        /// One new GUID serves as both ID and ProfilePathID, so the profile folders created
        /// afterwards are named by it. Username is copied from Name. Styles holds a JSON array with
        /// a single default CellStyle generated for that GUID.
        /// </summary>
        private void populateUser(ref User user)
        {
            var guid = System.Guid.NewGuid().ToString();
            user.ID = guid;
            user.Username = user.Name;
            user.ProfilePathID = guid;

            var style = cellStyleService.GenerateDefault(guid);
            var styleString = JsonConvert.SerializeObject(new List<CellStyle> { style });
            user.Styles = styleString;
        }
        #endregion
    }


}
