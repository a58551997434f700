/*
 * Serves as the application-wide view model: one instance is kept in the static App property, and
 * other code reaches shared state through it and through static hooks such as Messages, Folder and
 * the database paths. Its setters store a value and raise OnPropertyChanged with the old one only
 * when it differs, and a few also push the value to ConsoleLinker, the key listeners or the
 * license flags. Init builds the commands, loads plugins, starts DPI tracking and subscribes to
 * user changes; a user change resets the player, clears navigation and then swaps the browser data
 * folder between per-user profile folders, one change at a time. Cell copy, cut, paste and restore
 * work through the Clipboards list and deep-clone a cell container with its cells, execution
 * plugins, configurations and contents under fresh IDs. StartMigration upgrades the main, per-set
 * and user configuration databases found under Folder.
 */
using Autofac;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using Matrix.DataAccess;
using Matrix.Migrations;
using Matrix.Shared;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;

namespace Matrix.Shared.ViewModels
{
    using Plugin = Matrix.Shared.Models.Plugin;

    /// <summary>
    /// Setters across the class share one pattern: the inequality test means assigning the current
    /// value again raises nothing, and OnPropertyChanged receives the old value along with the
    /// property name.
    /// </summary>
    public class AppViewModel : ViewModelBase
    {

        #region repository

        /// <summary>
        /// Resolved from the Autofac container in both constructors, so construction needs
        /// Matrix.App.Container to be set up; InitPluginViewModel reads every stored plugin through
        /// it.
        /// </summary>
        IGenericRepository<Plugin> pluginRepository;

        #endregion

        #region Properties

        private string _softwareVersion;
        public string SoftwareVersion
        {
            get { return _softwareVersion; }
            set
            {
                if (_softwareVersion != value)
                {
                    var old = _softwareVersion;
                    _softwareVersion = value;
                    OnPropertyChanged(old, nameof(SoftwareVersion));
                }
            }
        }
        private LicenseType _currentLicenseType;

        /// <summary>
        /// This setter raises no OnPropertyChanged of its own; a change goes to
        /// OnCurrentLicenseTypeChanged, which recomputes CanEdit and CanPlay, and those two raise
        /// the notifications.
        /// </summary>
        public LicenseType CurrentLicenseType
        {
            get { return _currentLicenseType; }
            set
            {
                if (_currentLicenseType != value)
                {
                    var old = _currentLicenseType;
                    _currentLicenseType = value;
                    OnCurrentLicenseTypeChanged(old, value);
                }
            }
        }
        private bool _canUseMetacom = false;
        public bool CanUseMetacom
        {
            get { return _canUseMetacom; }
            set
            {
                if (_canUseMetacom != value)
                {
                    var old = _canUseMetacom;
                    _canUseMetacom = value;
                    OnPropertyChanged(old, nameof(CanUseMetacom));
                }
            }
        }
        /// <summary>
        /// CanEdit and CanPlay both start true, so until a license type is applied both editing and
        /// playing are allowed; ManageLicensePermissions narrows them for the Player and Editor
        /// license types.
        /// </summary>
        bool _canEdit = true;
        public bool CanEdit
        {
            get
            { return _canEdit; }
            set
            {
                if (_canEdit != value)
                {
                    var old = _canEdit;
                    _canEdit = value;
                    OnPropertyChanged(old, nameof(CanEdit));
                }
            }
        }
        bool _canPlay = true;
        public bool CanPlay
        {
            get
            {
                return _canPlay;
            }
            set
            {
                if (_canPlay != value)
                {
                    var old = _canPlay;
                    _canPlay = value;
                    OnPropertyChanged(old, nameof(CanPlay));
                }
            }
        }

        public PlayerViewModel PlayerVM
        {
            get { return _playerVM; }
            set
            {
                if (_playerVM != value)
                {
                    var old = _playerVM;
                    _playerVM = value;
                    OnPropertyChanged(old, nameof(PlayerVM));
                }
            }
        }
        private PlayerViewModel _playerVM;

        /// <summary>
        /// Plain auto-property with no change notification; the IsPlayer setter reaches the player
        /// service through the static App rather than through this instance.
        /// </summary>
        public IPlayerService PlayerService { get; set; }

        public ControlsViewModel ControlsViewModel
        {
            get { return _ControlsViewModel; }
            set
            {
                if (_ControlsViewModel != value)
                {
                    var old = _ControlsViewModel;
                    _ControlsViewModel = value;
                    OnPropertyChanged(old, nameof(ControlsViewModel));
                }
            }
        }
        ControlsViewModel _ControlsViewModel;

        StyleViewModel _StyleViewModel;
        public StyleViewModel StyleViewModel
        {
            get { return _StyleViewModel; }
            set
            {
                if (_StyleViewModel != value)
                {
                    var old = _StyleViewModel;
                    _StyleViewModel = value;
                    OnPropertyChanged(old, nameof(StyleViewModel));
                }
            }
        }

        StructureViewModel _StructureViewModel;
        public StructureViewModel StructureViewModel
        {
            get { return _StructureViewModel; }
            set
            {
                if (_StructureViewModel != value)
                {
                    var old = _StructureViewModel;
                    _StructureViewModel = value;
                    OnPropertyChanged(old, nameof(StructureViewModel));
                }
            }
        }
        private PluginViewModel _pluginViewModel;
        public PluginViewModel PluginViewModel
        {
            get { return _pluginViewModel; }
            set
            {
                if (_pluginViewModel != value)
                {
                    var old = _pluginViewModel;
                    _pluginViewModel = value;
                    OnPropertyChanged(old, nameof(PluginViewModel));
                }
            }
        }

        private bool _isPlayer;
        /// <summary>
        /// Order on a change: the console app is told first, then listeners are notified, then
        /// key-up listening is started or stopped. Key-up goes through the static App, not this
        /// object, and the null-conditionals make that step a no-op while App or its PlayerService
        /// is unset.
        /// </summary>
        public bool IsPlayer
        {
            get { return _isPlayer; }
            set
            {
                if (_isPlayer != value)
                {
                    var old = _isPlayer;
                    _isPlayer = value;
                    ConsoleLinker.Instance.SetIsPlayerInConsoleApp(value);
                    OnPropertyChanged(old, nameof(IsPlayer));

                    if (value)
                        App?.PlayerService?.StartListeningForKeyUp();
                    else
                        App?.PlayerService?.StopListeningForKeyUp();
                }
            }
        }

        /// <summary>
        /// Created in Init and kept in step with the current user and that user's settings by the
        /// handlers subscribed there.
        /// </summary>
        private UserViewModel _UserDB;
        public UserViewModel UserDB
        {
            get { return _UserDB; }
            set
            {
                if (_UserDB != value)
                {
                    var old = _UserDB;
                    _UserDB = value;
                    OnPropertyChanged(old, nameof(UserDB));
                }
            }
        }

        public LicenseHelper LicenseHelper { get; internal set; }

        /// <summary>
        /// Static slot for the shared instance; it is assigned from outside this class and is null
        /// until then. IsPlayer and AppViewModel_UserChanged go through it rather than through
        /// this.
        /// </summary>
        public static AppViewModel App
        {
            get { return _App; }
            set { _App = value; }
        }
        private static AppViewModel _App;

        public static string ActualPath
        {
            get;
            set;
        }

        /// <summary>
        /// Screen density scaled to a 96 base and rounded half away from zero: density 1.25 gives
        /// 120, and density 1.046875 gives 100.5, which rounds to 101 where banker's rounding would
        /// give 100. Set by Init and by OnMainDisplayInfoChanged.
        /// </summary>
        public static int CurrentDpi { get; private set; }

        private Size appSize = Size.Zero;
        public Size AppSize
        {
            get { return appSize; }
            set
            {
                if (appSize != value)
                {
                    var old = appSize;
                    appSize = value;
                    OnPropertyChanged(old, nameof(AppSize));
                }
            }
        }
        /// <summary>
        /// Plain auto-properties starting at zero; unlike AppSize they raise no change
        /// notification, so bound views are not told about updates to them.
        /// </summary>
        public Point DBrowserOffset { get; set; } = Point.Zero;
        public Size DBrowserSize { get; set; } = Size.Zero;

        public MatrixSoundPlayer SoundPlayer
        {
            get;
            set;
        }

        public static Matrix.Shared.Interfaces.IView AppView { get; set; }

        /// <summary>
        /// Static delegates that are null until assigned from outside; each takes a Commands value
        /// plus an argument array and returns a result, MessagesAsync wrapping it in a Task.
        /// </summary>
        public static Func<Matrix.Shared.ViewModels.Commands, object[], object> Messages { get; set; }

        public static Func<Matrix.Shared.ViewModels.Commands, object[], Task<object>> MessagesAsync { get; set; }

        /// <summary>
        /// Stores the subscribers of the static HasChangesChanged event; the event's add and remove
        /// accessors combine into it, and because it is static, handlers stay attached across
        /// instances until removed.
        /// </summary>
        private static HasChangesChanged hasChangesChanged { get; set; }

        public static event HasChangesChanged HasChangesChanged
        {
            add { hasChangesChanged += value; }
            remove { hasChangesChanged -= value; }
        }

        public static Dictionary<string, IControlInfo> IControlsInfo { get; set; }

        /// <summary>
        /// Null until the first CellCopy, which leaves exactly one entry: a reference to the copied
        /// container itself, not a clone. CellPaste and RestoreCell clone it when they use it, so
        /// edits made to that container before pasting show in the paste.
        /// </summary>
        public List<Matrix.Shared.Models.CellContainer> Clipboards { get; set; }

        public bool IsEyeTrackerCalibrationStarted { get; set; }

        /// <summary>
        /// Unlike the other properties, a change here raises no OnPropertyChanged; the new value is
        /// only handed to ConsoleLinker under the key "IsSettingsOpenedFromPlayer".
        /// </summary>
        private bool _isSettingsOpenedFromPlayer;
        public bool IsSettingsOpenedFromPlayer
        {
            get
            {
                return _isSettingsOpenedFromPlayer;
            }
            set
            {
                if (_isSettingsOpenedFromPlayer != value)
                {
                    _isSettingsOpenedFromPlayer = value;
                    ConsoleLinker.Instance.UpdateMillMouseRulingCondition("IsSettingsOpenedFromPlayer", _isSettingsOpenedFromPlayer);
                }
            }
        }

        public bool IsSettingsBeingOpenedFromPlayer { get; set; }

        /// <summary>
        /// Root data folder, assigned from outside; StartMigration and
        /// HandleUserBrowserDataChangeAsync build all their paths from it, so it must be set before
        /// either runs.
        /// </summary>
        public static string Folder { get; set; }
        public static string ContextDBPath { get; set; }
        public static string ConfigurationDBPath { get; set; }

        private string _DBName;
        public string DBName
        {
            get { return _DBName; }
            set
            {
                if (_DBName != value)
                {
                    var old = _DBName;
                    _DBName = value;
                    OnPropertyChanged(old, nameof(DBName));
                }
            }
        }

        /// <summary>
        /// Raised with the new byte array from the DMonitorBytesImage setter, before the
        /// property-change notification.
        /// </summary>
        public event Action<byte[]> DMonitorImageDataChanged;

        private byte[] _dMonitorBytesImage;
        /// <summary>
        /// The comparison is by array reference: a new array holding the same bytes counts as a
        /// change and fires both notifications, while editing the stored array in place fires
        /// nothing.
        /// </summary>
        public byte[] DMonitorBytesImage
        {
            get
            {
                return _dMonitorBytesImage;
            }
            set
            {
                if (value != _dMonitorBytesImage)
                {
                    var old = _dMonitorBytesImage;
                    _dMonitorBytesImage = value;

                    DMonitorImageDataChanged?.Invoke(_dMonitorBytesImage);

                    OnPropertyChanged(old, nameof(DMonitorBytesImage));
                }
            }
        }

        private int _dMonitorYOffset = 0;
        public int DMonitorYOffset
        {
            get
            {
                return _dMonitorYOffset;
            }
            set
            {
                if (value != _dMonitorYOffset)
                {
                    var old = _dMonitorYOffset;
                    _dMonitorYOffset = value;

                    OnPropertyChanged(old, nameof(DMonitorYOffset));
                }
            }
        }

        /// <summary>
        /// These commands are null until InitStaticCommands runs during Init.
        /// </summary>
        public ICommand InitPluginViewModelCommand { get; protected set; }

        public ICommand CellCopyCommand { get; private set; }
        public ICommand CellCutCommand { get; private set; }
        public ICommand CellPasteCommand { get; private set; }

        public bool FirstInstallation { get; internal set; }
        /// <summary>
        /// The most recent browser-data swap, started from AppViewModel_UserChanged. It starts as a
        /// completed task so the first user change has nothing to wait for; the one-slot semaphore
        /// below guards reading and replacing it.
        /// </summary>
        public Task ChangeUserBrowserDataTask = Task.CompletedTask;
        private readonly SemaphoreSlim _changeUserBrowserDataSemaphore = new SemaphoreSlim(1, 1);
        #endregion

        #region methods

        /// <summary>
        /// Leaves IsPlayer at false and only resolves the plugin repository; the remaining setup is
        /// in Init.
        /// </summary>
        public AppViewModel()
        {
            pluginRepository = Matrix.App.Container.Resolve<IGenericRepository<Plugin>>();
        }
        /// <summary>
        /// Assigns IsPlayer before resolving the repository, so passing true runs the setter's side
        /// effects at once: the console app is told and key-up listening is requested through the
        /// static App. Passing false changes nothing, since the field already holds false.
        /// </summary>
        public AppViewModel(bool NoSetCurrent = false, bool IsPlayer = false)
        {
            this.IsPlayer = IsPlayer;

            pluginRepository = Matrix.App.Container.Resolve<IGenericRepository<Plugin>>();
        }
        /// <summary>
        /// Steps run in this order: commands, plugin loading (an async void call that continues on
        /// its own), DPI from the current display, a new sound player, then subscriptions. Two
        /// handlers go on UserChanged: AppViewModel_UserChanged for the player, navigation and
        /// browser data, and the lambda further down that repoints UserDB.
        /// </summary>
        public override void Init()
        {
            InitStaticCommands();
            InitPluginViewModel();

            CurrentDpi = (int)Math.Round(Xamarin.Essentials.DeviceDisplay.MainDisplayInfo.Density * 96, MidpointRounding.AwayFromZero);
            SoundPlayer = new MatrixSoundPlayer();

            DeviceDisplay.MainDisplayInfoChanged += OnMainDisplayInfoChanged;

            var stateService = Matrix.App.Container.Resolve<ICurrentStateService>();
            stateService.UserChanged += AppViewModel_UserChanged;

            // The screens bound to the user view model (the grid-interaction test, the infrared
            // code tiles) read the current user's settings through it.
            UserDB = new UserViewModel { UserSettings = stateService.CurrentUserSettings };
            // Each UserSettingsChanged replaces UserDB.UserSettings with the new object from the
            // event, so views bound through UserDB see the switch.
            stateService.UserSettingsChanged += (sender, e) => UserDB.UserSettings = e.NewValue;
            // It follows the chosen user too, into which its saves write; choosing the user makes
            // it a copy of the settings, so it is given the user's settings again.
            stateService.UserChanged += (sender, e) => { UserDB.Current = e.NewValue; UserDB.UserSettings = stateService.CurrentUserSettings; };
        }

        /// <summary>
        /// On a user change: resets the player service, shows a loading popup while the navigation
        /// history is cleared on a thread-pool thread, removes the popup, then queues the
        /// browser-data swap. Being async void, it returns to the event raiser at its first await,
        /// and the swap it starts is stored rather than awaited here.
        /// </summary>
        private async void AppViewModel_UserChanged(object sender, Matrix.Shared.Utility.Events.PropertyValueChangedEventArgs<User> e)
        {
            App.PlayerService?.ResetPlayerService();

            var navigationService = Matrix.App.Container.Resolve<Matrix.Shared.Interfaces.Services.INavigationService>();

            var loadingPopup = new Matrix.View.Popup.WaitingPopups.LoadingPopup("", "", "");
            await navigationService.ShowRGPopupAsync(loadingPopup);

            var symbolService = Matrix.App.Container.Resolve<ISymbolsService>();

            await Task.Run(async () =>
            {
                await navigationService.ClearNavigationHistory();
            });

            await navigationService.PopRGPopupAsync();

            // Serialises swaps: if user A changes to B and then B to C in quick succession, the
            // second handler waits for the semaphore, awaits the A-to-B task, and only then starts
            // B-to-C, so the two swaps do not move the same folders at the same time.
            await _changeUserBrowserDataSemaphore.WaitAsync();
            try
            {
                if (ChangeUserBrowserDataTask != null && !ChangeUserBrowserDataTask.IsCompleted)
                {
                    await ChangeUserBrowserDataTask;
                }

                // A missing old or new user arrives as a null ID; HandleUserBrowserDataChangeAsync
                // fills a missing old ID from lastUser.txt and deletes the live browser folder
                // when the new ID is missing.
                ChangeUserBrowserDataTask = HandleUserBrowserDataChangeAsync(e.OldValue?.ID, e.NewValue?.ID);
            }
            finally
            {
                _changeUserBrowserDataSemaphore.Release();
            }
        }

        /// <summary>
        /// Recomputes CurrentDpi with the same formula as Init whenever the platform reports new
        /// display info.
        /// </summary>
        private void OnMainDisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
        {
            CurrentDpi = (int)Math.Round(e.DisplayInfo.Density * 96, MidpointRounding.AwayFromZero);

        }

        /// <summary>
        /// Each command casts its parameter to CustomGrid, so executing it with another type throws
        /// InvalidCastException; a null parameter passes the cast but fails when CellCopy or
        /// CellPaste reads SelectedCell. The base implementation runs after these are set.
        /// </summary>
        public override void InitStaticCommands()
        {
            InitPluginViewModelCommand = new Command((n) =>
            {
                InitPluginViewModel();
            });

            CellCopyCommand = new Command((customGrid) =>
            {
                CellCopy((Matrix.View.Controls.CustomGrid.CustomGrid)customGrid);
            });

            CellCutCommand = new Command((customGrid) =>
            {
                CellCut((Matrix.View.Controls.CustomGrid.CustomGrid)customGrid);
            });

            CellPasteCommand = new Command((customGrid) =>
            {
                CellPaste((Matrix.View.Controls.CustomGrid.CustomGrid)customGrid);
            });

            base.InitStaticCommands();
        }

        /// <summary>
        /// Upgrades databases found under Folder: Exrin.db with UpdateSet, then the database of
        /// each subfolder whose name starts with "Set", then DBConfiguration.db with UpdateUserDb,
        /// each awaited before the next. Any exception, including a missing Folder, ends the run in
        /// the empty catch, so the databases after the failing one are left as they were. Being
        /// async void, it cannot be awaited by callers.
        /// </summary>
        public async void StartMigration()
        {
            try
            {
                string rootPath = Folder;

                var subs = new DirectoryInfo(rootPath).GetDirectories();

                var exrinDb = new FileInfo(Path.Combine(rootPath, "Exrin.db"));
                var dbConfFile = new FileInfo(Path.Combine(rootPath, "DBConfiguration.db"));

                if (exrinDb != null)
                {
                    var migratorDB = new Migrator(exrinDb.FullName);
                    await migratorDB.UpdateSet();

                    // StartsWith here is case-sensitive under the current culture: subfolders
                    // "Set1" and "Settings" give Set1/Database/Set1.db and
                    // Settings/Database/Settings.db, while "set2" and "Other" are skipped.
                    var listOfDirectories = subs.ToList().Where((DirectoryInfo f) => f.Name.StartsWith("Set"));
                    foreach (var item in listOfDirectories)
                    {
                        var migratorSet = new Migrator(Path.Combine(item.FullName, "Database", item.Name + ".db"));
                        await migratorSet.UpdateSet();
                    }
                }

                if (dbConfFile != null)
                {
                    var migratorDBConf = new Migrator(dbConfFile.FullName);
                    await migratorDBConf.UpdateUserDb();
                }
            }
            catch (Exception)
            {

            }
        }

        private void OnCurrentLicenseTypeChanged(LicenseType oldValue, LicenseType value)
        {
            ManageLicensePermissions(value);
        }

        /// <summary>
        /// Maps a license type to the two flags: Player allows playing only, Editor editing only,
        /// Full both. Any other value leaves CanEdit and CanPlay as they were; each flag raises its
        /// own notification only when it actually changes.
        /// </summary>
        public void ManageLicensePermissions(LicenseType licenseType)
        {
            switch (licenseType)
            {
                case LicenseType.Player:
                    CanEdit = false;
                    CanPlay = true;
                    break;
                case LicenseType.Editor:
                    CanEdit = true;
                    CanPlay = false;
                    break;
                case LicenseType.Full:
                    CanEdit = true;
                    CanPlay = true;
                    break;
            }
        }

        /// <summary>
        /// These four methods only broadcast a MessagingCenter message with this instance as
        /// sender; a subscriber must use the same message text and AppViewModel as the sender type
        /// to receive it.
        /// </summary>
        internal void StartListeningForKeyDown()
        {
            MessagingCenter.Send(this, "StartListeningForKeyDown");
        }

        internal void StopListeningForKeyDown()
        {
            MessagingCenter.Send(this, "StopListeningForKeyDown");
        }

        internal void StartListeningForKeyUp()
        {
            MessagingCenter.Send(this, "StartListeningForKeyUp");
        }
        internal void StopListeningForKeyUp()
        {
            MessagingCenter.Send(this, "StopListeningForKeyUp");
        }

        /// <summary>
        /// Checks plugins, reads every stored plugin, then creates PluginViewModel with an
        /// accept-all filter on first use or clears its Current on later calls, and reloads its
        /// items. Each stored plugin whose ID is not among the loaded items is then added with its
        /// ID cleared and saved at once, one Save per plugin. As async void it is not awaited by
        /// Init or by the command.
        /// </summary>
        public async void InitPluginViewModel()
        {
            Plugin.CheckPlugins();

            var pluginList = await pluginRepository.GetAllAsync();

            List<Plugin> plugin = pluginList.ToList();

            if (PluginViewModel == null)
            {
                PluginViewModel = new PluginViewModel(x => true)
                {
                    NoSetCurrent = false,
                };
            }
            else
            {
                PluginViewModel.Current = null;
            }

            PluginViewModel.Load(null);

            plugin?.ForEach(f =>
            {
                if (PluginViewModel.Items != null)
                {
                    // Example: stored plugins with IDs a, b and c, loaded items with a and c; only
                    // b is added, after its ID is set to null. If Items is null, nothing is added.
                    if (!PluginViewModel.Items.Select(s => s.ID).Contains(f.ID))
                    {
                        f.ID = null;
                        PluginViewModel.Add(f);
                        PluginViewModel.Save();
                    }
                }
            });
        }

        /// <summary>
        /// Keeps one user's browser data in the live folder Folder/EBWebView and parks other users'
        /// data in Folder/Profiles/&lt;id&gt;/EBWebView. Example, u1 changing to u2 with u2 data
        /// parked: any copy already at u1's parking place is deleted, the live folder moves there,
        /// u2's parked folder moves into the live place, and lastUser.txt records u2. The same ID
        /// on both sides does nothing; an empty new ID deletes the live folder.
        /// </summary>
        private async Task HandleUserBrowserDataChangeAsync(string oldUserId, string newUserId)
        {
            string profilesPath = Folder;
            string ebWebViewPath = Path.Combine(profilesPath, "EBWebView");

            // Ensures the live folder exists so that the move into the old user's parking place
            // below has a source even when nothing was stored yet.
            if (!Directory.Exists(ebWebViewPath))
            {
                Directory.CreateDirectory(ebWebViewPath);
            }

            var folderManager = DependencyService.Get<IFolderManager>();

            // With no old user given, the owner of the live folder is taken from lastUser.txt,
            // written at the end of the previous swap; without that file the live data is treated
            // as belonging to no one.
            if (string.IsNullOrEmpty(oldUserId))
            {
                var lastUserFilePath = Path.Combine(ebWebViewPath, "lastUser.txt");
                if (File.Exists(lastUserFilePath))
                {
                    var lastUserId = File.ReadAllText(lastUserFilePath);
                    if (!string.IsNullOrEmpty(lastUserId))
                    {
                        oldUserId = lastUserId;
                    }
                }
            }

            if (string.IsNullOrEmpty(newUserId))
            {
                await folderManager.DeleteFolderAsync(ebWebViewPath);
            }
            else if (oldUserId != newUserId)
            {
                string newUserDataPath = Path.Combine(profilesPath, "Profiles", newUserId, "EBWebView");

                if (!string.IsNullOrEmpty(oldUserId))
                {
                    string oldUserDataPath = Path.Combine(profilesPath, "Profiles", oldUserId, "EBWebView");

                    // Directory.Move fails when the destination already exists, so an earlier
                    // parked copy is deleted first, and the parent folder is created because Move
                    // does not create it.
                    if (Directory.Exists(oldUserDataPath))
                    {
                        await folderManager.DeleteFolderAsync(oldUserDataPath);
                    }

                    await Task.Run(() =>
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(oldUserDataPath));
                        Directory.Move(ebWebViewPath, oldUserDataPath);
                    });
                }

                // When an old user was known, the live folder has just been moved away; when none
                // was known, the live folder still exists and is cleared here before the parked
                // data moves in.
                if (Directory.Exists(newUserDataPath))
                {
                    if (Directory.Exists(ebWebViewPath))
                    {
                        await folderManager.DeleteFolderAsync(ebWebViewPath);
                    }
                    await Task.Run(() =>
                    {
                        Directory.Move(newUserDataPath, ebWebViewPath);
                    });
                }
                else
                {
                    // The new user has nothing parked, so they start with a freshly created, empty
                    // live folder.
                    if (!string.IsNullOrEmpty(oldUserId))
                    {
                        await folderManager.DeleteFolderAsync(ebWebViewPath);
                    }
                    if (Directory.Exists(ebWebViewPath))
                    {
                        await folderManager.DeleteFolderAsync(ebWebViewPath);
                    }
                    Directory.CreateDirectory(ebWebViewPath);
                }
                // lastUser.txt sits inside the live folder, so it moves along with the data when
                // that folder is parked at the next user change.
                File.WriteAllText(Path.Combine(ebWebViewPath, "lastUser.txt"), newUserId);
            }
        }
        /// <summary>
        /// Copies first so that CellCopy sets VMCellContainers.Current to the container at the
        /// selected position, then deletes that container; the clipboard keeps a reference to the
        /// deleted container for a later paste.
        /// </summary>
        void CellCut(Matrix.View.Controls.CustomGrid.CustomGrid customGrid)
        {
            CellCopy(customGrid);
            StructureViewModel.VMGrids.VMCellContainers.Delete(StructureViewModel.VMGrids.VMCellContainers.Current);
        }

        /// <summary>
        /// Walks the clipboard from its last entry to its first, cloning each with fresh IDs and
        /// placing it at the selected grid position after removing whatever is there. All entries
        /// go to the same position, so with several entries the one at index 0 remains; CellCopy
        /// leaves one entry, so after it the loop runs once. Cloning on every paste lets the same
        /// clipboard be pasted repeatedly without reusing IDs.
        /// </summary>
        void CellPaste(Matrix.View.Controls.CustomGrid.CustomGrid customGrid)
        {
            if (Clipboards == null || Clipboards?.Count == 0) return;
            var i = Clipboards.Count;
            while (i-- > 0)
            {
                var clip = Clipboards[i];
                Matrix.Shared.Models.CellContainer cellContainer = CloneCellContainer(clip);
                if (StructureViewModel.VMGrids.VMCellContainers.GetCellContainerFromGridPosition(customGrid.SelectedCell.CurrentGridPosition) == null) // if there is nothing in the cell being clicked on
                {
                    StructureViewModel.VMGrids.VMCellContainers.AddCellContainerByGridPosition(customGrid.SelectedCell.CurrentGridPosition, cellContainer);
                }
                else // if there is something in the cell being clicked on
                {
                    // clear whatever the cell has in it first
                    StructureViewModel.VMGrids.VMCellContainers.DeleteCellContainerByGridPosition(customGrid.SelectedCell.CurrentGridPosition);

                    // add the new item on the cell clicked
                    StructureViewModel.VMGrids.VMCellContainers.AddCellContainerByGridPosition(customGrid.SelectedCell.CurrentGridPosition, cellContainer);
                }
            }
        }

        /// <summary>
        /// Looks up the container at the selected grid position and makes it the current one; an
        /// empty position returns early and leaves the previous clipboard untouched. Otherwise each
        /// cell is made current in turn, leaving the last one current, and the clipboard is
        /// replaced by a one-item list holding the container itself.
        /// </summary>
        void CellCopy(Matrix.View.Controls.CustomGrid.CustomGrid customGrid)
        {
            Matrix.View.Controls.CustomGrid.Utilities.Generics.GridPosition position = customGrid.SelectedCell.CurrentGridPosition;
            StructureViewModel.VMGrids.VMCellContainers.Current = StructureViewModel.VMGrids.VMCellContainers.GetCellContainerFromGridPosition(position);
            Matrix.Shared.Models.CellContainer cellContainer = StructureViewModel.VMGrids.VMCellContainers.Current;

            if (StructureViewModel.VMGrids.VMCellContainers.Current == null) return;

            foreach (var cell in cellContainer.Cells)
            {
                StructureViewModel.VMGrids.VMCellContainers.VMCells.Current = cell;
            }
            if (Clipboards == null) { Clipboards = new List<Matrix.Shared.Models.CellContainer>(); }
            if (StructureViewModel.VMGrids.VMCellContainers.Current != null)
            {
                Clipboards.Clear();
                Clipboards.Add(StructureViewModel.VMGrids.VMCellContainers.Current);

            }
        }

        /// <summary>
        /// Builds a deep copy with a new ID at every level and rewires child keys: container C1
        /// with cell K1, plugin P1 and configuration G1 becomes C2 holding K2, whose plugin P2 has
        /// Entity_ID K2 and whose configuration G2 has ExecutionPlugin_ID P2. Execution plugins and
        /// configurations come from view models reloaded by query, while contents come from the
        /// source cell's own collection.
        /// </summary>
        Matrix.Shared.Models.CellContainer CloneCellContainer(Matrix.Shared.Models.CellContainer cellContainerToClone) // used for resource(to be pasted)
        {
            Matrix.Shared.Models.CellContainer cellContainer = StructureViewModel.VMGrids.VMCellContainers.CopyT(cellContainerToClone);
            cellContainer.ID = GenerateId();
            cellContainer.Cells = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Cell>();
            foreach (var cellToClone in cellContainerToClone.Cells)
            {
                Matrix.Shared.Models.Cell cell = StructureViewModel.VMGrids.VMCellContainers.VMCells.CopyT(cellToClone);
                // The query lambda reads cell.ID when it runs, and cell.ID is replaced only after
                // Load, so the load is keyed by the ID cell holds before the GenerateId line
                // below; moving that line above Load would change what is loaded.
                StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Query = x => x.Entity_ID == cell.ID;
                StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.NoSetCurrent = false;
                StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Current = null;
                StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Load(null);
                cell.ID = GenerateId();
                cell.ExecutionPlugins = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.ExecutionPlugin>();
                foreach (var executionPluginToClone in StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Items)
                {
                    Matrix.Shared.Models.ExecutionPlugin execution = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.CopyT(executionPluginToClone);
                    // Same ordering rule as for cells: Load runs while execution.ID still holds
                    // its value from before GenerateId replaces it.
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Query = x => x.ExecutionPlugin_ID == execution.ID;
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.NoSetCurrent = false;
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Current = null;
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Load(null);
                    execution.ID = GenerateId();
                    execution.Configurations = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Configuration>();
                    foreach (var configurationToClone in StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Items)
                    {

                        Matrix.Shared.Models.Configuration configuration = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.CopyT(configurationToClone);
                        configuration.ExecutionPlugin_ID = execution.ID;
                        configuration.ID = GenerateId();
                        if (execution.Configurations == null) execution.Configurations = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Configuration>();
                        execution.Configurations.Add(configuration);
                    }
                    execution.Entity_ID = cell.ID;
                    if (cell.ExecutionPlugins == null) cell.ExecutionPlugins = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.ExecutionPlugin>();
                    cell.ExecutionPlugins.Add(execution);
                }
                cell.Contents = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Content>();
                foreach (var contentToClone in cellToClone.Contents)
                {
                    Matrix.Shared.Models.Content content = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMContents.CopyT(contentToClone);
                    content.Cell_ID = cell.ID;
                    content.ID = GenerateId();
                    cell.Contents.Add(content);
                }
                // The cell is tied to the new container by ID only; this method sets no navigation
                // references, unlike DuplicateCellContainer.
                cell.CellContainer_ID = cellContainer.ID;
                cellContainer.Cells.Add(cell);
            }
            return cellContainer;
        }

        /// <summary>
        /// Opens the source for shared reading and creates or truncates the destination, both with
        /// 4096-byte buffers. The copy runs through CopyTo on the calling thread, and since the
        /// method awaits nothing, the returned task is finished when it comes back; open or copy
        /// errors are carried in that task.
        /// </summary>
        public async Task CopyFileAsync(string sourceFile, string destinationFile)
        {
            using (var sourceStream = new FileStream(sourceFile,
            FileMode.Open, FileAccess.Read, FileShare.Read, 4096,
            FileOptions.Asynchronous | FileOptions.SequentialScan))
            using (var destinationStream = new FileStream(destinationFile,
            FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 4096,
            FileOptions.Asynchronous | FileOptions.SequentialScan))
                sourceStream.CopyTo(destinationStream);
        }

        /// <summary>
        /// Pastes the last clipboard entry into the current grid: RestoreCellID gives the container
        /// and its children fresh IDs, then the container, each cell, its contents, its execution
        /// plugins and their configurations are added through the view models, with back-references
        /// set before each add.
        /// </summary>
        public void RestoreCell()
        {
            if (Clipboards != null && Clipboards.Any())
            {
                Matrix.Shared.Models.CellContainer cell = RestoreCellID(Clipboards.LastOrDefault());

                // Needs a current grid; the copy's Grid_ID, cleared by RestoreCellID, is set to it
                // here.
                cell.Grid_ID = StructureViewModel.VMGrids.Current.ID;
                StructureViewModel.VMGrids.VMCellContainers.DefaultAdd(cell);

                foreach (var cellitem in cell.Cells)
                {


                    var listOfContent = cellitem.Contents;
                    var listOfExecutionPlugins = cellitem.ExecutionPlugins;

                    cellitem.CellContainer = cell;
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.defaultAdd(cellitem);

                    foreach (var content in listOfContent)
                    {
                        content.Cell = cellitem;
                        StructureViewModel.VMGrids.VMCellContainers.VMCells.VMContents.defaultAdd(content);
                        StructureViewModel.VMGrids.VMCellContainers.VMCells.Current.Contents.Add(content);
                    }

                    foreach (var executionPlugin in listOfExecutionPlugins)
                    {
                        executionPlugin.Entity = cellitem;

                        // RestoreCellID sets each plugin's Entity_ID to its new cell, so plugins
                        // built by it pass this test and are added with their configurations; a
                        // plugin carrying another cell's ID is taken out of the cell instead.
                        if (executionPlugin.Entity_ID == cellitem.ID)
                        {
                            StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.defaultAdd(executionPlugin);

                            foreach (var configuration in executionPlugin.Configurations)
                            {
                                StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Add(configuration);
                            }
                        }
                        else
                        {
                            cellitem.ExecutionPlugins.Remove(executionPlugin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores missing IDs in a loaded <see cref="Matrix.Shared.Models.CellContainer"/>. CellContainer should not be saved in a database.
        /// Used by <see cref="RestoreCell"/>.
        /// </summary>
        /// <param name="cellContainer"><see cref="Matrix.Shared.Models.CellContainer"/> to restore.</param>
        /// <remarks>Copied from <see cref="CloneCellContainer(Matrix.Shared.Models.CellContainer)"/>.</remarks>
        public Matrix.Shared.Models.CellContainer RestoreCellID(Matrix.Shared.Models.CellContainer cellContainer)
        {
            if (cellContainer != null)
            {
                // Same deep copy as CloneCellContainer, except that plugins and configurations are
                // read from the source object's own collections rather than from loaded view-model
                // items, Grid_ID and each plugin's Plugin reference are cleared, and each plugin's
                // Entity points back to its new cell.
                Matrix.Shared.Models.CellContainer _cellContainer = StructureViewModel.VMGrids.VMCellContainers.CopyT(cellContainer);
                _cellContainer.ID = GenerateId();
                _cellContainer.Grid_ID = null;
                _cellContainer.Cells = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Cell>();
                foreach (var cellToClone in cellContainer.Cells)
                {
                    Matrix.Shared.Models.Cell _cell = StructureViewModel.VMGrids.VMCellContainers.VMCells.CopyT(cellToClone);
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Query = x => x.Entity_ID == _cell.ID;
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.NoSetCurrent = false;
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Current = null;
                    StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.Load(null);
                    _cell.ID = GenerateId();
                    _cell.ExecutionPlugins = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.ExecutionPlugin>();
                    foreach (var executionPluginToClone in cellToClone.ExecutionPlugins)
                    {
                        Matrix.Shared.Models.ExecutionPlugin execution = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.CopyT(executionPluginToClone);
                        execution.Plugin = null;
                        StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Query = x => x.ExecutionPlugin_ID == execution.ID;
                        StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.NoSetCurrent = false;
                        StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Current = null;
                        StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.Load(null);
                        execution.ID = GenerateId();
                        execution.Configurations = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Configuration>();
                        foreach (var configurationToClone in executionPluginToClone.Configurations)
                        {

                            Matrix.Shared.Models.Configuration configuration = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.CopyT(configurationToClone);
                            configuration.ExecutionPlugin_ID = execution.ID;
                            configuration.ID = GenerateId();
                            if (execution.Configurations == null) execution.Configurations = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Configuration>();
                            execution.Configurations.Add(configuration);
                        }
                        execution.Entity_ID = _cell.ID;
                        execution.Entity = _cell;
                        if (_cell.ExecutionPlugins == null) _cell.ExecutionPlugins = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.ExecutionPlugin>();
                        _cell.ExecutionPlugins.Add(execution);
                    }
                    _cell.Contents = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Content>();
                    foreach (var contentToClone in cellToClone.Contents)
                    {
                        Matrix.Shared.Models.Content content = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMContents.CopyT(contentToClone);
                        content.Cell_ID = _cell.ID;
                        content.ID = GenerateId();
                        _cell.Contents.Add(content);
                    }
                    _cell.CellContainer_ID = _cellContainer.ID;
                    _cellContainer.Cells.Add(_cell);
                }
                return _cellContainer;
            }
            // A null container gives null.
            return null;
        }

        /// <summary>
        /// Deep-copies a stored container by reading its children from the repositories by the
        /// original IDs, so the result reflects the database rather than any in-memory collections.
        /// Each copy gets a new ID plus both the key and the object reference to its parent;
        /// Grid_ID is left null for the caller to set, and nothing is written through the
        /// repositories here.
        /// </summary>
        public async Task<Matrix.Shared.Models.CellContainer> DuplicateCellContainer(Matrix.Shared.Models.CellContainer cellContainer)
        {
            if (cellContainer != null)
            {
                // Create a new CellContainer with a new ID
                Matrix.Shared.Models.CellContainer clonedCellContainer = StructureViewModel.VMGrids.VMCellContainers.CopyT(cellContainer);
                clonedCellContainer.ID = GenerateId();
                clonedCellContainer.Grid_ID = null;
                clonedCellContainer.Cells = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Cell>();

                // Fetch all Cells related to the original CellContainer from the database
                Expression<Func<Matrix.Shared.Models.Cell, bool>> cellPredicate = x => x.CellContainer_ID == cellContainer.ID;
                // Searches run one after another: a container with 2 cells, each with 3 execution
                // plugins, costs 1 cell search plus, per cell, 1 plugin search, 3 configuration
                // searches and 1 content search, 11 awaited searches in all.
                var childCells = await Matrix.App.Container.Resolve<IGenericRepository<Matrix.Shared.Models.Cell>>().SearchAsync(cellPredicate);

                foreach (var cell in childCells)
                {
                    // Clone the Cell
                    Matrix.Shared.Models.Cell clonedCell = StructureViewModel.VMGrids.VMCellContainers.VMCells.CopyT(cell);
                    clonedCell.ID = GenerateId();
                    clonedCell.CellContainer_ID = clonedCellContainer.ID;
                    clonedCell.CellContainer = clonedCellContainer;
                    clonedCell.ExecutionPlugins = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.ExecutionPlugin>();

                    // Fetch ExecutionPlugins for the original Cell
                    Expression<Func<Matrix.Shared.Models.ExecutionPlugin, bool>> executionPluginPredicate = x => x.Entity_ID == cell.ID;
                    var executionPluginsList = await Matrix.App.Container.Resolve<IGenericRepository<Matrix.Shared.Models.ExecutionPlugin>>().SearchAsync(executionPluginPredicate);

                    foreach (var execution in executionPluginsList)
                    {
                        Matrix.Shared.Models.ExecutionPlugin clonedExecution = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.CopyT(execution);
                        // The copy keeps no Plugin reference; its Entity and Entity_ID are pointed
                        // at the cloned cell just below.
                        clonedExecution.Plugin = null;
                        clonedExecution.ID = GenerateId();
                        clonedExecution.Entity_ID = clonedCell.ID;
                        clonedExecution.Entity = clonedCell;
                        clonedExecution.Configurations = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Configuration>();

                        // Fetch Configurations for the original ExecutionPlugin
                        Expression<Func<Matrix.Shared.Models.Configuration, bool>> configurationPredicate = x => x.ExecutionPlugin_ID == execution.ID;
                        var configurationsList = await Matrix.App.Container.Resolve<IGenericRepository<Matrix.Shared.Models.Configuration>>().SearchAsync(configurationPredicate);

                        foreach (var config in configurationsList)
                        {
                            Matrix.Shared.Models.Configuration clonedConfig = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMExecutionPlugin.VMConfigurations.CopyT(config);
                            clonedConfig.ID = GenerateId();
                            clonedConfig.ExecutionPlugin_ID = clonedExecution.ID;
                            // A configuration's Plugin reference is the execution plugin it
                            // belongs to, so it is pointed at the cloned execution plugin together
                            // with its key.
                            clonedConfig.Plugin = clonedExecution;
                            clonedExecution.Configurations.Add(clonedConfig);
                        }

                        clonedCell.ExecutionPlugins.Add(clonedExecution);
                    }

                    clonedCell.Contents = new Matrix.Shared.Models.TableSource<Matrix.Shared.Models.Content>();

                    // Fetch Contents for the original Cell
                    Expression<Func<Matrix.Shared.Models.Content, bool>> contentPredicate = x => x.Cell_ID == cell.ID;
                    var contentsList = await Matrix.App.Container.Resolve<IGenericRepository<Matrix.Shared.Models.Content>>().SearchAsync(contentPredicate);

                    foreach (var content in contentsList)
                    {
                        Matrix.Shared.Models.Content clonedContent = StructureViewModel.VMGrids.VMCellContainers.VMCells.VMContents.CopyT(content);
                        clonedContent.ID = GenerateId();
                        clonedContent.Cell_ID = clonedCell.ID;
                        clonedContent.Cell = clonedCell;
                        clonedCell.Contents.Add(clonedContent);
                    }

                    clonedCellContainer.Cells.Add(clonedCell);
                }

                return clonedCellContainer;
            }
            return null;
        }


        public void Refresh()
        {
        }

        #endregion
    }

}
