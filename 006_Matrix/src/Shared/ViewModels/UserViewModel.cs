/*
 * Manages the user list and the user held in Current: it loads users, and on each change of
 * Current it loads that user's structure sets into VMDBConfiguration and turns the user's JSON
 * settings into the editable UserSettings. A background task then swaps the shared browser data
 * folder to the new user, and the static WaitForUserChangeCompletion lets callers await that swap.
 * Export zips a user's structure sets into a .umtx archive, and import unpacks one into a new
 * user. Keyboard messages feed either sensor key calibration or scan messages and events. IR codes
 * are learned and sent through ConsoleLinker. Init must run before the instance commands exist.
 */
using Autofac;
using Matrix.DataAccess;
using Matrix.Helpers;
using Matrix.Shared;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.UirtServiceHelperClasses;
using Matrix.Shared.ViewModels;
using Newtonsoft.Json;
using Plugin.FilePicker;
using ServiceReference1;
using SharpCompress;
using SharpCompress.Archives;
using SharpCompress.Readers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

using Commands = Matrix.Shared.ViewModels.Commands;
using Windows.Storage;
using Matrix.Shared.ViewModels.Views;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using Rg.Plugins.Popup.Services;
using System.IO;
using ICSharpCode.SharpZipLib;

namespace Matrix.Shared.ViewModels
{
    public class UserViewModel : ViewModelBase<User>
    {
        #region Klassen-Variablen und Eigenschaften mit ihren Getter und Settern

        public delegate void ScanDelegate(ScanEventArgs args);
        public event ScanDelegate ScanCellsEvent;
        /// <summary>
        /// Compared with the key string that arrives in KeyboardListener messages. ManageKeyUp
        /// raises ToolbarKeyButtonPressedEvent for it only in the player, because the editor branch
        /// returns earlier.
        /// </summary>
        public string ToolbarKeyButton = "F4";
        /// <summary>
        /// ManageKeyUp checks this key before it splits into editor and player handling, so
        /// ExitCalibrationKeyButtonPressedEvent fires in both, as long as the sensor popup is
        /// closed.
        /// </summary>
        public string ExitCalibrationKeyButton = "F12";
        /// <summary>
        /// Raised at the end of ManageKeyUp for every key that reaches the player path. The item is
        /// the matched AccessibilityButton, or null when no button matches.
        /// </summary>
        public event ItemEventHandler ScanEvent;
        public event EventHandler<string> ToolbarKeyButtonPressedEvent;
        public event ItemEventHandler ExitCalibrationKeyButtonPressedEvent;
        Command _searchCommand;

        /// <summary>
        /// Taken from the application resources in Init. The IR methods use it to localize prompt
        /// and error texts, so it is null until Init has run.
        /// </summary>
        TranslateConverter translateConverter;
        /// <summary>
        /// Static, so it is shared by all instances. OnCurrentChange replaces it on each user
        /// change, and WaitForUserChangeCompletion hands out the Task of whichever source is stored
        /// at the moment of the call.
        /// </summary>
        static TaskCompletionSource<bool> userChangeTaskCompletionSource;

        /// <summary>
        /// Both events are raised only by SaveUserSettings, with null event arguments: Saved after
        /// a write, Aborted after the edits were reverted.
        /// </summary>
        public event EventHandler UserSettingsSaved;
        public event EventHandler UserSettingsAborted;
        /// <summary>
        /// These four events are raised only through the public Invoke helpers near the end of the
        /// class.
        /// </summary>
        public event ItemEventHandler ContactAdded;
        public event ItemEventHandler ContactRemoved;
        public event ItemEventHandler FavoriteWebsiteAdded;
        public event ItemEventHandler FavoriteWebsiteRemoved;


        public Command SearchCommand
        {
            get => _searchCommand;
            set
            {
                if (_searchCommand == value) return;
                var oldValue = _searchCommand;
                _searchCommand = value;
                // Like every setter here, it passes only the old value; the property name is
                // filled in by CallerMemberName in the OnPropertyChanged override.
                OnPropertyChanged(oldValue);
            }
        }

        public ICommand GoToChooseUserViewOrStructureViewOrPlayerCommand { get; private set; }
        public ICommand GoToStructureViewOrPlayerCommand { get; private set; }
        public ICommand CreateUserCommand { get; private set; }

        public ICommand SetStartingSetCommand { get; private set; }
        public ICommand SetStartingFavoriteUserCommand { get; private set; }
        public ICommand SetAutoScanAutoPlayCommand { get; private set; }
        public ICommand ExportUserCommand { get; private set; }
        public ICommand ImportUserCommand { get; private set; }

        /// <summary>
        /// OnCurrentChange sets this to null before the base call and to a new Command after it, so
        /// bindings see two changes and each user switch gets a fresh command instance.
        /// </summary>
        Xamarin.Forms.Command _saveUserSettingsCommand;
        public Xamarin.Forms.Command SaveUserSettingsCommand
        {
            get { return _saveUserSettingsCommand; }
            set
            {
                if (_saveUserSettingsCommand == value) return;
                var oldValue = _saveUserSettingsCommand;
                _saveUserSettingsCommand = value;
                OnPropertyChanged(oldValue);
            }
        }

        public ICommand CheckWordPresenceCommand { get; private set; }
        public ICommand UpdateCurrentSensorButtonCommand { get; private set; }
        public ICommand RunAutoscanTimerCommand { get; private set; }
        public ICommand SaveVoiceLanguageSettingsCommand { get; set; }
        public ICommand PlaySampleTextCommand { get; set; }
        public ICommand CreateNewContactCommand { get; set; }
        public ICommand AddContactCommand { get; set; }
        public ICommand RemoveContactCommand { get; set; }
        public ICommand SearchContactsCommand { get; set; }
        public ICommand AddWebsiteCommand { get; set; }
        public ICommand DeleteWebsiteCommand { get; set; }
        public ICommand AddUserRemoteControlCommand { get; set; }
        public ICommand OpenRenameRemotePopupCommand { get; set; }
        public ICommand RemoveUserRemoteControlCommand { get; set; }
        public ICommand OpenDeletePopupCommand { get; set; }
        public ICommand SaveButtonConfigCommand { get; set; }
        public ICommand RefreshDefaultControlCommand { get; set; }
        public ICommand OpenAcquirePopupCommand { get; set; }
        public ICommand AcquireIrCommand { get; private set; }
        public ICommand TransmitIrCommand { get; set; }
        public ICommand TestIrCommand { get; set; }

        /// <summary>
        /// Endpoint, Binding, callback, instance context and channel factory are created in Init
        /// only when still null, so a second Init call keeps the existing objects.
        /// </summary>
        public EndpointAddress Endpoint { get; private set; }
        public NetHttpBinding Binding { get; private set; }

        public UirtServiceCallback ServiceCallBack { get; private set; }
        public InstanceContext CallBackInstanceContext { get; private set; }
        public DuplexChannelFactory<IUirtService> DuplexServiceChannel { get; private set; }

        /// <summary>
        /// Chooses the branch in ManageKeyUp: while true, incoming keys are stored on
        /// CurrentAccessibilityButton as calibration and no scan messages or events are sent.
        /// </summary>
        public bool IsSensorPopupOpen { get; set; } = false;

        /// <summary>
        /// The sensor button that is waiting for a key during calibration.
        /// UpdateCurrentSensorButtonCommand sets it.
        /// </summary>
        AccessibilityButton _currentAccessibilityButton;
        public AccessibilityButton CurrentAccessibilityButton
        {
            get { return _currentAccessibilityButton; }
            set
            {
                if (_currentAccessibilityButton == value)
                    return;
                var oldValue = _currentAccessibilityButton;
                _currentAccessibilityButton = value;
                OnPropertyChanged(oldValue);
            }
        }

        private bool _selectionIsOn;
        public bool SelectionIsOn
        {
            get => _selectionIsOn;
            set
            {
                if (_selectionIsOn == value)
                    return;
                var oldValue = _selectionIsOn;
                _selectionIsOn = value;
                OnPropertyChanged(oldValue);
            }
        }

        /// <summary>
        /// Both repositories are resolved from the Autofac container in every constructor. Import
        /// updates configurations through the first, and Load reads all structure sets through the
        /// second.
        /// </summary>
        IGenericRepository<Configuration> configurationsRepository;
        IGenericRepository<StructureSet> structureSetRepository;

        /// <summary>
        /// Child view model for the structure sets. Its Query starts as "match nothing" in Init and
        /// is narrowed to the current user's ID in OnCurrentChange.
        /// </summary>
        DBConfigurationViewModel _VMDBConfiguration;
        public DBConfigurationViewModel VMDBConfiguration
        {
            get => _VMDBConfiguration;
            set
            {
                if (_VMDBConfiguration == value) return;
                var oldValue = _VMDBConfiguration;
                _VMDBConfiguration = value;
                OnPropertyChanged(oldValue);
            }
        }

        StructureSet _setId = null;
        /// <summary>
        /// Setting this also writes the set's ID into Current.StartingSetID, so Current must not be
        /// null. A null set stores null. For example, a set with ID "s1" makes
        /// Current.StartingSetID "s1".
        /// </summary>
        public StructureSet SetID
        {
            get => _setId;
            set
            {
                if (_setId == value) return;
                var oldValue = _setId;
                _setId = value;
                // The getter is read after the field was assigned, so this takes the new value.
                Current.StartingSetID = SetID?.ID;
                OnPropertyChanged(oldValue);
            }
        }

        UserSettings _userSettings;
        /// <summary>
        /// A deserialized working copy of Current.UserSettings. Edits stay in this object until
        /// SaveUserSettings serializes it back into the user, or until "Abort" refills it from the
        /// stored JSON.
        /// </summary>
        public UserSettings UserSettings
        {
            get => _userSettings;
            set
            {
                if (_userSettings == value)
                    return;
                var oldValue = _userSettings;
                _userSettings = value;
                OnPropertyChanged(oldValue);
            }
        }

        bool _isWordPresent;
        /// <summary>
        /// Holds the result of the last non-null DictionaryLookUp call.
        /// </summary>
        public bool IsWordPresent
        {
            get => _isWordPresent;
            set
            {
                if (_isWordPresent == value)
                    return;
                var oldValue = _isWordPresent;
                _isWordPresent = value;
                OnPropertyChanged(oldValue);
            }
        }

        private string _temporaryUserName;
        /// <summary>
        /// It has no change notification. It holds the name the user should get: OnCurrentChange
        /// sets it to the user's name, and import sets it to a deduplicated name. Save compares it
        /// with Current.Name to rename or create folders, and the progress popups show it as task
        /// name.
        /// </summary>
        public string TemporaryUserName
        {
            get { return _temporaryUserName; }
            set { _temporaryUserName = value; }
        }

        /// <summary>
        /// Fetched once when the object is created. DeleteUserFolders and UserImport declare local
        /// variables of the same name that hide this field; the one in UserImport is an
        /// ISetManager.
        /// </summary>
        IFolderManager folderManager { get; set; } = DependencyService.Get<IFolderManager>(DependencyFetchTarget.GlobalInstance);

        #endregion


        #region Init-Methoden

        /// <summary>
        /// No query, empty includes, and NoSetCurrent false.
        /// </summary>
        public UserViewModel() : base(null, new Includes<User>(), false) 
        {
            configurationsRepository = App.Container.Resolve<IGenericRepository<Configuration>>();
            structureSetRepository = App.Container.Resolve<IGenericRepository<StructureSet>>();
        }
        public UserViewModel(Expression<Func<User, bool>> query = null, Includes<User> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
            configurationsRepository = App.Container.Resolve<IGenericRepository<Configuration>>();
            structureSetRepository = App.Container.Resolve<IGenericRepository<StructureSet>>();
        }

        /// <summary>
        /// Copies only the query, includes and NoSetCurrent flag of the given view model, not its
        /// items or Current.
        /// </summary>
        public UserViewModel(UserViewModel viewmodel) : base(viewmodel.Query, viewmodel.Includes, viewmodel.NoSetCurrent)
        {
            configurationsRepository = App.Container.Resolve<IGenericRepository<Configuration>>();
            structureSetRepository = App.Container.Resolve<IGenericRepository<StructureSet>>();
        }

        /// <summary>
        /// Builds the service objects, the child view model and all instance commands, then sets
        /// the Default user template and subscribes to keyboard messages. base.Init runs last, so
        /// everything it may touch is already set up.
        /// </summary>
        public override void Init()
        {
            #region Verwaltungs Objekte Die art und weise an die generiert werden

            // The as-cast yields null if the resource is missing or is of another type.
            translateConverter = Xamarin.Forms.Application.Current.Resources["TranslateConverter"] as TranslateConverter;

            Endpoint = Endpoint ?? new EndpointAddress("http://localhost:8733/Design_Time_Addresses/UirtServiceLibrary/Service1/");

            Binding = Binding ?? new NetHttpBinding();

            // The order is needed: the instance context wraps the callback, and the channel
            // factory needs that context together with the binding and the endpoint.
            ServiceCallBack = ServiceCallBack ?? new UirtServiceCallback();

            CallBackInstanceContext = CallBackInstanceContext ?? new InstanceContext(ServiceCallBack);

            DuplexServiceChannel = DuplexServiceChannel ?? new DuplexChannelFactory<IUirtService>(CallBackInstanceContext, Binding, Endpoint);

            // Progress and results of IR learning that arrive from the service are passed on to
            // UserSettings through these two handlers.
            ServiceCallBack.CodeAcquired += OnAcquiringComplete;
            ServiceCallBack.SignalProgressChanged += OnAcquiringCode;
            #endregion

            // The query x => false loads no sets until OnCurrentChange sets a real one. The third
            // argument is an assignment: it sets this instance's NoSetCurrent to true and passes
            // true on.
            VMDBConfiguration = new DBConfigurationViewModel(x => false, new Includes<StructureSet>(), NoSetCurrent = true);
            // The handler is empty, and Dispose detaches it again.
            VMDBConfiguration.ParentNotify += VMDBConfiguration_ParentNotify;

            // Matches names without regard to case, by lowering both sides: "an" finds "Anna" and
            // "Joan". A null parameter or a user with a null Name throws.
            SearchCommand = new Command((text) => Search(x => x.Name.ToLowerInvariant().Contains(text.ToString().ToLowerInvariant())));

            GoToChooseUserViewOrStructureViewOrPlayerCommand
                = new Command(GoToChooseUserViewOrStructureViewOrPlayer);
            GoToStructureViewOrPlayerCommand
                = new Command(GoToStructureViewOrPlayer);

            // Shows a progress popup and then starts UserExport. Progress<T> captures the
            // synchronization context of the thread that creates it, so reports reach the popup
            // view model on that context. UserExport is async void, so this command returns at its
            // first await, and UserExport closes the popup itself.
            ExportUserCommand = new Command((par =>
            {
                var vm = new ProgressBarPopupViewModel(true);
                IProgress<(float progValue, string progText)> progress = new Progress<(float progValue, string progText)>(tuple =>
                {
                    vm.ProgressValue = tuple.progValue;
                    vm.CurrentItemName = tuple.progText;
                    // The name is read at each report, not at creation, so a changed
                    // TemporaryUserName shows up in later ticks.
                    vm.CurrentTaskName = TemporaryUserName;
                });

                var Navigationargument = new NavigationInfo() { Command = Commands.PopupNavigationPush, NavigationTarget = "Matrix.View.Popup.ProgressBarPopup", Context = vm };
                AppViewModel.App.PopupNavigationCommand.Execute(Navigationargument);

                UserExport(par, progress);
            }));

            // The same popup pattern as export. UserImport sets TemporaryUserName to the
            // deduplicated name, so later reports show that name as the task.
            ImportUserCommand = new Command(par =>
            {
                var vm = new ProgressBarPopupViewModel(true);
                IProgress<(float progValue, string progText)> progress = new Progress<(float progValue, string progText)>(tuple =>
                {
                    vm.ProgressValue = tuple.progValue;
                    vm.CurrentItemName = tuple.progText;
                    vm.CurrentTaskName = TemporaryUserName;
                });

                var Navigationargument = new NavigationInfo() { Command = Commands.PopupNavigationPush, NavigationTarget = "Matrix.View.Popup.ProgressBarPopup", Context = vm };
                AppViewModel.App.PopupNavigationCommand.Execute(Navigationargument);

                UserImport(par, progress);
            });


            UpdateCurrentSensorButtonCommand = new Command(UpdateCurrentSensorButton);

            RunAutoscanTimerCommand = new Command(RunAutoscan);


            // The command parameter is the word to look up.
            CheckWordPresenceCommand = new Xamarin.Forms.Command(DictionaryLookUp);

            /// to get the UserSettings Command from the Switch Toggled Event in the EditUserSettingsSpeechPages.xml.cs File
            SaveVoiceLanguageSettingsCommand = new Command((object obj) =>
            {
                // The parameter is passed through unchanged, so the string "Abort" reverts the
                // edits instead of saving.
                SaveUserSettings(obj);
            });

            PlaySampleTextCommand = new Command(txt =>
            {
                // These lambdas read the UserSettings property when they run, so they act on the
                // settings of whichever user is current at that moment, not at Init.
                UserSettings.PlaySampleText(txt);
            });

            CreateNewContactCommand = new Command(par =>
            {
                UserSettings.CreateNewContact();
            });

            AddContactCommand = new Command(par =>
            {
                // The parameter is cast directly, so anything other than a UserContact throws
                // InvalidCastException.
                UserSettings.AddContact((UserContact)par);
            });

            SearchContactsCommand = new Command(par =>
            {
                UserSettings.GetContacts(par);
            });

            RemoveContactCommand = new Command(par =>
            {
                UserSettings.RemoveContact(par);
            });

            AddWebsiteCommand = new Command(par =>
            {
                // ToString is called on the parameter, so a null parameter throws
                // NullReferenceException here.
                UserSettings.AddWebsite(par.ToString());
            });

            DeleteWebsiteCommand = new Command(par =>
            {
                UserSettings.DeleteWebsite(par.ToString());
            });

            AddUserRemoteControlCommand = new Command(n =>
            {
                UserSettings.AddRemoteControl();
            });

            OpenDeletePopupCommand = new Command(OpenDeletePopup);
            // It is bound without a parameter, so SaveUserSettings gets null and saves rather than
            // aborts.
            SaveButtonConfigCommand = new Command(SaveUserSettings);

            RefreshDefaultControlCommand = new Command(RefreshDefaultRemote);
            OpenAcquirePopupCommand = new Command(OpenAcquirePopup);
            AcquireIrCommand = new Command(AcquireIrCode);
            TransmitIrCommand = new Command(TransmitIrCode);
            TestIrCommand = new Command(TestIrCode);
            OpenRenameRemotePopupCommand = new Command(OpenRenamePopup);
            RemoveUserRemoteControlCommand = new Command(DeleteRemoteControl);

            // The template CreateUser copies from. Only Name and PreviewImage are taken from it
            // there; Username is not copied.
            Default.Name = "";
            Default.Username = "Username";
            Default.PreviewImage = "AutoUserPreview.png";

            // Unsubscribing first keeps a repeated Init from registering this instance twice for
            // the same message.
            Xamarin.Forms.MessagingCenter.Unsubscribe<IKeyboardListener, string>(this, "KeyboardListener");
            Xamarin.Forms.MessagingCenter.Subscribe<IKeyboardListener, string>(this, "KeyboardListener",
                                                                        (sender, args) =>
                                                                        {
                                                                            ManageKeyUp(args);
                                                                        });

            base.Init();
        }

        private void RunAutoscan(object obj)
        {
            // Sends a bare message with this view model as sender; the handling is done by
            // subscribers of "RunAutoscanTimer".
            MessagingCenter.Send(this, "RunAutoscanTimer");
        }

        private void DictionaryLookUp(object s)
        {
            // A null word leaves IsWordPresent at its previous value.
            if (s == null)
                return;

            // ToLower uses the current culture, so the word is checked in lower case.
            var text = s.ToString().ToLower();

            IsWordPresent = DependencyService.Get<IPredictionEngine>(DependencyFetchTarget.GlobalInstance).CheckWordPresence(text);
        }

        /// <summary>
        /// Creates the user-level commands after the base ones. CreateUserCommand ignores its
        /// parameter.
        /// </summary>
        public override void InitStaticCommands()
        {
            base.InitStaticCommands();
            CreateUserCommand = new Command((n) =>
            {
                CreateUser();
            });

            SetStartingSetCommand = new Command(SetStartingSet);
            SetStartingFavoriteUserCommand = new Command(SetStartingFavoriteUser);
            SetAutoScanAutoPlayCommand = new Command(SetAutoScanAutoPlay);
        }

        /// <summary>
        /// The work before the base call prepares the new user's sets and settings. The work after
        /// it starts the browser data swap and recreates SaveUserSettingsCommand. When newValue is
        /// null, the first block is skipped and UserSettings keeps the previous user's object.
        /// </summary>
        public override void OnCurrentChange(User oldValue, User newValue)
        {
            #region before base.OnCurrentChange() call

            if (newValue != null)
            {
                var id = newValue.ID;
                // New structure sets created through the child view model get this user's ID and
                // the default preview image.
                VMDBConfiguration.Default = new StructureSet()
                {
                    User_ID = id,
                    PreviewImage = "AutoStructurePreview.png"
                };

                // The lambda captures the local id, not newValue, so the filter is fixed to this
                // user's ID.
                VMDBConfiguration.Query = x => x.User_ID == id;
                VMDBConfiguration.NoSetCurrent = this.NoSetCurrent;
                // The starting set lookup below searches Items after this Load call.
                VMDBConfiguration.Load();

                if(!string.IsNullOrEmpty(newValue.StartingSetID))
                {
                    // If no loaded set has the stored ID, SetID keeps its previous value.
                    var structureSet = VMDBConfiguration.Items.FirstOrDefault(s => s.ID == newValue.StartingSetID);

                    if(structureSet != null)
                    {
                        SetID = structureSet;
                    }

                }

                // The eye tracker is stopped on each user change, and only if ConsoleLinker has an
                // instance.
                ConsoleLinker.Instance?.StopEyeTracker();

                // darf so früh gesetzt sein, das zu betroffene Commando ist nur an 
                // die go button gepinnt und wird nach auswählen eines neuen Users resetiert
                SaveUserSettingsCommand = null;
                // A user without settings gets a serialized default written into the entity, so
                // the string is not null after this line and only an empty string leads to the
                // fallback below.
                newValue.UserSettings = newValue.UserSettings ?? JsonConvert.SerializeObject(new UserSettings());

                // Deserializing creates a new object, so changes to this.UserSettings do not reach
                // the user entity until SaveUserSettings serializes them back.
                this.UserSettings = !string.IsNullOrEmpty(newValue.UserSettings) ? JsonConvert.DeserializeObject<UserSettings>(newValue.UserSettings)
                    : new UserSettings();


                // Starting equal to the user's name means a Save without a rename neither renames
                // nor creates folders.
                TemporaryUserName = newValue.Name;
            }

            #endregion

            base.OnCurrentChange(oldValue, newValue);

            // Each change gets a new source. Callers that took the Task of an earlier change keep
            // waiting on that older one.
            userChangeTaskCompletionSource = new TaskCompletionSource<bool>();

            // The browser-data copy runs off the UI thread; callers that need the profile's
            // browser data in place must await WaitForUserChangeCompletion first. The wait ends
            // even when a copy fails (on a first start the browser has made no folder yet).
            Task.Run(() =>
            {
                try
                {
                    // Only the two ID strings reach the copy; either one is null when there was no
                    // old or no new user.
                    HandleUserBrowserDataChange(oldValue?.ID, newValue?.ID);
                }
                finally
                {
                    userChangeTaskCompletionSource.SetResult(true);
                }
            });


            #region after base.OnCurrentChange() call

            //reinitialisieren des SaveUserSettingsCommands wenn basis Event OnCurrentChange sein Arbeit vollen
            // siehe AppViewModel Razor Switch
            // wirkt wie Reset 
            SaveUserSettingsCommand = new Xamarin.Forms.Command(SaveUserSettings);

            #endregion
        }

        /// <summary>
        /// Keeps one live browser profile folder, EBWebView, and swaps it per user. It takes a
        /// first snapshot as DefaultWebView, saves the live folder into "&lt;oldId&gt;BrowserData",
        /// and then fills the live folder from "&lt;newId&gt;BrowserData" or from the default. For
        /// example, a switch from ID "a1" to "b2" with no "b2BrowserData" copies EBWebView into
        /// "a1BrowserData" and then DefaultWebView into EBWebView. Copies only add or overwrite
        /// files, so files that exist only in the target stay.
        /// </summary>
        private void HandleUserBrowserDataChange(string oldUserId, string newUserId)
        {
            string appDataPath = ApplicationData.Current.LocalFolder.Path;
            string browserDataPath = Path.Combine(appDataPath, "EBWebView");
            string defaultWebViewPath = Path.Combine(appDataPath, "DefaultWebView");


            // The default snapshot is taken only when the folder does not exist yet, so later runs
            // never refresh it.
            if (!Directory.Exists(defaultWebViewPath))
            {
                Directory.CreateDirectory(defaultWebViewPath);
                CopyFolderContents(browserDataPath, defaultWebViewPath);
            }

            // Choosing the same user again leaves the browser data as it is.
            if (oldUserId != newUserId)
            {
                if (!string.IsNullOrEmpty(oldUserId))
                {
                    string oldUserDataPath = Path.Combine(appDataPath, oldUserId + "BrowserData");
                    CopyFolderContents(browserDataPath, oldUserDataPath);
                }

                string newUserDataPath = Path.Combine(appDataPath, newUserId + "BrowserData");
                if (Directory.Exists(newUserDataPath))
                {
                    CopyFolderContents(newUserDataPath, browserDataPath);
                }
                else
                {
                    CopyFolderContents(defaultWebViewPath, browserDataPath);
                }
            }
        }

        public static Task WaitForUserChangeCompletion()
        {
            // Before the first user change there is no source, so the caller gets an already
            // completed task.
            return userChangeTaskCompletionSource?.Task ?? Task.CompletedTask;
        }

        /// <summary>
        /// Recursively copies files and subfolders, and overwrites files of the same name. Nothing
        /// in the destination is deleted, so the result is a merge. If the source folder does not
        /// exist, GetFiles throws DirectoryNotFoundException.
        /// </summary>
        public static void CopyFolderContents(string sourcePath, string destinationPath)
        {
            if (!Directory.Exists(destinationPath))
            {
                Directory.CreateDirectory(destinationPath);
            }

            string[] files = Directory.GetFiles(sourcePath);
            foreach (string file in files)
            {
                string destFile = Path.Combine(destinationPath, Path.GetFileName(file));
                File.Copy(file, destFile, true);
            }

            string[] folders = Directory.GetDirectories(sourcePath);
            foreach (string folder in folders)
            {
                string destFolder = Path.Combine(destinationPath, Path.GetFileName(folder));
                CopyFolderContents(folder, destFolder);
            }
        }


        /// <summary>
        /// The new user is built from the Default template and made Current. It is neither added to
        /// Items nor saved here.
        /// </summary>
        public User CreateUser()
        {
            var newUser = new User()
            {
                Name = Default.Name,
                PreviewImage = Default.PreviewImage
            };
            Current = newUser;
            return newUser;
        }

        public override User Add(object item = null)
        {
            return base.Add(item);
        }

        /// <summary>
        /// Async void, so callers cannot await it or see its errors. It deletes the four media
        /// folders named after the user, then the profile folders named after the user's ID and
        /// name. The first exception ends the remaining deletions and is dropped by the empty
        /// catch.
        /// </summary>
        protected async void DeleteUserFolders(User user)
        {
            // An empty name would make each Path.Combine below return the profiles root itself.
            if (user == null || string.IsNullOrWhiteSpace(user?.Name))
                return;

            var folderManager = DependencyService.Get<IFolderManager>(DependencyFetchTarget.GlobalInstance);
            if (folderManager == null) return;

            try
            {
                string DocumentFolderPath = folderManager.GetDocumentsMatrixProfilesFolderPath();
                string PicturesFolderPath = folderManager.GetPicturesMatrixProfilesFolderPath();
                string MusicFolderPath = folderManager.GetMusicMatrixProfilesFolderPath();
                string VideosFolderPath = folderManager.GetVideosMatrixProfilesFolderPath();

                await folderManager.DeleteFolderAsync(System.IO.Path.Combine(DocumentFolderPath, user.Name));
                await folderManager.DeleteFolderAsync(System.IO.Path.Combine(PicturesFolderPath, user.Name));
                await folderManager.DeleteFolderAsync(System.IO.Path.Combine(MusicFolderPath, user.Name));
                await folderManager.DeleteFolderAsync(System.IO.Path.Combine(VideosFolderPath, user.Name));


                // Recursive deletes; Directory.Delete throws when the folder is missing, so a
                // missing ID folder also skips the name folder.
                System.IO.Directory.Delete(System.IO.Path.Combine(AppViewModel.Folder, "Profiles", user.ID), true);
                System.IO.Directory.Delete(System.IO.Path.Combine(AppViewModel.Folder, "Profiles", user.Name), true);
            }
            catch(Exception) { }
        }

        public override void Dispose()
        {
            if (VMDBConfiguration != null)
            {
                // Detaches the handler that Init attached before the base class disposes.
                VMDBConfiguration.ParentNotify -= VMDBConfiguration_ParentNotify;
            }
            base.Dispose();
        }

        /// <summary>
        /// Loads the user's structure sets, starts the folder deletion without waiting, removes the
        /// user from the repository and the list, and then deletes the user's sets. A null item
        /// means Current; any other item must be a User or the cast throws.
        /// </summary>
        public override async void DeleteItem(object item = null)
        {
            var entity = item != null ? (User)item : Current;

            if (entity == null) return;

            VMDBConfiguration.Load(x => x.User_ID == entity.ID);
            // ToList takes a fixed copy before the user is removed, so the sets to delete stay the
            // same if VMDBConfiguration reloads meanwhile.
            var tmpItems = VMDBConfiguration.Items.Where(w => w.User_ID == entity.ID).ToList();
            DeleteUserFolders(entity);

            await gar.DeleteAsync(entity.ID);
            base.DeleteItem(entity);

            // Current of the child is cleared before its items are deleted.
            VMDBConfiguration.Current = null;
            VMDBConfiguration.DeleteItems(tmpItems);
        }

        public void SetStartingSet(object parameter)
        {

            // The parameter must be a boxed bool: null throws NullReferenceException and other
            // types throw InvalidCastException. Only false does something, it clears the starting
            // set; true leaves SetID for the UI to choose.
            if (!(bool)parameter)
            {
                SetID = null;
            }
        }


        public void SetStartingFavoriteUser(object parameter)
        {
            // Same unboxing rule as SetStartingSet, and Current must not be null.
            bool isFavorite = (bool)parameter;

            // Update the current user's favorite status
            Current.IsFavoriteUser = isFavorite;

            // If the current user is favorite, update all other users to false
            if (isFavorite)
            {
                // Setting true clears the flag on every other user, compared by reference, so at
                // most one user in Items is favorite afterwards. Setting false leaves the other
                // users unchanged.
                foreach (var user in Items)
                {
                    if (user != Current)
                    {
                        user.IsFavoriteUser = false;
                    }
                }
            }
        }


        
        /// <summary>
        /// Exports each of the current user's structure sets, writes a JSON list of their names,
        /// database names and IDs into a staging folder, and zips that folder into
        /// "&lt;name&gt;.umtx" in the app folder. The archive bytes are then written to
        /// Documents/Matrix/Exports, the staging folder and the temporary archive are removed, and
        /// the progress popup is closed. If the staging folder cannot be created, the method
        /// returns at once.
        /// </summary>
        public async void UserExport(object parameter, IProgress<(float progValue, string progText)> progress)
        {
            bool saveInLocalState = true;
            if (!await folderManager.CreateFolderAsync(AppViewModel.Folder, "StructureSetExport")) return;

            string localStateCurrentUserUmtxPath = Path.Combine(AppViewModel.Folder, Current.Name + ".umtx");
            string exportStrucuFolder = Path.Combine(AppViewModel.Folder, "StructureSetExport");
            string dbconfPath = Path.Combine(exportStrucuFolder, Current.Name + ".json");

            List<StructureSet> dataList = new List<StructureSet>();

            VMDBConfiguration.Current = null;
            for (int i = 0; i < VMDBConfiguration.Items.Count; i++)
            {
                StructureSet item = VMDBConfiguration.Items[i];
                // Each set export is awaited before the next one starts, so sets are exported one
                // after another.
                await VMDBConfiguration.StructureSetExport(item.DBName, item.Name, saveInLocalState);

                // The JSON list keeps only these three fields of each set.
                StructureSet newItem = new StructureSet()
                {
                    Name = item.Name,
                    DBName = item.DBName,
                    ID = item.ID,
                };

                (float progValue, string progText) progresstick = ((float)i / VMDBConfiguration.Items.Count, newItem.Name);
                // The value is i / Count before the set counts as done. With four sets the ticks
                // are 0, 0.25, 0.5 and 0.75, and this loop never reports 1.
                progress.Report(progresstick);

                dataList.Add(newItem);
            }

            string json = Newtonsoft.Json.JsonConvert.SerializeObject(dataList, Newtonsoft.Json.Formatting.Indented);
            File.WriteAllText(dbconfPath, json);

            // A null password makes SharpZipLib write unencrypted entries.
            CreateSample(localStateCurrentUserUmtxPath, null, exportStrucuFolder);

            // The whole archive is read into memory before it is written to the export path.
            var data = File.ReadAllBytes(localStateCurrentUserUmtxPath);
            string exportFolderUmtxPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Matrix", "Exports");
            string fullFilePath1 = Path.Combine(exportFolderUmtxPath, Current.Name + ".umtx");

            // The continuation lambda is async, so awaiting ContinueWith waits only until that
            // lambda reaches its first await. Deleting the staging folder and the temporary
            // archive can finish after the popup is closed below.
            await WriteDataToFileAsync(fullFilePath1, data).ContinueWith(async n =>
            {
                await folderManager.DeleteFolderAsync(exportStrucuFolder);
                File.Delete(localStateCurrentUserUmtxPath);
            });


            var Navigationargument = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
            AppViewModel.App.PopupNavigationCommand.Execute(Navigationargument);

            // DisplayAlert needs the main thread, so the alert is posted there.
            Device.BeginInvokeOnMainThread(() =>
            {
                Xamarin.Forms.Application.Current.MainPage.DisplayAlert("StructureSetExport", "StructureSetExport of " + Current.Name + " completed", "Ok");
            });
        }


        /// <summary>
        /// The stream comes from the folder manager and is disposed by the using block after one
        /// write of the whole array.
        /// </summary>
        private async Task WriteDataToFileAsync(string fullFilePath, byte[] data)
        {
            using (var fileStream = await folderManager.OpenStreamForWrite(fullFilePath))
            {
                await fileStream.WriteAsync(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Zips a folder into a new file; File.Create overwrites an existing file. Level 3 on
        /// SharpZipLib's 0–9 scale favours speed over size. folderOffset cuts the folder path and
        /// its separator off each entry name: for "C:\X\Export", 11 characters without a trailing
        /// backslash, the offset is 12, so "C:\X\Export\a.json" becomes "a.json".
        /// </summary>
        public void CreateSample(string outPathname, string password, string folderName)
        {
            using (FileStream fs = File.Create(outPathname))
            using (ZipOutputStream s = new ZipOutputStream(fs))
            {
                s.SetLevel(3);
                s.Password = password;

                int folderOffset = folderName.Length + (folderName.EndsWith("\\") ? 0 : 1);
                CompressFolder(folderName, s, folderOffset);
            }
        }

        /// <summary>
        /// Writes all files of a folder first and then recurses into the subfolders with the same
        /// offset, so nested files keep their relative path. CleanName turns backslashes into
        /// forward slashes, so a nested file becomes "sub/b.mtx".
        /// </summary>
        private void CompressFolder(string path, ZipOutputStream zipStream, int folderOffset)
        {
            string[] files = Directory.GetFiles(path);
            foreach (string file in files)
            {
                var fileInfo = new FileInfo(file);
                var entry = new ZipEntry(ZipEntry.CleanName(file.Substring(folderOffset)));
                // Date and size are set before PutNextEntry so that the entry header carries them.
                entry.DateTime = fileInfo.LastWriteTime;
                entry.Size = fileInfo.Length;
                zipStream.PutNextEntry(entry);

                // A new 4 KB buffer is used for each file; StreamUtils.Copy moves the file through
                // it into the current entry.
                byte[] buffer = new byte[4096];
                using (FileStream input = File.OpenRead(file))
                {
                    StreamUtils.Copy(input, zipStream, buffer);
                }
                zipStream.CloseEntry();
            }

            string[] folders = Directory.GetDirectories(path);
            foreach (string folder in folders)
            {
                CompressFolder(folder, zipStream, folderOffset);
            }
        }

        /// <summary>
        /// Lets the user pick a .umtx file, copies it into the app folder, extracts it there and
        /// deletes the archive. It then adds a user, finds a free name, imports every *.mtx in the
        /// app folder, collects the old-to-new set ID mapping, passes matching configurations to
        /// UpdateAsync, saves, and closes the progress popup. Cancelling the picker only closes the
        /// popup.
        /// </summary>
        public async void UserImport(object parameter, IProgress<(float progValue, string progText)> progress)
        {
            string localStateUmtxpath;

            var fileData = await Plugin.FilePicker.CrossFilePicker.Current.PickFile(new string[] { ".umtx" });

            if (fileData != null)
            {
                // Replace removes every ".umtx" in the name, not only the suffix.
                string newUserName = fileData.FileName.Replace(".umtx", "");
                string newUmtxFileFullPath = Path.Combine(AppViewModel.Folder, newUserName + ".umtx");
                await WriteDataToFileAsync(newUmtxFileFullPath, fileData.DataArray);
                localStateUmtxpath = newUmtxFileFullPath;

                if (localStateUmtxpath != null)
                {
                    // This local is an ISetManager and hides the folderManager field within this
                    // block.
                    var folderManager = DependencyService.Get<ISetManager>(DependencyFetchTarget.GlobalInstance);
                    folderManager.ZipExtractToDirectory(localStateUmtxpath, AppViewModel.Folder);
                }

                // Only the archive is deleted; the extracted .mtx and .json files stay in the app
                // folder until they are processed below.
                File.Delete(localStateUmtxpath);

                AddCommand.Execute(null);

                string tempUserName = newUserName;
                int tempValue = 1;

                // Appends a rising number until the name is free. With "Anna" and "Anna1" in Items
                // the loop tries "Anna1", then settles on "Anna2". The name is only stored in
                // TemporaryUserName; Save later writes it into Current.Name.
                while (Items.Any(x => x.Name == tempUserName))
                {
                    tempUserName = newUserName + tempValue.ToString();
                    tempValue++;
                }
                TemporaryUserName = tempUserName;

                Dictionary<string, string> dictonaryIds = new Dictionary<string, string>();

                // Every .mtx file in the app folder is taken, not only the ones from this archive.
                string[] StructuresSetMtxPath = Directory.GetFiles(AppViewModel.Folder, "*.mtx");

                for (int i = 0; i < StructuresSetMtxPath.Length; i++)
                {
                    var structureSetMtxPath = StructuresSetMtxPath[i];

                    // The import goes through AppViewModel.App.UserDB's VMDBConfiguration.
                    var data = await AppViewModel.App.UserDB.VMDBConfiguration.StructureSetImport(structureSetMtxPath);

                    bool result = data != null;
                    // The first failed set ends the import: sets imported so far stay, and the
                    // remaining .mtx files and the .json file are left in the app folder.
                    if (!result)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error", "Error during import of " + Current.Name + "!", "Ok");
                        });

                        var Navigationarguments = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                        AppViewModel.App.PopupNavigationCommand.Execute(Navigationarguments);
                        return;
                    }

                    (float progValue, string progText) progresstick = ((float)i / StructuresSetMtxPath.Length, data.name);
                    progress.Report(progresstick);
                    // Dictionary.Add throws ArgumentException if two imports return the same old
                    // ID.
                    dictonaryIds.Add(data.oldID, data.newID);

                    // Each file is deleted on the thread pool without waiting, so the loop goes on
                    // at once.
                    Task.Run(() =>
                    {
                        File.Delete(structureSetMtxPath);
                    });
                }

                string[] jsonPathfile = Directory.GetFiles(AppViewModel.Folder, "*.json");

                if (jsonPathfile != null)
                {
                    // Only the first *.json file in the app folder is used, and its presence
                    // decides whether the configuration pass and Save run.
                    string jsonPath = jsonPathfile.FirstOrDefault();
                    if (!string.IsNullOrEmpty(jsonPath))
                    {
                        foreach (var item in AppViewModel.App.UserDB.VMDBConfiguration.Items)
                        {
                            foreach (var ids in dictonaryIds)
                            {
                                // Finds configurations whose Value text contains an old set ID.
                                // Each match is passed back to UpdateAsync with its own ID and the
                                // object as read.
                                var conf = await configurationsRepository.SearchAsync(a => a.Value.Contains(ids.Key));

                                if (conf.Count() > 0)
                                {
                                    foreach (var c in conf)
                                    {
                                        await configurationsRepository.UpdateAsync(c.ID, c);
                                    }
                                }
                            }
                        }

                        // Save applies TemporaryUserName to Current, so the imported user gets the
                        // deduplicated name here.
                        Save();

                        Task.Run(() =>
                        {
                            File.Delete(jsonPath);
                        });
                    }

                    // The alert is awaited, so the progress popup stays open until the user closes
                    // the alert.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Import", "Import of " + Current.Name + " completed", "Ok");
                    var Arguments = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                    AppViewModel.App.PopupNavigationCommand.Execute(Arguments);
                }
                else
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Error Import", "Import of " + Current.Name + " not completed. Missing a file .json", "Ok");
                    var Arguments = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                    AppViewModel.App.PopupNavigationCommand.Execute(Arguments);
                }

            }
            else
            {
                var Arguments = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                AppViewModel.App.PopupNavigationCommand.Execute(Arguments);
            }
        }

        /// <summary>
        /// The parameter must be a boxed bool. The method has no await, so it runs to its end at
        /// once.
        /// </summary>
        public async void SetAutoScanAutoPlay(object parameter)
        {
            bool openLastProject = (bool)parameter;

            UserSettings.ScanEngineMode = openLastProject;
        }

        /// <summary>
        /// Ignores both parameters. It replaces Items with all users from the repository, makes
        /// sure each user has its four media folders, and hands all structure sets to
        /// DeleteOrphanSets when there are any. It is async void, so Items is replaced only after
        /// the first two awaits and callers cannot wait for the folders.
        /// </summary>
        public async override void Load(object item = null, Action<object> OnCompleted = null)
        {
            var users = await gar.GetAllAsync();
            var validStructureSets = await structureSetRepository.GetAllAsync();
            Items = new TableSource<User>(users);

            foreach (var usr in users)
            {
                // Folders are named after the user's name, so a rename must also rename these
                // folders, which Save does.
                await folderManager.CreateFolderAsync(folderManager.GetDocumentsMatrixProfilesFolderPath(), usr.Name);
                await folderManager.CreateFolderAsync(folderManager.GetPicturesMatrixProfilesFolderPath(), usr.Name);
                await folderManager.CreateFolderAsync(folderManager.GetVideosMatrixProfilesFolderPath(), usr.Name);
                await folderManager.CreateFolderAsync(folderManager.GetMusicMatrixProfilesFolderPath(), usr.Name);
            }

            // check if something was deleted in Light DB
            if (validStructureSets.Any())
            {
                ExtensionCommand.Call(Commands.DeleteOrphanSets, validStructureSets); // implemented in SetsPageViewModel:DeleteOrphanSets(IEnumerable<StructureSet> validStructureSets)
            }
        }

        void VMDBConfiguration_ParentNotify(object sender, ParentNotifierEventargs args)
        {
        }

        public async override void OnItemPropertyChange(User entity, string propertyName)
        {

            // Matching uses Contains, so any property name that includes "UserLanguage" counts.
            // The language comes from Current, not from the entity that changed.
            if (propertyName.Contains("UserLanguage") && !string.IsNullOrWhiteSpace(Current.UserLanguage))
            {//weil ist im Bereich Editor@AUTHENTICATION_PAGES benutzt, also kein Gefahr unschöne Nebenwirkungen 
                ExtensionCommand.Call(Commands.ChangeLanguage, Current.UserLanguage);
            }

            // Settings that change the breadcrumb state are saved at once, and the checks below
            // are skipped.
            if (propertyName.Contains("BreadCrumbsOpen"))
            {
                base.OnItemPropertyChange(entity, propertyName);
                Save();
                return;
            }

            if (propertyName.Contains("Name"))
            {
                if (entity is null || string.IsNullOrEmpty(entity.Name))
                    return;

                // Counts users whose names contain this name, the user itself included. With "Max"
                // and "Maxi" in Items, renaming to "Max" gives count 2 and the name becomes "Max
                // 2"; the postfix ++ appends the value before raising it.
                var count = Items.Count(a => a.Name.Contains(entity.Name));
                if (count > 1)
                {
                    entity.Name += $" {count++}";
                }
            }

            // A changed starting set is saved at once, so the next login finds it.
            if (propertyName.Contains("StartingSetID"))
            {
                Save();
            }

            base.OnItemPropertyChange(entity, propertyName);
        }

        /// <summary>
        /// Brings Current.Name in line with TemporaryUserName and then writes Current through gar.
        /// For example, Name "Anna" with TemporaryUserName "Ann" renames the four media folders and
        /// the Profiles folder from "Anna" to "Ann" and sets the name; the second block is then
        /// skipped. Name "" with TemporaryUserName "Ben" skips the renames, sets "Ben" and creates
        /// new media folders.
        /// </summary>
        public override void Save(object item = null)
        {

            if (Current != null)
            {
                string folderPath1 = folderManager.GetDocumentsMatrixProfilesFolderPath();
                string folderPath2 = folderManager.GetPicturesMatrixProfilesFolderPath();
                string folderPath3 = folderManager.GetVideosMatrixProfilesFolderPath();
                string folderPath4 = folderManager.GetMusicMatrixProfilesFolderPath();
                string Name = Current.Name;

                ///changes names of folders related to Structure Sets, Tracker and Voice Setting
                if (!string.IsNullOrWhiteSpace(TemporaryUserName) && !string.IsNullOrWhiteSpace(Name) && Name != TemporaryUserName)
                {
                    var oldDocumentFolderName = Path.Combine(folderPath1, Name);
                    // The folder calls in this method are not awaited, so renames and creations
                    // run on while Save continues and returns.
                    folderManager.RenameFolderAsync(oldDocumentFolderName, TemporaryUserName);

                    var oldPicturesFolderName = Path.Combine(folderPath2, Name);
                    folderManager.RenameFolderAsync(oldPicturesFolderName, TemporaryUserName);

                    var oldVideosFolderName = Path.Combine(folderPath3, Name);
                    folderManager.RenameFolderAsync(oldVideosFolderName, TemporaryUserName);

                    var oldMusicFolderName = Path.Combine(folderPath4, Name);
                    folderManager.RenameFolderAsync(oldMusicFolderName, TemporaryUserName);

                    var oldProfileFolderName = Path.Combine(AppViewModel.Folder, "Profiles", Name);
                    folderManager.RenameFolderAsync(oldProfileFolderName, TemporaryUserName);

                    Current.Name = TemporaryUserName;
                }

                if (Current.Name != TemporaryUserName)
                {
                    Current.Name = TemporaryUserName;
                    folderManager.CreateFolderAsync(folderPath1, Current.Name);
                    folderManager.CreateFolderAsync(folderPath2, Current.Name);
                    folderManager.CreateFolderAsync(folderPath3, Current.Name);
                    folderManager.CreateFolderAsync(folderPath4, Current.Name);
                }
            }
            // The update is not awaited, so Save returns before the write has finished.
            gar.UpdateAsync(Current.ID, Current);
        }

        /// <summary>
        /// Guesses the old folder name as the first Documents or Pictures folder whose name matches
        /// no user in Items, and renames it to the current name. Where every folder matches a user,
        /// nothing is renamed there.
        /// </summary>
        public async void RenameUserFolders()
        {
            if (Current == null)
                return;

            // These use the Matrix folder paths, not the Profiles paths used elsewhere. The old
            // path is built with + rather than Path.Combine, so it relies on the base path ending
            // in a separator.
            var documentsFolders = await folderManager.GetFoldersAsync(folderManager.GetDocumentsMatrixFolderPath());
            var picturesFolders = await folderManager.GetFoldersAsync(folderManager.GetPicturesMatrixFolderPath());

            List<string> documentsFoldersNames = new List<string>();
            foreach (Windows.Storage.StorageFolder folder in documentsFolders)
            {
                documentsFoldersNames.Add(folder.Name);
            }

            List<string> picturesFoldersNames = new List<string>();
            foreach (Windows.Storage.StorageFolder folder in picturesFolders)
            {
                picturesFoldersNames.Add(folder.Name);
            }

            List<string> databaseFoldersNames = new List<string>();
            foreach (var folder in Items)
            {
                databaseFoldersNames.Add(folder.Name);
            }

            // Except yields distinct names in source order, so FirstOrDefault takes the first
            // folder no user owns; with folders "Anna" and "Old" and users "Anna" and "Ben", "Old"
            // is renamed to Current.Name.
            string oldDocumentsFoldersNames = documentsFoldersNames.Except(databaseFoldersNames).FirstOrDefault();
            string oldPicturesFoldersNames = picturesFoldersNames.Except(databaseFoldersNames).FirstOrDefault();

            if (oldDocumentsFoldersNames != null)
                await folderManager.RenameFolderAsync(folderManager.GetDocumentsMatrixFolderPath() + oldDocumentsFoldersNames, Current.Name);
            if (oldPicturesFoldersNames != null)
                await folderManager.RenameFolderAsync(folderManager.GetPicturesMatrixFolderPath() + oldPicturesFoldersNames, Current.Name);
        }


        public override void OnPropertyChanged(object oldValue, [CallerMemberName] string propertyName = null)
        {
            // Setters call this with one argument, and CallerMemberName fills in the property that
            // changed.
            base.OnPropertyChanged(oldValue, propertyName);
        }


        /// <summary>
        /// Sends the code stored on the selected device button. No device or a GeekLink emitter
        /// does nothing, and USB-UIRT sends only after the device answers. TransmitIrCodeAsync is
        /// not awaited, so its errors do not reach these catch blocks. A null button or an unknown
        /// emitter type ends in the general catch, which closes the top popup.
        /// </summary>
        private async void TestIrCode(object obj)
        {
            try
            {

                var codeToTransmit = this.UserSettings.SelectedDeviceButton.Code;

                if (!string.IsNullOrEmpty(codeToTransmit))
                {
                    switch (this.UserSettings.SelectedOutputDevice?.EmitterType)
                    {
                        case null:
                        case EmittersEnum.GeekLinkGt1:
                            break;
                        case EmittersEnum.UsbUirt:
                            var isOk = await ConsoleLinker.Instance.CheckUirtPresenceAsync();

                            if (isOk)
                            {
                                ConsoleLinker.Instance.TransmitIrCodeAsync(codeToTransmit);
                            }

                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (InvalidOperationException ioEx)
            {
                // The popup is closed only when the alert returns "OK".
                var alert = await ExtensionCommand.CallAsync<string>(Commands.DisplayAlert, "WARNING:" + ioEx.Message, "OK", null, new string[0]);

                if (alert == "OK")
                {
                    var Navigationargument = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                    PopupNavigationCommand.Execute(Navigationargument);
                }
            }
            catch (Exception ex)
            {
                var Navigationargument = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                PopupNavigationCommand.Execute(Navigationargument);
            }
        }


        private void OnAcquiringCode(SignalInfoArgs args)
        {
            // Both callbacks just forward to UserSettings, which holds the acquisition state the
            // popup shows.
            UserSettings.OnAcquiringCode(args);
        }

        private void OnAcquiringComplete(CodeInfoArgs args)
        {
            UserSettings.OnAcquiringComplete(args);
        }

        void DeleteRemoteControl(object obj)
        {
            // Each change to the remote controls is saved at once through SaveUserSettings(null),
            // which also raises UserSettingsSaved.
            UserSettings.RemoveRemoteControl();
            SaveUserSettings(null);
        }


        void RefreshDefaultRemote(object rctrl)
        {
            UserSettings.RefreshDefaultRemote(rctrl);
            SaveUserSettings(null);
        }

        public void OpenAcquirePopup(object o)
        {
            // The acquisition popup gets this view model as context, so its buttons can bind to
            // AcquireIrCommand and TransmitIrCommand.
            var Navigationargument = new NavigationInfo()
            {
                NavigationTarget = "Matrix.Editor.View.Popup.CodeAcquisitionPopup",
                NavigationParent = "Matrix.Editor.View.Popup.SettingsPopup",
                Context = this,
                Command = Commands.PopupNavigationPush
            };

            // Navigate using App.PopupNavigationCommand which is informed about the PopupNavigateEvent
            PopupNavigationCommand.Execute(Navigationargument);
        }

        /// <summary>
        /// Learns one IR code from a USB-UIRT device. It resets the acquisition state, checks that
        /// the device is there, tells the user to press a key, and stores the received code with
        /// IsAcquired set. An InvalidOperationException, also the one thrown for a missing device,
        /// goes to PromptMessage and an alert; other exceptions close the top popup. GeekLink does
        /// nothing, and other emitter types throw outside the try.
        /// </summary>
        async void AcquireIrCode(object obj)
        {
            switch (this.UserSettings.SelectedOutputDevice.EmitterType)
            {
                case EmittersEnum.UsbUirt:
                    try
                    {
                        UserSettings.AcquiredCode = string.Empty;
                        UserSettings.IsAcquiring = true;
                        // This text stays visible while the presence check runs; it is replaced by
                        // the key prompt once the device has answered.
                        UserSettings.PromptMessage = translateConverter.Convert("PleaseWait", null, null, null).ToString();

                        var isOk = await ConsoleLinker.Instance.CheckUirtPresenceAsync();

                        if (!isOk)
                        {
                            throw new InvalidOperationException(translateConverter.Convert("NoUirtDevice", null, null, null).ToString());
                        }

                        UserSettings.PromptMessage = translateConverter.Convert("InputIn1minute", null, null, null).ToString();

                        var code = await ConsoleLinker.Instance.AcquireIrCodeAsync();
                        UserSettings.AcquiredCode = code;
                        UserSettings.IsAcquiring = false;
                        UserSettings.IsAcquired = true;
                    }
                    catch (InvalidOperationException ioEx)
                    {
                        UserSettings.PromptMessage = ioEx.Message;
                        await MainPage.DisplayAlert("WARNING", ioEx.Message, "Ok");
                    }
                    catch (Exception ex)
                    {
                        var Navigationargument = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                        PopupNavigationCommand.Execute(Navigationargument);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(UserSettings.SelectedOutputDevice), UserSettings.SelectedOutputDevice, "Device connection error. Please check if selected Ir transmitter is plugged-in");
                case EmittersEnum.GeekLinkGt1:
                    break;
            }
        }

        /// <summary>
        /// Unlike TestIrCode, this sends the code that was just learned (AcquiredCode), and only
        /// when one is there. Error handling is the same: an alert for InvalidOperationException,
        /// otherwise the top popup is closed.
        /// </summary>
        public async void TransmitIrCode(object o)
        {
            switch (this.UserSettings.SelectedOutputDevice?.EmitterType)
            {
                case null:
                case EmittersEnum.GeekLinkGt1:
                    break;
                case EmittersEnum.UsbUirt:
                    try
                    {
                        var isOk = await ConsoleLinker.Instance.CheckUirtPresenceAsync();

                        if (!isOk)
                        {
                            throw new InvalidOperationException(translateConverter.Convert("NoUirtDevice", null, null, null).ToString());
                        }

                        if (!string.IsNullOrEmpty(UserSettings.AcquiredCode))
                        {
                            ConsoleLinker.Instance.TransmitIrCodeAsync(UserSettings.AcquiredCode);
                        }
                    }
                    catch (InvalidOperationException ioEx)
                    {
                        var alert = await ExtensionCommand.CallAsync<string>(Commands.DisplayAlert, "WARNING:" + ioEx.Message, "OK", null, new string[0]);

                        if (alert == "OK")
                        {
                            var Navigationargument = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                            PopupNavigationCommand.Execute(Navigationargument);
                        }
                    }
                    catch (Exception ex)
                    {
                        var Navigationargument = new NavigationInfo() { Command = (Commands.PopupNavigationPop) };
                        PopupNavigationCommand.Execute(Navigationargument);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        void OpenRenamePopup(object obj)
        {
            // The rename popup gets UserSettings as context, while the delete and acquire popups
            // get this view model.
            var Navigationargument = new NavigationInfo()
            {
                NavigationTarget = "Matrix.Editor.View.Popup.RenameRemoteControlPopup",
                NavigationParent = "Matrix.Editor.View.Popup.SettingsPopup",
                Context = this.UserSettings,
                Command = Commands.PopupNavigationPush
            };

            // Navigate using App.PopupNavigationCommand which is informed about the PopupNavigateEvent
            PopupNavigationCommand.Execute(Navigationargument);
        }

        void OpenDeletePopup(object obj)
        {
            var Navigationargument = new NavigationInfo()
            {
                NavigationTarget = "Matrix.Editor.View.Popup.RemoveRemoteControlPopup",
                NavigationParent = "Matrix.Editor.View.Popup.SettingsPopup",
                Context = this,
                Command = Commands.PopupNavigationPush
            };

            // Navigate using App.PopupNavigationCommand which is informed about the PopupNavigateEvent
            PopupNavigationCommand.Execute(Navigationargument);
        }

        /// <summary>
        /// Takes the first favorite in Items order. With no favorite, Current is left as it was,
        /// which may be a user chosen earlier.
        /// </summary>
        private void AutoLoginSetCurrentUser()
        {
            foreach (var user in Items)
            {
                if (user.IsFavoriteUser)
                {
                    Current = user;
                    return;
                }
            }
        }

        /// <summary>
        /// Current must not be null. The parameter's text becomes the navigation parent. Without a
        /// starting set this opens the set list; otherwise the child's Current is set to SetID and
        /// the player opens through StructureViewModel's navigation command.
        /// </summary>
        private void GoToStructureViewOrPlayer(object parameters)
        {
            object navigationParent = parameters != null ? parameters.ToString() : null;
            if (Current.StartingSetID == null)
            {
                var Arguments = new NavigationInfo
                {
                    Command = Commands.NavigationPush,
                    NavigationTarget = "Matrix.View.Editor.StructureSetsView",
                    NavigationParent = (string)navigationParent
                };
                NavigationCommand.Execute(Arguments);
                return;
            }

            // StructureSetsView selects SetID as current
            // StructurePanelView is subview of StructureSetsView
            // therefor StructurePanelView has selected SetID in Binding Context
            AppViewModel.App.UserDB.VMDBConfiguration.Current = SetID;

            var gotoArgument = new NavigationInfo()
            {
                Command = Commands.NavigationPush,
                NavigationTarget = "Matrix.View.Player.PlayerPlayStructure",
                NavigationParent = (string)navigationParent
            };
            AppViewModel.App.StructureViewModel.NavigationCommand.Execute(gotoArgument);
        }
        /// <summary>
        /// After the favorite lookup, any non-null Current goes straight to the sets or the player,
        /// and the user chooser opens only when Current is still null.
        /// </summary>
        public async void GoToChooseUserViewOrStructureViewOrPlayer(object parameter)
        {
            object navigationParent = "Matrix.View.Editor.AuthenticationPage";
            AutoLoginSetCurrentUser();
            if (Current != null)
            {
                GoToStructureViewOrPlayer(navigationParent);
            }
            else
            {
                var navigationArgument = new NavigationInfo
                {
                    Command = Commands.NavigationPush,
                    NavigationTarget = "Matrix.View.Editor.ChooseUserView",
                    NavigationParent = (string)navigationParent
                };
                AppViewModel.App.NavigationCommand.Execute(navigationArgument);
            }
        }



        /// <summary>
        /// The string "Abort" throws away the edits by filling the existing UserSettings object
        /// from the stored JSON. Replace makes Json.NET build new collections instead of adding to
        /// the existing ones, and filling the same instance keeps bindings on it. Any other
        /// parameter serializes the settings into Current, saves the user and raises
        /// UserSettingsSaved.
        /// </summary>
        public void SaveUserSettings(object parameter)
        {
            var pString = parameter != null ? parameter.ToString() : null;
            if (pString == "Abort")
            {
                var js = new JsonSerializerSettings()
                {
                    ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace
                };

                JsonConvert.PopulateObject(Current.UserSettings, this.UserSettings, js);

                UserSettingsAborted?.Invoke(this, null);
                return;
            }

            Current.UserSettings = JsonConvert.SerializeObject(this.UserSettings);

            Save();

            UserSettingsSaved?.Invoke(this, null);
        }

        public void InvokeContactAdded(object item)
        {
            // These public helpers let other objects raise the contact and website events with
            // this view model as sender.
            ContactAdded?.Invoke(this, new ItemEventArgs(item));
        }

        public void InvokeContactRemoved(object item)
        {
            ContactRemoved?.Invoke(this, new ItemEventArgs(item));
        }

        public void InvokeFavoriteWebsiteAdded(object item)
        {
            FavoriteWebsiteAdded?.Invoke(this, new ItemEventArgs(item));
        }

        public void InvokeFavoriteWebsiteRemoved(object item)
        {
            FavoriteWebsiteRemoved?.Invoke(this, new ItemEventArgs(item));
        }

        public void UpdateCurrentSensorButton(object b)
        {
            // Anything that is not an AccessibilityButton is ignored, and the current button
            // stays.
            if (b is AccessibilityButton button)
            {
                CurrentAccessibilityButton = button;
            }
            else
            {
                return;
            }
        }
        #endregion
        /// <summary>
        /// Handles each key from the KeyboardListener message. With the sensor popup open, the key
        /// is stored on the button being calibrated. Otherwise F12 raises its event, and in the
        /// editor the key is matched against the button list and sent as a "Scan" or "Simulate"
        /// message. In the player, F4 raises its event and the key is matched against the button
        /// that fits the interaction type before ScanEvent is raised.
        /// </summary>
        private void ManageKeyUp(string args)
        {
            if (IsSensorPopupOpen)
            {
                //Either clicking on a cell or using accessibility button keys
                if (CurrentAccessibilityButton != null)
                {
                    // Calibration saves the settings each time, through SaveUserSettings at the
                    // end of SetAccessibilityButtonValues, and reloads the button list so the new
                    // key shows at once.
                    SetAccessibilityButtonValues(CurrentAccessibilityButton.ButtonName, args);
                    UserSettings.ReloadAccessibilityButtons();
                }


            }
            else
            {

                if (UserSettings == null) return;

                // The button list is filled on demand when it is empty, before the first key is
                // matched against it.
                if (!UserSettings.AccessibilityButtonsList.Any())
                {
                    // if sensor settings are loaded
                    UserSettings.ReloadAccessibilityButtons();
                }


                // generates the keyUp Event
                // but only when the toggle F12 is inactive
                if (args == ExitCalibrationKeyButton)
                {
                    ExitCalibrationKeyButtonPressedEvent?.Invoke(this, null);
                }

                // IsSensorPopupOpen is always false in this branch. In the editor the key only
                // drives these messages, and the return skips the toolbar key and ScanEvent.
                if (!AppViewModel.App.IsPlayer && !IsSensorPopupOpen)
                {

                    var ScanLine = UserSettings.AccessibilityButtonsList?.FirstOrDefault(b => b.ButtonKeyValue == args);
                    if (Device.RuntimePlatform == "WPF")
                    {

                        // The same lookup as ScanLine, so both hold the same button. The as-cast
                        // gives null if the button does not implement the interface.
                        var ScanPoint = UserSettings.AccessibilityButtonsList?.FirstOrDefault(b => b.ButtonKeyValue == args);

                        if (ScanLine != null)
                        {
                            Xamarin.Forms.MessagingCenter.Send(this, "Scan", ScanPoint as Matrix.Shared.Interfaces.IAccessibilityButton);
                        }


                    }
                    else
                    {
                        if (ScanLine != null)
                            Xamarin.Forms.MessagingCenter.Send(this, "Simulate", ScanLine as Matrix.Shared.Interfaces.IAccessibilityButton);
                    }

                    return;
                }

                // generates the keyUp Event
                // but only when the toggle F4 is inactive
                if (args == ToolbarKeyButton)
                {
                    ToolbarKeyButtonPressedEvent?.Invoke(this, ToolbarKeyButton);
                }




                // The button stays null when nothing matches, and ScanEvent is still raised, so
                // subscribers see every key that reaches this point.
                AccessibilityButton button = null;
                // AutoScan accepts only its selection button, ManualScan any button in the list,
                // and Tracker only the eye tracking button when tracking clicks come from a
                // sensor. Other or null interaction types match nothing.
                switch (UserSettings?.GridInteractionType)
                {
                    case GridInteractionType.AutoScan:
                        if (UserSettings.SensorAutoScanSelectionButton.ButtonKeyValue == args)
                        {
                            button = UserSettings.SensorAutoScanSelectionButton;
                        }
                        break;
                    case GridInteractionType.ManualScan:
                        button = UserSettings.AccessibilityButtonsList?.FirstOrDefault(b => b.ButtonKeyValue == args);
                        break;
                    case GridInteractionType.Tracker:
                        if (UserSettings.OcularParameters?.TrackingClick == OcularSelection.Sensor)
                        {
                            if (UserSettings.SensorEyeTrackingSelectionButton.ButtonKeyValue == args)
                            {
                                button = UserSettings.SensorEyeTrackingSelectionButton;
                            }
                        }
                        break;
                    default:
                        break;
                }

                ScanEvent?.Invoke(this, new ItemEventArgs(button));
            }
        }
        /// <summary>
        /// Stores the key on the named sensor button and sets its action from the scan mode. Up and
        /// Left move backward and Down and Right forward: by cell in "Sequential", by row in
        /// "RowColumn", by column in "ColumnRow". An unknown mode gives None. For example,
        /// "Sequential" with SensorUpButton and key "F1" stores F1 with CellUpward. An unknown
        /// button name changes nothing, but the settings are still saved.
        /// </summary>
        private void SetAccessibilityButtonValues(string buttonName, string buttonKeyValue)
        {

            switch (buttonName)
            {
                case "SensorUpButton":
                    UserSettings.SensorUpButton.ButtonKeyValue = buttonKeyValue;
                    switch (UserSettings.SelectedScanMode)
                    {
                        case "Sequential":
                            UserSettings.SensorUpButton.ActionValue = AccessibilityButtonAction.CellUpward;
                            break;
                        case "RowColumn":
                            UserSettings.SensorUpButton.ActionValue = AccessibilityButtonAction.RowBackward;
                            break;
                        case "ColumnRow":
                            UserSettings.SensorUpButton.ActionValue = AccessibilityButtonAction.ColumnBackward;
                            break;
                        default:
                            UserSettings.SensorUpButton.ActionValue = AccessibilityButtonAction.None;
                            break;
                    }
                    break;

                case "SensorDownButton":
                    UserSettings.SensorDownButton.ButtonKeyValue = buttonKeyValue;
                    switch (UserSettings.SelectedScanMode)
                    {
                        case "Sequential":
                            UserSettings.SensorDownButton.ActionValue = AccessibilityButtonAction.CellDownward;
                            break;
                        case "RowColumn":
                            UserSettings.SensorDownButton.ActionValue = AccessibilityButtonAction.RowForward;
                            break;
                        case "ColumnRow":
                            UserSettings.SensorDownButton.ActionValue = AccessibilityButtonAction.ColumnForward;
                            break;
                        default:
                            UserSettings.SensorDownButton.ActionValue = AccessibilityButtonAction.None;
                            break;
                    }
                    break;

                case "SensorLeftButton":
                    UserSettings.SensorLeftButton.ButtonKeyValue = buttonKeyValue;
                    switch (UserSettings.SelectedScanMode)
                    {
                        case "Sequential":
                            UserSettings.SensorLeftButton.ActionValue = AccessibilityButtonAction.CellBackward;
                            break;
                        case "RowColumn":
                            UserSettings.SensorLeftButton.ActionValue = AccessibilityButtonAction.RowBackward;
                            break;
                        case "ColumnRow":
                            UserSettings.SensorLeftButton.ActionValue = AccessibilityButtonAction.ColumnBackward;
                            break;
                        default:
                            UserSettings.SensorLeftButton.ActionValue = AccessibilityButtonAction.None;
                            break;
                    }
                    break;

                case "SensorRightButton":
                    UserSettings.SensorRightButton.ButtonKeyValue = buttonKeyValue;
                    switch (UserSettings.SelectedScanMode)
                    {
                        case "Sequential":
                            UserSettings.SensorRightButton.ActionValue = AccessibilityButtonAction.CellForward;
                            break;
                        case "RowColumn":
                            UserSettings.SensorRightButton.ActionValue = AccessibilityButtonAction.RowForward;
                            break;
                        case "ColumnRow":
                            UserSettings.SensorRightButton.ActionValue = AccessibilityButtonAction.ColumnForward;
                            break;
                        default:
                            UserSettings.SensorRightButton.ActionValue = AccessibilityButtonAction.None;
                            break;
                    }
                    break;

                case "SensorSelectButton":
                    UserSettings.SensorSelectButton.ButtonKeyValue = buttonKeyValue;
                    switch (UserSettings.SelectedScanMode)
                    {
                        case "Sequential":
                        case "RowColumn":
                        case "ColumnRow":
                            // The select button gets Select in all three known scan modes, and
                            // None otherwise.
                            UserSettings.SensorSelectButton.ActionValue = AccessibilityButtonAction.Select;
                            break;
                        default:
                            UserSettings.SensorSelectButton.ActionValue = AccessibilityButtonAction.None;
                            break;
                    }

                    break;

                case "SensorAutoScanSelectionButton":
                    UserSettings.SensorAutoScanSelectionButton.ButtonKeyValue = buttonKeyValue;
                    // The auto scan selection button always gets Select, whatever the scan mode.
                    UserSettings.SensorAutoScanSelectionButton.ActionValue = AccessibilityButtonAction.Select;
                    break;
                case "SensorEyeTrackingSelectionButton":
                    // Only the key is stored; the action of the eye tracking button is left as it
                    // was.
                    UserSettings.SensorEyeTrackingSelectionButton.ButtonKeyValue = buttonKeyValue;
                    break;
                default:
                    break;
            }
            SaveUserSettings(null);
        }


    }
}
