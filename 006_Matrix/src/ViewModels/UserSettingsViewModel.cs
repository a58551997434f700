/*
 * Backs the user settings popup. It loads one user and that user's deserialized settings, exposes
 * a command for each settings action the views bind to, and writes changes back through the
 * current-state service and the user repository. InitializeAsync must run first: it fills
 * CurrentUser, CurrentUserSettings, the user's structure sets and the custom symbol list, and most
 * handlers then change the shared CurrentUserSettings object in place. Editing handlers either
 * give a popup a copy and copy its result back, or give it the live object and restore a saved
 * copy when the popup returns nothing. Saving serializes the settings to JSON for the state
 * service and stores the user; closing remembers the tab, pops the popup and drops the loaded
 * data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Matrix.DataAccess;
using Matrix.Helpers;
using Matrix.Shared.Enums;
using Matrix.Shared.Extensions;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.PictogramLicense;
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.Views;
using Matrix.View;
using Matrix.View.Popup;
using Matrix.View.Popup.Settings.Views.Accessibility;
using Matrix.View.Popup.Settings.Views.Audio;
using Matrix.View.Popup.Settings.Views.Contacts;
using Matrix.View.Popup.Settings.Views.Email;
using Matrix.View.Popup.Settings.Views.HomeAutomation;
using Matrix.View.Popup.Settings.Views.Resources;
using Matrix.View.Popup.Settings.Views.Web;
using Newtonsoft.Json;
using Plugin.FilePicker;
using RestSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using DeviceDisplay = Xamarin.Essentials.DeviceDisplay;
using Matrix.Services;
using Command = Xamarin.Forms.Command;

namespace Matrix.ViewModels
{
    /// <summary>
    /// Its properties notify through BaseViewModel's SetProperty and OnPropertyChanged, and the
    /// InitializeAsync override ends by calling the base version once its own loading is done.
    /// </summary>
    internal class UserSettingsViewModel : BaseViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Pairs a calibration target name with an image path; the list is filled once in the
        /// constructor and nothing else in this class adds or removes entries.
        /// </summary>
        public ObservableCollection<KeyValuePair<string, string>> CalibrationTargets { get; set; }
        
        #region Commands

        /// <summary>
        /// The command parameter chooses the mode: the string "Abort" reloads the stored settings
        /// into the page, and any other value persists the current edits.
        /// </summary>
        public Command SaveCommand { get; protected set; }
        /// <summary>
        /// Runs close, which releases CurrentUser and CurrentUserSettings, so a later open goes
        /// through the full loading branch of InitializeAsync again.
        /// </summary>
        public Command CloseCommand { get; protected set; }
        public Command OpenVirtualKeyboardCommand { get; protected set; }
        public Command EditUserInfoCommand { get; protected set; }
        public Command ExportUserCommand { get; protected set; }
        public Command ImportUserSettingsCommand { get; protected set; }
        public Command SetStartingFavoriteUserCommand { get; protected set; }
        public Command SetStartingStructureCommand { get; protected set; }
        public Command SetStartingStructureSetCommand { get; protected set; }
        public Command AddEmailAccountCommand { get; protected set; }
        public Command EditEmailSettingsCommand { get; protected set; }
        public Command RemoveCurrentEmailSettingsCommand { get; protected set; }
        /// <summary>
        /// Expects a bool from a toggle; setAutoScanAutoPlay casts the parameter before anything
        /// else, so any other type throws an invalid cast.
        /// </summary>
        public Command SetAutoScanAutoPlayCommand { get; protected set; }
        /// <summary>
        /// Takes the entered device key as its parameter; for trackers other than Eyetech and
        /// ExternalTracker, only a five-character key lets activation go ahead.
        /// </summary>
        public Command CheckEyeTrackerDeviceKeyCommand { get; protected set; }
        public Command GoToCalibrationPageCommand { get; protected set; }
        public Command ConfigureSensorCommand { get; protected set; }
        public Command ShowIntelligazeStatusWindowCommand { get; protected set; }
        public Command OpenIntelligazeCommand { get; protected set; }
        public Command PlaySampleTextCommand { get; protected set; }
        public Command ChangeVoiceCommand { get; protected set; }
        public Command CheckWordOnDictionaryCommand { get; protected set; }
        public Command DeleteAbbreviationCommand { get; protected set; }
        public Command DeletePhraseFromHistoryCommand { get; protected set; }
        public Command DeleteCustomSymbolCommand { get; protected set; }
        public Command GoToChooseCustomSymbolImageCommand { get; protected set; }
        public Command AddUserSymbolCommand { get; protected set; }
        public Command AddContactCommand { get; protected set; }
        public Command EditContactCommand { get; protected set; }
        public Command DeleteContactCommand { get; protected set; }
        public Command AddFavoriteWebsiteCommand { get; protected set; }
        public Command EditFavoriteWebsiteCommand { get; protected set; }
        public Command DeleteFavoriteWebsiteCommand { get; protected set; }
        public Command AddFilteredWebsiteCommand { get; protected set; }
        public Command EditFilteredWebsiteCommand { get; protected set; }
        public Command DeleteFilteredWebsiteCommand { get; protected set; }
        public Command AddMobileWebsiteCommand { get; protected set; }
        public Command EditMobileWebsiteCommand { get; protected set; }
        public Command DeleteMobileWebsiteCommand { get; protected set; }
        public Command AddRemoteControllerCommand { get; protected set; }
        public Command EditRemoteControllerCommand { get; protected set; }
        public Command DeleteRemoteControllerCommand { get; protected set; }
        public Command OpenResourcesToDownloadPopupCommand { get; protected set; }
        public Command ActivateMetacomLicensePopupCommand { get; protected set; }

        #endregion

        #region public properties

        /// <summary>
        /// UserSettings
        /// </summary>
        public UserSettings CurrentUserSettings
        {
            get { return currentUserSettings; }
            protected set
            {
                SetProperty(ref currentUserSettings, value);
            }
        }

        /// <summary>
        /// User
        /// </summary>
        public User CurrentUser
        {
            get { return currentStateService.CurrentUser; }
            protected set
            {
                SetProperty(ref currentUser, value);
            }
        }

        /// <summary>
        /// Holds the favourite toggle apart from CurrentUser.IsFavoriteUser; save compares the two
        /// and calls the user service only when they differ.
        /// </summary>
        public bool IsFavoriteUserFlag
        {
            get => isFavoriteUserFlag;
            set
            {
                SetProperty(ref isFavoriteUserFlag, value);
            }
        }

        /// <summary>
        /// UserStructures
        /// </summary>
        public ObservableCollection<StructureSet> CurrentUserStructures
        {
            get { return currentUserStructures; }
            protected set
            {
                SetProperty(ref currentUserStructures, value);
            }
        }

        /// <summary>
        /// The set chosen as the user's starting set; save copies its ID into
        /// CurrentUser.StartingSetID, so leaving it null clears the starting set on the stored
        /// user.
        /// </summary>
        public StructureSet StartingStructureSet
        {
            get => startingStructureSet;
            set
            {
                SetProperty(ref startingStructureSet, value);
            }
        }
        /// <summary>
        /// True if the entered word is present.
        /// </summary>
        public bool IsWordPresent
        {
            get { return isWordPresent; }
            set { SetProperty(ref isWordPresent, value); }
        }

        /// <summary>
        /// If current software version is a testing version
        /// </summary>
        public bool IsTestingVersion
        {
            get { return isTestingVersion; }
            set { SetProperty(ref isTestingVersion, value); }
        }

        /// <summary>
        /// User-created symbol names and images, loaded from the symbols service at the end of
        /// InitializeAsync; AddUserSymbol and RemoveUserSymbol change it together with the service
        /// so the list does not need reloading.
        /// </summary>
        public ObservableCollection<TextImageSuggestion> SymbolsCollection
        {
            get { return _symbolsCollection; }
            set
            {
                // Reference comparison: assigning the same collection instance again raises no
                // notification.
                if (_symbolsCollection == value)
                    return;

                _symbolsCollection = value;

                OnPropertyChanged("SymbolsCollection");
            }
        }
        /// <summary>
        /// The symbol RemoveUserSymbol deletes; the ImageToAdd and NameOfImageToAdd setters clear
        /// it, so no old selection stays active while a new symbol is being entered.
        /// </summary>
        public TextImageSuggestion SelectedUserSymbol
        {
            get { return _selectedUserSymbol; }
            set
            {
                if (_selectedUserSymbol == value)
                    return;

                _selectedUserSymbol = value;

                OnPropertyChanged("SelectedUserSymbol");
            }
        }
        public string ImageToAdd
        {
            get { return _imageToAdd; }
            set
            {
                if (_imageToAdd == value)
                    return;

                _imageToAdd = value;

                // Any change to the new symbol's image drops the current selection.
                SelectedUserSymbol = null;

                OnPropertyChanged("ImageToAdd");

                // IsCustomSymbolValid is computed from this property and NameOfImageToAdd and has
                // no setter, so its change has to be announced here by hand.
                OnPropertyChanged("IsCustomSymbolValid");
            }
        }

        public string NameOfImageToAdd
        {
            get { return _nameOfImageToAdd; }
            set
            {
                if (_nameOfImageToAdd == value)
                    return;

                _nameOfImageToAdd = value;

                // Same as for the image: editing the name clears the selected symbol.
                SelectedUserSymbol = null;

                OnPropertyChanged("NameOfImageToAdd");

                OnPropertyChanged("IsCustomSymbolValid");
            }
        }

        /// <summary>
        /// True only when the name has a non-whitespace character and the image path is non-empty;
        /// a name of "   " gives false, while a whitespace-only image path still passes, since that
        /// check uses IsNullOrEmpty.
        /// </summary>
        public bool IsCustomSymbolValid
        {
            get { return !string.IsNullOrWhiteSpace(NameOfImageToAdd) && !string.IsNullOrEmpty(ImageToAdd); }
        }

        /// <summary>
        /// Read from the state service in InitializeAsync and written back in close, so the popup
        /// reopens on the last tab the user viewed.
        /// </summary>
        public int SelectedCategoryTabIndex { get; set; }

        #endregion

        /// <summary>
        /// Static, so subscribers hear the open and close of any instance; both Invoke helpers
        /// raise them with a null sender and empty arguments.
        /// </summary>
        public static event EventHandler UserSettingsViewOpen;
        public static event EventHandler UserSettingsViewClosed;

        public static void InvokeUserSettingsViewOpen()
            => UserSettingsViewOpen?.Invoke(null, new EventArgs());

        public static void InvokeUserSettingsViewClosed()
            => UserSettingsViewClosed?.Invoke(null, new EventArgs());

        private UserSettings currentUserSettings;
        private User currentUser;
        private bool isFavoriteUserFlag;
        private ObservableCollection<StructureSet> currentUserStructures;
        private StructureSet startingStructureSet;
        private bool isWordPresent;
        private bool isTestingVersion;
        private ObservableCollection<TextImageSuggestion> _symbolsCollection;
        private TextImageSuggestion _selectedUserSymbol;
        private string _imageToAdd;
        private string _nameOfImageToAdd;

        private readonly IGenericRepository<User> userRepository;
        private readonly IGenericRepository<StructureSet> structureSetRepository;
        private readonly ICurrentStateService currentStateService;
        private readonly INavigationService navigationService;
        private readonly IUserService userService;
        private readonly ICalibrationStarter _calibrationStarter;
        /// <summary>
        /// Stores the injected services and builds every command. Apart from CalibrationTargets, no
        /// data is loaded here; CurrentUserSettings, the structure sets and the symbol list stay
        /// null until InitializeAsync runs.
        /// </summary>
        public UserSettingsViewModel(
            IGenericRepository<User> userRepository,
            IGenericRepository<StructureSet> structureSetRepository,
            ICurrentStateService currentStateService,
            INavigationService navigationService,
            IUserService userService,
            ICalibrationStarter calibrationStarter)
        {
            this.userRepository = userRepository;
            this.structureSetRepository = structureSetRepository;
            this.currentStateService = currentStateService;
            this.navigationService = navigationService;
            this.userService = userService;
            _calibrationStarter = calibrationStarter;

            #region Commands construction
            // Most lambdas pass the raw command parameter on, and each handler casts or
            // pattern-matches it itself.
            SaveCommand = new Command(a => save(a));
            // The Task returned by close is not awaited here; the command returns as soon as close
            // reaches its first await.
            CloseCommand = new Command(a => close(a));
            EditUserInfoCommand = new Command(a => editUserInfo(a));
            ExportUserCommand = new Command(a => exportUser(a));
            ImportUserSettingsCommand = new Command(a => importUserSettings(a));
            SetStartingFavoriteUserCommand = new Command(a => setStartingFavoriteUser(a));
            SetStartingStructureCommand = new Command(a => setStartingStructure(a));
            SetStartingStructureSetCommand = new Command(a => setStartingStructureSet(a));
            AddEmailAccountCommand = new Command(a => addEmailAccount(a));
            EditEmailSettingsCommand = new Command(a => editEmailSettings(a));
            RemoveCurrentEmailSettingsCommand = new Command(a => removeCurrentEmailSettings(a));
            SetAutoScanAutoPlayCommand = new Command(a => setAutoScanAutoPlay(a));
            CheckEyeTrackerDeviceKeyCommand = new Command(a => checkEyeTrackerDeviceKey(a));
            GoToCalibrationPageCommand = new Command(a => goToCalibrationPage(a));
            ConfigureSensorCommand = new Command(a => configureSensor(a));
            ShowIntelligazeStatusWindowCommand = new Command(a => showIntelligazeStatusWindow());
            OpenIntelligazeCommand = new Command(a => openIntelligaze());
            PlaySampleTextCommand = new Command(a => playSampleText(a));
            ChangeVoiceCommand = new Command(a => changeVoice(a));
            CheckWordOnDictionaryCommand = new Command(a => checkWordOnDictionary(a));
            DeleteAbbreviationCommand = new Command(a => deleteAbbreviation(a));
            DeletePhraseFromHistoryCommand = new Command(a => deletePhraseFromHistory(a));
            DeleteCustomSymbolCommand = new Command(a => deleteCustomSymbol(a));
            GoToChooseCustomSymbolImageCommand = new Command(a => goToChooseCustomSymbolImage(a));
            AddUserSymbolCommand = new Command(a => AddUserSymbol());
            AddContactCommand = new Command(a => addContact(a));
            EditContactCommand = new Command(a => editContact(a));
            DeleteContactCommand = new Command(a => deleteContact(a));
            AddFavoriteWebsiteCommand = new Command(a => addFavoriteWebsite(a));
            EditFavoriteWebsiteCommand = new Command(a => editFavoriteWebsite(a));
            DeleteFavoriteWebsiteCommand = new Command(a => deleteFavoriteWebsite(a));
            AddFilteredWebsiteCommand = new Command(a => addFilteredWebsite(a));
            EditFilteredWebsiteCommand = new Command(a => editFilteredWebsite(a));
            DeleteFilteredWebsiteCommand = new Command(a => deleteFilteredWebsite(a));
            AddMobileWebsiteCommand = new Command(a => addMobileWebsite(a));
            EditMobileWebsiteCommand = new Command(a => editMobileWebsite(a));
            DeleteMobileWebsiteCommand = new Command(a => deleteMobileWebsite(a));
            AddRemoteControllerCommand = new Command(a => addRemoteController(a));
            EditRemoteControllerCommand = new Command(a => editRemoteController(a));
            DeleteRemoteControllerCommand = new Command(a => deleteRemoteController(a));
            OpenResourcesToDownloadPopupCommand = new Command(a => openResourcesToDownloadPopup(a));
            ActivateMetacomLicensePopupCommand = new Command(a => ActivateMetacomLicensePopup(a));
            // The toggle commands are typed as Command<bool>, so the switch's bool arrives in the
            // handler already typed.
            ToggleBypassMicrophoneCommand = new Command<bool>(HandleBypassMicrophoneToggle);
            InstallEcoFixCommand = new Command(HandleInstallEcoFix);
            ToggleNoFullScreenCommand = new Command<bool>(handleNoFullScreenMode);
            ToggleMatrixAICommand = new Command<bool>(HandleMatrixAIToggle);
            OpenVirtualKeyboardCommand = new Command(OpenVirtualKeyboard);
            // A null Value marks an entry with no bundled image, as noted inside the list.
            CalibrationTargets = new ObservableCollection<KeyValuePair<string, string>>
            {
                // Set the Value to null where you don't want an additional calibration target image
                new KeyValuePair<string, string>("Standard", null),
                new KeyValuePair<string, string>("Teddy", "Images/teddy-bear.png"),
                new KeyValuePair<string, string>("Tiger", "Images/tiger.png"),
                new KeyValuePair<string, string>("Fox", "Images/fox.png"),
                new KeyValuePair<string, string>("Balloon", "Images/balloon.png"),
                new KeyValuePair<string, string>("PersonalImage", null)
            };
            #endregion
        }

        public Command ToggleBypassMicrophoneCommand { get; protected set; }
        public Command ToggleMatrixAICommand { get; protected set; }

        public Command InstallEcoFixCommand { get; protected set; }
        public Command ToggleNoFullScreenCommand { get; protected set; }

        /// <summary>
        /// Loads in a fixed order: the user, then the settings, then the structure sets that are
        /// queried by the user's ID, then the starting set that is looked up in those sets. The
        /// settings block runs only while CurrentUserSettings is null, which is the case on first
        /// open and after close has run Dispose.
        /// </summary>
        public async override Task InitializeAsync(object parameter)
        {
            IsTestingVersion = false;

            // A null parameter loads the user the state service marks as current; otherwise the
            // parameter's string form is used as the user ID.
            if (parameter == null)
            {
                if (CurrentUser == null) CurrentUser = await userRepository.GetByIdAsync(currentStateService.CurrentUser.ID);
            }

            else if (CurrentUser == null)
                CurrentUser = await userRepository.GetByIdAsync(parameter.ToString());

            if (CurrentUserSettings == null)
            {
                // Uses the settings object the state service already holds, so this page and the
                // state service refer to the same instance.
                if (currentStateService.CurrentUserSettings != null)
                {
                    CurrentUserSettings = currentStateService.CurrentUserSettings;
                }
                else
                {
                    // Fills a missing JSON string with a serialized default, so the user carries
                    // settings JSON from here on; an empty string still falls through to a fresh
                    // UserSettings below.
                    CurrentUser.UserSettings = CurrentUser.UserSettings ?? JsonConvert.SerializeObject(new UserSettings());

                    CurrentUserSettings = !string.IsNullOrEmpty(CurrentUser.UserSettings)
                        ? JsonConvert.DeserializeObject<UserSettings>(CurrentUser.UserSettings)
                        : new UserSettings();
                }

                // Copied once, so the toggle can change without touching the user record until
                // save.
                IsFavoriteUserFlag = CurrentUser.IsFavoriteUser;

                // Must finish before the starting-set lookup below, which searches
                // CurrentUserStructures.
                await loadStructures();

                if (CurrentUser.StartingSetID != null)
                {
                    // If no set matches the stored ID, or the sets could not be loaded,
                    // StartingStructureSet becomes null and the next save clears StartingSetID.
                    var startStructureSet = this.CurrentUserStructures?.FirstOrDefault(element =>
                        element.ID == CurrentUser.StartingSetID);
                    StartingStructureSet = startStructureSet;
                }
            }

            // Runs on every initialize, even when the settings were already loaded.
            SelectedCategoryTabIndex = currentStateService.CurrentUserSettingsPageTabIndex;

            // Resolved from the container rather than injected; each call builds a new collection,
            // so the SymbolsCollection setter always sees a different instance and notifies.
            SymbolsCollection = (await App.Container.Resolve<Matrix.Shared.Interfaces.ISymbolsService>().SearchUserCreatedNames()).ToObservableCollection();

            await base.InitializeAsync(parameter);
        }

        /// <summary>
        /// Queries the sets whose User_ID equals the current user's ID. A null result leaves
        /// CurrentUserStructures as it was, possibly null, while an empty result gives an empty
        /// collection.
        /// </summary>
        private async Task loadStructures()
        {
            var structures =
                await structureSetRepository.SearchAsync(s => s.User_ID.Equals(CurrentUser.ID));
            if (structures == null)
                return;

            CurrentUserStructures = new ObservableCollection<StructureSet>(structures);
        }

        private void HandleBypassMicrophoneToggle(bool isToggled)
        {
            MicBypass.SwitchToMicBypass(isToggled);
        }

        private void HandleMatrixAIToggle(bool isToggled)
        {
        }

        /// <summary>
        /// The switch means no full screen, so its value is inverted: switched on calls
        /// SetFullScreenModeTo(false). The maximized view is turned off first in either case.
        /// </summary>
        private void handleNoFullScreenMode(bool isToggled)
        {
            var managerExtended = DependencyService.Get<IPageManager>();
            managerExtended.SetMaximizedView(false, "normal");
            managerExtended.SetFullScreenModeTo(!isToggled); // fullscreen if switch off
        }

        /// <summary>
        /// async void so the parameterless command can start it; the command returns before the
        /// install finishes.
        /// </summary>
        private async void HandleInstallEcoFix()
        {
            await ConsoleLinker.Instance.InstallEcoFix();
        }

        /// <summary>
        /// Persisting writes the favourite flag only when it changed, hands the serialized settings
        /// to the state service, then stores the user with its starting set ID. Any exception, in
        /// either mode, ends in an alert showing its message rather than leaving the method.
        /// </summary>
        private async void save(object parameter)
        {
            try
            {
                // "Abort" (the remote edit's Cancel) reloads the stored settings into the object
                // the page and the player share, as the user view model's SaveUserSettings does,
                // and the page shows them again.
                if (parameter?.ToString() == "Abort")
                {
                    // PopulateObject writes into the existing instance instead of replacing it, so
                    // every binding holding this object sees the stored values. With
                    // ObjectCreationHandling.Replace, collections and nested objects get fresh
                    // contents instead of having stored items appended to the edited ones.
                    JsonConvert.PopulateObject(CurrentUser.UserSettings ?? JsonConvert.SerializeObject(new UserSettings()), CurrentUserSettings,
                        new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                    // Raised by hand because the property itself was not reassigned.
                    OnPropertyChanged(nameof(CurrentUserSettings));
                    return;
                }

                // Compares with the user record, so an unchanged flag costs no service call.
                if (IsFavoriteUserFlag != CurrentUser.IsFavoriteUser)
                {
                    CurrentUser.IsFavoriteUser = IsFavoriteUserFlag;
                    await userService.SetIsFavoriteFlag(CurrentUser.ID, IsFavoriteUserFlag);
                }

                // The state service receives the settings as a JSON string, not as the object.
                var json = JsonConvert.SerializeObject(CurrentUserSettings);
                currentStateService.SetCurrentUserSettings(json);

                // Null when no starting set is chosen, which clears it on the stored user.
                CurrentUser.StartingSetID = StartingStructureSet?.ID;
                await userRepository.UpdateAsync(CurrentUser.ID, CurrentUser);
            }
            catch (Exception ex)
            {
                var exceptionMessage = "Exception caught in UserSettingsViewModel.save: " + ex.Message;
                await MainPage.DisplayAlert("Settings saving exception", exceptionMessage, "OK");
            }
        }

        /// <summary>
        /// Drops the loaded data so the next InitializeAsync loads the settings, the structure sets
        /// and the starting set again; services and subscriptions are left as they are.
        /// </summary>
        public void Dispose()
        {
            CurrentUser = null;
            CurrentUserSettings = null;
        }

        /// <summary>
        /// Order matters: the tab index is saved first, and the data is released only after the pop
        /// completes, so the page keeps its data while it is being removed.
        /// </summary>
        private async Task close(object parameter)
        {
            currentStateService.SetCurrentUserSettingsPageTabIndex(SelectedCategoryTabIndex);
            await pop();
            Dispose();
        }

        /// <summary>
        /// Pops the top popup through the navigation service; both close and goToCalibrationPage
        /// use it.
        /// </summary>
        private async Task pop()
        {
            await this.navigationService.PopRGPopupAsync();
        }

        /// <summary>
        /// The popup edits CurrentUser directly, so originalUser keeps the name and preview image
        /// from before it opens. The four profile folder paths (documents, pictures, videos, music)
        /// are built from the old name before the popup, because afterwards the user's name may
        /// already have changed.
        /// </summary>
        private async void editUserInfo(object parameter)
        {
            var originalUser = new User {Name = CurrentUser.Name, PreviewImage = CurrentUser.PreviewImage};
            var folderManager = DependencyService.Get<IFolderManager>();
            var oldUsername = originalUser.Name;
            var oldDocsUserFolder = Path.Combine(
                folderManager.GetDocumentsMatrixProfilesFolderPath(), oldUsername);
            var oldPicUserFolder = Path.Combine(
                folderManager.GetPicturesMatrixProfilesFolderPath(), oldUsername);
            var oldVidUserFolder = Path.Combine(
                folderManager.GetVideosMatrixProfilesFolderPath(), oldUsername);
            var oldMusUserFolder = Path.Combine(
                folderManager.GetMusicMatrixProfilesFolderPath(), oldUsername);
            // A null result from a cancelled popup falls back to originalUser, so the assignments
            // below put the earlier name and image back.
            var newUser = await navigationService.ShowPopupAsync<AddEditUserPopup>(new AddEditUserPopup(CurrentUser)) ??
                          originalUser;
            if (newUser is not User modifiedUser) return;

            CurrentUser.Name = modifiedUser.Name;
            CurrentUser.PreviewImage = modifiedUser.PreviewImage;

            // Folders are renamed only when the name changed; for example, renaming "Demo" to
            // "Demo2" renames the Demo folder under each of the four profile roots to Demo2. The
            // four renames are started without awaiting them.
            if (oldUsername != modifiedUser.Name)
            {
                folderManager.RenameFolderAsync(oldDocsUserFolder, modifiedUser.Name);
                folderManager.RenameFolderAsync(oldPicUserFolder, modifiedUser.Name);
                folderManager.RenameFolderAsync(oldVidUserFolder, modifiedUser.Name);
                folderManager.RenameFolderAsync(oldMusUserFolder, modifiedUser.Name);
            }
        }

        /// <summary>
        /// Hands the whole export of the current user to the export service resolved from the
        /// container.
        /// </summary>
        private async void exportUser(object a)
        {
            var exportService = App.Container.Resolve<IEntityExportService>();
            await exportService.ExportUser(CurrentUser);
        }

        /// <summary>
        /// Copies another user's settings JSON onto the current user. The current user is left out
        /// of the list, and a cancelled popup or a user with blank settings changes nothing. The
        /// JSON goes to the user entity, into a freshly deserialized CurrentUserSettings and to the
        /// state service; the repository is written only on save.
        /// </summary>
        private async void importUserSettings(object a)
        {
            var allUsers = await userRepository.GetAllAsync();
            if (allUsers == null) return;
            
            var usersList = allUsers.Where(element => element.ID != CurrentUser.ID);
            var selectedUser =
                await navigationService.ShowPopupAsync<UserListPopup>(new UserListPopup(usersList)) as
                    User;
            if (selectedUser is not User importedUser) return;

            var jsonSettings = importedUser.UserSettings;
            if (string.IsNullOrWhiteSpace(jsonSettings)) return;

            CurrentUser.UserSettings = jsonSettings;

            // This replaces the instance, unlike the Abort path in save, so any code still holding
            // the previous settings object keeps the previous values.
            CurrentUserSettings = JsonConvert.DeserializeObject<UserSettings>(jsonSettings);
            currentStateService.SetCurrentUserSettings(jsonSettings);
        }

        private void setStartingFavoriteUser(object parameter)
        {
            // Expects a bool; only the page-level flag changes here, and save later decides
            // whether the user service is called.
            var isFavoriteUserFlag = (bool)parameter;
            this.IsFavoriteUserFlag = isFavoriteUserFlag;
        }

        private void setStartingStructureSet(object parameter)
        {
            // The parameter must be a StructureSet or null; the choice is only remembered here and
            // written to the user in save.
            var structureSet = (StructureSet) parameter;
            this.StartingStructureSet = structureSet;
        }

        /// <summary>
        /// Handles the starting-set switch: false clears both the user's StartingSetID and the
        /// selection, and true copies the selected set's ID when there is one and otherwise does
        /// nothing. A parameter that is not a bool throws inside the try and is caught there.
        /// </summary>
        private void setStartingStructure(object parameter)
        {
            try
            {
                if ((bool) parameter==false)
                {
                    CurrentUser.StartingSetID = null;
                    this.StartingStructureSet = null;
                }
                else
                {
                    if (this.StartingStructureSet != null)
                        CurrentUser.StartingSetID = this.StartingStructureSet.ID;
                }

            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.setStartingStructure(...): " + ex.Message;
            }
        }

        /// <summary>
        /// First step of adding a mail account: the provider popup returns a MailProviderEnum,
        /// CreateDefaultEmailSettings builds default settings for that provider, and
        /// editEmailSettings opens the account popup on them. Cancelling the provider popup ends
        /// the flow.
        /// </summary>
        private async void addEmailAccount(object parameter)
        {
            try
            {
                if (CurrentUserSettings == null)
                    return;

                // The as-cast to MailProviderEnum? turns any result that is not that enum,
                // including null, into null.
                var mailProviderEnum =
                    await navigationService.ShowPopupAsync<EmailProvidersPopup>(new EmailProvidersPopup()) as
                        MailProviderEnum?;
                if (mailProviderEnum == null)
                    return;

                var emailSettingsViewModel = CurrentUserSettings.CreateDefaultEmailSettings((MailProviderEnum)mailProviderEnum);
                // Not awaited, since editEmailSettings is async void; this method finishes while
                // the account popup is still open.
                editEmailSettings(emailSettingsViewModel);
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.addEmailAccount(...): " + ex.Message;
            }
        }

        /// <summary>
        /// The popup gets a field-by-field copy, so the stored account changes only through
        /// SetCurrentMailSettings when the popup returns an EMailSettings. A "GoBackRequest" string
        /// goes back to the provider choice, and that choice leads here again until the user
        /// finishes or cancels.
        /// </summary>
        private async void editEmailSettings(object parameter)
        {
            try
            {
                if (parameter is not EMailSettings emailSettingsViewModel) return;

                var newEmailSettings = new EMailSettings
                {
                    EmailProvider = emailSettingsViewModel.EmailProvider,
                    IMAP = emailSettingsViewModel.IMAP,
                    Port = emailSettingsViewModel.Port,
                    Server = emailSettingsViewModel.Server,
                    SMTPServer = emailSettingsViewModel.SMTPServer,
                    SMTPPort = emailSettingsViewModel.SMTPPort,
                    UserEmail = emailSettingsViewModel.UserEmail,
                    UserPassword = emailSettingsViewModel.UserPassword
                };

                var returnValue =
                    await navigationService.ShowPopupAsync<EmailAccountConfigurationPopup>(
                        new EmailAccountConfigurationPopup(newEmailSettings));

                if (returnValue == null)
                    return;

                if (returnValue is string returnValuestr && returnValuestr == "GoBackRequest")
                {
                    addEmailAccount(null);
                    return;
                }

                // The popup's result is applied only when it is an EMailSettings and settings are
                // loaded; any other result leaves the account as it was.
                if (returnValue is EMailSettings modifiedEmailSettings && CurrentUserSettings != null)
                {
                    CurrentUserSettings.SetCurrentMailSettings(modifiedEmailSettings);
                }
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.addEmailAccount(...): " + ex.Message;
            }
        }

        /// <summary>
        /// Hands the removal to the settings object's own command; which account counts as current
        /// is decided there.
        /// </summary>
        private void removeCurrentEmailSettings(object parameter)
        {
            try
            {
                if (CurrentUserSettings != null)
                    CurrentUserSettings.RemoveCurrentEmailSettingsCommand.Execute(null);
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.removeCurrentEmailSettings(...): " + ex.Message;
            }
        }

        private async void setAutoScanAutoPlay(object parameter)
        {
            // The cast comes before the null check, so a non-bool parameter throws even when no
            // settings are loaded.
            var isToggled = (bool)parameter;

            if (CurrentUserSettings != null)
                CurrentUserSettings.ScanEngineMode = isToggled;
        }

        /// <summary>
        /// Starts, restarts or stops the eye tracker after the tracker choice or device key
        /// changes. Nothing happens with no settings or when the tracker is None or LorvitixV3.
        /// </summary>
        private async void checkEyeTrackerDeviceKey(object parameter)
        {
            try
            {
                // The flags are read before the null check; the null-conditional chain makes each
                // one false when CurrentUserSettings is null, and the return below then catches
                // that case.
                var isEyeTracking = CurrentUserSettings?.OcularParameters.SelectedEyeTracker ==
                                    EyeTrackers.Eyetech;
                var isExternalTracker = CurrentUserSettings?.OcularParameters.SelectedEyeTracker ==
                                        EyeTrackers.ExternalTracker;
                // Tracking runs only when the grid interaction type is Tracker; with any other
                // type, HandleEyeTrackerActivation takes its stop branch.
                var isMatrixScanInputTrackerSelected =
                    CurrentUserSettings?.GridInteractionType == GridInteractionType.Tracker;
                var isEyeTrackerActivated = ConsoleLinker.Instance.EyeTrackerActivated;

                if (CurrentUserSettings == null || CurrentUserSettings?.OcularParameters.SelectedEyeTracker ==
                    EyeTrackers.None || CurrentUserSettings?.OcularParameters.SelectedEyeTracker ==
                    EyeTrackers.LorvitixV3) return;

                // These two tracker choices need no device key, so the key check below applies
                // only to the remaining choices.
                if (isEyeTracking || isExternalTracker)
                {    
                    await HandleEyeTrackerActivation(isMatrixScanInputTrackerSelected, isEyeTrackerActivated);

                    return;
                }

                // Any other tracker needs a five-character key string: "AB12", with four
                // characters, or a non-string parameter stops the tracker, while "AB123" goes on
                // to activation.
                if (parameter is not string deviceKey || deviceKey.Length != 5)
                {
                    await ConsoleLinker.Instance.StopEyeTracker();
                    return;
                }

                await HandleEyeTrackerActivation(isMatrixScanInputTrackerSelected, isEyeTrackerActivated);

            }
            catch (Exception ex)
            {
                var exceptionMessage = "Exception caught in UserSettingsViewModel.CheckEyeTrackerDeviceKey: " + ex.Message;
                await MainPage.DisplayAlert("Eye tracker key checking exception", exceptionMessage, "OK");
            }
        }

        /// <summary>
        /// Three outcomes from two flags: outside Tracker mode the tracker is stopped; in Tracker
        /// mode tracking is started when the tracker is not active yet, and otherwise it is
        /// restarted with the current ocular parameters and interaction type.
        /// </summary>
        private async Task HandleEyeTrackerActivation(bool isEyeTrackingEnabled, bool isEyeTrackerActivated)
        {
            if (isEyeTrackingEnabled)
            {
                if (!isEyeTrackerActivated)
                {
                    // Starting needs the current DPI as well as the ocular parameters.
                    await ConsoleLinker.Instance.StartTracking(AppViewModel.CurrentDpi,
                        CurrentUserSettings.OcularParameters);
                }
                else
                {
                        // This will ensure that we update the tracker settings based on the user's setting
                    await ConsoleLinker.Instance.RestartEyeTracker(CurrentUserSettings.OcularParameters,
                            CurrentUserSettings.SelectedGridInteractionType);
                }
            }
            else
            {
                await ConsoleLinker.Instance.StopEyeTracker();
            }
        }

        private async void OpenVirtualKeyboard()
        {
            await ConsoleLinker.Instance.OpenWindowsKeyboard();
        }

        /// <summary>
        /// The settings popup is closed before calibration starts, and
        /// IsSettingsBeingOpenedFromPlayer carries the opened-from-player state across that gap; it
        /// goes back to false once StartCalibrationAsync returns. If either awaited step throws,
        /// that reset does not run and the exception is caught below.
        /// </summary>
        private async void goToCalibrationPage(object parameter)
        {
            try
            {
                AppViewModel.App.IsSettingsBeingOpenedFromPlayer = AppViewModel.App.IsSettingsOpenedFromPlayer;

                await pop();
                await _calibrationStarter.StartCalibrationAsync(AppViewModel.App.IsSettingsOpenedFromPlayer);

                AppViewModel.App.IsSettingsBeingOpenedFromPlayer = false;
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.goToCalibrationPage(...): " + ex.Message;
            }
        }

        /// <summary>
        /// Sizes the status window at half the screen in each direction, in device-independent
        /// units, centres it horizontally and puts it a third of the way down the leftover height.
        /// A 1920x1080 pixel display at density 1.5 is 1280x720 units, giving a 640x360 window at
        /// left (1280-640)/2 = 320 and top (720-360)/3 = 120. The same top and height go to the
        /// popup's view model.
        /// </summary>
        private async void showIntelligazeStatusWindow()
        {
            var displayInfo = DeviceDisplay.MainDisplayInfo;

            // Dividing by Density turns pixels into device-independent units; the int casts drop
            // the fractions.
            var screenWidth = (int)(displayInfo.Width / displayInfo.Density);
            var screenHeight = (int)(displayInfo.Height / displayInfo.Density);

            var halfScreenWidth = screenWidth / 2;
            var halfScreenHeight = screenHeight / 2;

            var windowLeft = (screenWidth - halfScreenWidth) / 2;
            var windowTop = (screenHeight - halfScreenHeight) / 3;

            ConsoleLinker.Instance.ShowIntelligazeStatusWindow(windowLeft, windowTop, halfScreenWidth,
                halfScreenHeight);
            var intelligazeStatusPopupViewModel =
                new IntelligazeStatusPopupViewModel(windowTop, halfScreenHeight);
            await navigationService.ShowRGPopupAsync("Matrix.View.Popup.IntelligazeStatusPopup",
                intelligazeStatusPopupViewModel);
        }

        private void openIntelligaze()
        {
            ConsoleLinker.Instance.ShowIntelligazeMainMenu();
        }

        /// <summary>
        /// The popup works on a copy that has only four fields set. When it returns an
        /// AccessibilityButton, only ButtonKeyValue is copied back to the original sensor; the
        /// other fields keep their old values.
        /// </summary>
        private async void configureSensor(object parameter)
        {
            var sensor = parameter as AccessibilityButton;
            if (sensor == null)
                return;

            try
            {
                var accBtn = new AccessibilityButton
                {
                    ActionValue = sensor.ActionValue,
                    ButtonKeyValue = sensor.ButtonKeyValue,
                    ButtonName = sensor.ButtonName,
                    ItemsSpan = sensor.ItemsSpan
                };
                if (await navigationService.ShowPopupAsync<ConfigureSensorPopup>(new ConfigureSensorPopup(accBtn)) is
                    not AccessibilityButton changedSensor) return;

                sensor.ButtonKeyValue = changedSensor.ButtonKeyValue;
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.configureSensor(...): " + ex.Message;
            }
        }

        /// <summary>
        /// Plays the parameter's text through the settings object; the parameter's ToString is
        /// called only when settings are loaded.
        /// </summary>
        private void playSampleText(object parameter)
        {
            if (CurrentUserSettings != null)
            {
                var sampleText = parameter.ToString();
                CurrentUserSettings.PlaySampleText(sampleText);
            }
        }

        /// <summary>
        /// The popup starts on the voice for the chosen brand: the VoiceForPurpose brand uses its
        /// own stored voice info, and every other brand uses the general TTS voice. The type of the
        /// result decides what is stored, and any other result, including null from cancelling,
        /// changes nothing.
        /// </summary>
        private async void changeVoice(object parameter)
        {
            if (parameter is not TTSBrandsEnum selectedBrand) return;
            if (CurrentUserSettings == null) return;

            try
            {
                object currentVoice = null;

                currentVoice = selectedBrand switch
                {
                    TTSBrandsEnum.VoiceForPurpose => CurrentUserSettings.CurrentVoiceForPurposeVoiceInfo,
                    _ => CurrentUserSettings.CurrentUserTtsVoice
                };

                var selectedVoiceInfo =
                    await navigationService.ShowPopupAsync<TtsVoicesPopup>(new TtsVoicesPopup(currentVoice));

                switch (selectedVoiceInfo)
                {
                    case TTSVoiceInfo voiceInfo when CurrentUserSettings != null:
                        CurrentUserSettings.SelectedTtsBrandEnum = voiceInfo.Brand;
                        // A general voice sets both the brand, taken from the voice, and the
                        // current voice.
                        CurrentUserSettings.CurrentUserTtsVoice = voiceInfo;
                        break;
                    case Matrix.Shared.Utility.VoiceForPurpose.VoiceForPurposeVoiceInfo voiceForPurpose:
                        // A voice-for-purpose result sets its own field and forces the brand to
                        // VoiceForPurpose.
                        CurrentUserSettings.CurrentVoiceForPurposeVoiceInfo = voiceForPurpose;
                        CurrentUserSettings.SelectedTtsBrandEnum = TTSBrandsEnum.VoiceForPurpose;
                        break;
                }


            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.changeVoice(...): " + ex.Message;
            }

        }

        /// <summary>
        /// Lower-cases the word before asking the prediction engine, so "Hello" is checked as
        /// "hello"; ToLower without arguments uses the current culture.
        /// </summary>
        private void checkWordOnDictionary(object parameter)
        {
            try
            {
                if (parameter == null) return;

                var curr = parameter.ToString().ToLower();
                IsWordPresent = DependencyService.Get<IPredictionEngine>().CheckWordPresence(curr);
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.checkWordPresence(...): " + ex.Message;
            }
        }

        /// <summary>
        /// Asks for confirmation first, and a null or false answer cancels. RemoveUserAlias takes
        /// no argument, so which alias it removes is decided inside the settings object.
        /// </summary>
        private async void deleteAbbreviation(object parameter)
        {
            var deletePopup = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());
            if (deletePopup == null) return;

            if ((bool) deletePopup == false) return;

            this.CurrentUserSettings.RemoveUserAlias();
        }

        /// <summary>
        /// Same confirmation step; the phrase's string form is passed on, or null when no parameter
        /// is given.
        /// </summary>
        private async void deletePhraseFromHistory(object parameter)
        {
            try
            {
                var deletePopup = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());
                if (deletePopup == null) return;

                if ((bool) deletePopup == false) return;

                var phrase = parameter?.ToString();

                this.CurrentUserSettings.RemoveUserPhrase(phrase);
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.deletePhraseFromHistory(...): " + ex.Message;
            }
        }

        /// <summary>
        /// Confirms, then removes SelectedUserSymbol through RemoveUserSymbol; the command
        /// parameter takes no part.
        /// </summary>
        private async void deleteCustomSymbol(object parameter)
        {
            try
            {
                var deletePopup = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());
                if (deletePopup == null) return;

                if ((bool) deletePopup == false) return;

                RemoveUserSymbol();
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.deletePhraseFromHistory(...): " + ex.Message;
            }
        }
        /// <summary>
        /// Sets the "CustomSymbol" owner on the image management view model before pushing the
        /// image chooser over the settings popup, so the chooser gets a view model that already
        /// names its owner. goToChooseContactImage follows the same steps with
        /// "ContactPreviewImage".
        /// </summary>
        public void goToChooseCustomSymbolImage(object parameter)
        {
            var imageManaVM = App.Container.Resolve<ImageManagementViewModel>();
            if (imageManaVM == null) return;

            imageManaVM.SetImageOwnerCommand.Execute("CustomSymbol");
            AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo
            {
                Command = Commands.PopupNavigationPush,
                NavigationParent = "Matrix.View.Popup.SettingsPopup",
                NavigationTarget = "Matrix.View.Popup.ChooseImagePopup",
                Context = imageManaVM
            });
        }

        /// <summary>
        /// Runs only when the symbols service reports a valid database. It starts the service call,
        /// appends the new name and image to SymbolsCollection at once, and clears the inputs,
        /// which makes IsCustomSymbolValid false again.
        /// </summary>
        private async void AddUserSymbol()
        {
            var service = App.Container.Resolve<ISymbolsService>();

            if (service.CheckDatabaseValidity())
            {
                service.AddImageNameAsync(NameOfImageToAdd, ImageToAdd);
                SymbolsCollection.Add(new TextImageSuggestion {Word = NameOfImageToAdd, ImagePath = ImageToAdd});

                SelectedUserSymbol = null;
                NameOfImageToAdd = null;
                ImageToAdd = null;
            }
        }
        /// <summary>
        /// Needs a selected symbol with an image path. It removes that name and path pair from the
        /// service and the same object from SymbolsCollection, then clears the selection.
        /// </summary>
        private async void RemoveUserSymbol()
        {
            var service = App.Container.Resolve<ISymbolsService>();
            if (SelectedUserSymbol == null || SelectedUserSymbol.ImagePath == null)
                return;

            if (service.CheckDatabaseValidity())
            {
                service.RemoveImageNameAsync(SelectedUserSymbol.Word, SelectedUserSymbol.ImagePath);
                SymbolsCollection.Remove(SelectedUserSymbol);
                SelectedUserSymbol = null;
            }
        }

        private void goToChooseContactImage(object parameter)
        {
            var imageManaVM = App.Container.Resolve<ImageManagementViewModel>();
            if (imageManaVM == null) return;

            imageManaVM.SetImageOwnerCommand.Execute("ContactPreviewImage");
            AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo
            {
                Command = Commands.PopupNavigationPush,
                NavigationParent = "Matrix.View.Popup.SettingsPopup",
                NavigationTarget = "Matrix.View.Popup.ChooseImagePopup",
                Context = imageManaVM
            });
        }

        /// <summary>
        /// CreateNewContact supplies the starting contact, which is added to the settings only when
        /// the popup returns a UserContact.
        /// </summary>
        private async void addContact(object parameter)
        {
            if (CurrentUserSettings == null) return;

            var newContact = CurrentUserSettings.CreateNewContact();
            if (await navigationService.ShowPopupAsync<GetContactPopup>(new GetContactPopup(newContact)) is not
                UserContact contact) return;

            CurrentUserSettings.AddContact(contact);
        }

        /// <summary>
        /// The popup edits the contact object itself, so originalContact is a copy taken
        /// beforehand; a cancelled popup yields null, and Update puts the copy's values back. A
        /// ContactEditedFromSettings message is sent in both cases.
        /// </summary>
        private async void editContact(object parameter)
        {
            if (parameter is not UserContact contactToEdit) return;

            var originalContact = new UserContact(contactToEdit, true);
            var returnValue =
                await navigationService.ShowPopupAsync<GetContactPopup>(new GetContactPopup(contactToEdit)) as UserContact;

            var newContact = returnValue ?? originalContact;
            contactToEdit.Update(newContact, false);

            var index = CurrentUserSettings.UserContactsList.IndexOf(newContact);
            var value = new KeyValuePair<object, int>(newContact, index);

            // Subscribers get the settings object as sender and a KeyValuePair of the contact and
            // the index IndexOf returned for it.
            MessagingCenter.Send(CurrentUserSettings, "ContactEditedFromSettings", value);
        }

        private async void deleteContact(object parameter)
        {
            var deletePopup = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());
            if (deletePopup == null) return;
            if ((bool) deletePopup == false) return;

            // A contact card's delete button passes its contact; the details' button passes none,
            // for the current contact.
            if (parameter is UserContact contactToRemove && CurrentUserSettings != null)
                CurrentUserSettings.CurrentUserContact = contactToRemove;
            // RemoveContact is passed null, so the contact removed is CurrentUserContact, which is
            // set just above when a card passes one.
            CurrentUserSettings?.RemoveContact(null);
        }

        /// <summary>
        /// Returns the popup's WebsitesInfo, or null when the popup is cancelled, returns another
        /// type or throws; each caller treats null as nothing to do.
        /// </summary>
        private async Task<WebsitesInfo> getNewWebsiteInfo(WebsitesInfo websiteInfo)
        {
            WebsitesInfo result = null;
            try
            {
                // A copy, so the caller's object is unchanged even if the popup edits its
                // argument.
                var websiteInfoToSend = new WebsitesInfo(websiteInfo);
                if (await navigationService.ShowPopupAsync<CreateWebsitePopup>(
                    new CreateWebsitePopup(websiteInfoToSend)) is WebsitesInfo returnValue) result = returnValue;
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.getNewWebsiteInfo(...): " + ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Removal goes through the settings object's CurrentWebsite: the site is made current,
        /// DeleteWebsite runs with the category string from the caller ("Favorites", "Filters" or
        /// "Mobile"), and CurrentWebsite is cleared afterwards.
        /// </summary>
        private async void deleteWebsite(WebsitesInfo websiteInfo, string websiteCategory)
        {
            try
            {
                if (websiteInfo == null || string.IsNullOrWhiteSpace(websiteCategory))
                    return;

                var deletePopup = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());
                // Only an actual true from the confirmation deletes; null, false or settings not
                // loaded leave the lists alone.
                if (deletePopup is bool shouldDelete)
                {
                    if (shouldDelete && CurrentUserSettings != null)
                    {
                        CurrentUserSettings.CurrentWebsite = websiteInfo;
                        CurrentUserSettings.DeleteWebsite(websiteCategory);
                        CurrentUserSettings.CurrentWebsite = null;
                    }
                }
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.deleteWebsite(...): " + ex.Message;
            }
        }

        /// <summary>
        /// New favourites start with a star image. After a confirmed popup the site is appended,
        /// and a FavoriteWebsiteAddedFromSettings message carries it with its index.
        /// </summary>
        private async void addFavoriteWebsite(object parameter)
        {
            var websiteInfo = new WebsitesInfo { Image = "Images\\FullStarMiniN.png" };
            WebsitesInfo returnValue = await getNewWebsiteInfo(websiteInfo);
            if (returnValue == null) return;

            var newWebsite = returnValue;

            if (CurrentUserSettings != null)
            {
                // Creates the list on first use, so settings loaded without favourites still
                // accept the first one.
                CurrentUserSettings.FavoriteWebsites ??= new ObservableCollection<WebsitesInfo>();

                CurrentUserSettings.FavoriteWebsites.Add(newWebsite);
                var index = CurrentUserSettings.FavoriteWebsites.IndexOf(newWebsite);
                var value = new KeyValuePair<object, int>(newWebsite, index);

                MessagingCenter.Send(CurrentUserSettings, "FavoriteWebsiteAddedFromSettings", value);
            }
        }
        /// <summary>
        /// The popup works on a copy, and Update copies the result into the listed object, which
        /// keeps its place in the list; the edited message then carries that object and its index.
        /// </summary>
        private async void editFavoriteWebsite(object parameter)
        {
            if (parameter is not WebsitesInfo websiteInfo) return;
            var returnValue = await getNewWebsiteInfo(websiteInfo);

            if (returnValue == null) return;

            var newWeb = returnValue;
            websiteInfo.Update(newWeb);
            if (CurrentUserSettings != null)
            {
                var index = CurrentUserSettings.FavoriteWebsites.IndexOf(websiteInfo);
                var value = new KeyValuePair<object, int>(websiteInfo, index);

                MessagingCenter.Send(CurrentUserSettings, "FavoriteWebsiteEditedFromSettings", value);
            }
        }
        private void deleteFavoriteWebsite(object parameter)
        {
            this.deleteWebsite(parameter as WebsitesInfo, "Favorites");
        }

        /// <summary>
        /// Follows the favourites flow, but with no default image and no message sent.
        /// </summary>
        private async void addFilteredWebsite(object parameter)
        {
            var websiteInfo = new WebsitesInfo();
            var returnValue = await getNewWebsiteInfo(websiteInfo);
            if (returnValue == null) return;

            var newWeb = returnValue;

            if (CurrentUserSettings != null)
            {
                CurrentUserSettings.WebFilters ??= new ObservableCollection<WebsitesInfo>();
                CurrentUserSettings.WebFilters.Add(newWeb);
            }
        }

        /// <summary>
        /// Update copies the confirmed result into the existing filter entry; a cancelled popup
        /// leaves it unchanged.
        /// </summary>
        private async void editFilteredWebsite(object parameter)
        {
            if (parameter is not WebsitesInfo websiteInfo) return;
            var returnValue = await getNewWebsiteInfo(websiteInfo);
            if (returnValue == null) return;

            var newWeb = returnValue;
            websiteInfo.Update(newWeb);
        }

        private async void deleteFilteredWebsite(object parameter)
        {
            this.deleteWebsite(parameter as WebsitesInfo, "Filters");
        }

        /// <summary>
        /// Starts with a smartphone image; the confirmed site is appended and no message is sent.
        /// </summary>
        private async void addMobileWebsite(object parameter)
        {
            var websiteInfo = new WebsitesInfo { Image = "Images\\SmartphoneMiniN.png" };
            var returnValue = await getNewWebsiteInfo(websiteInfo);
            if (returnValue == null) return;

            var newWeb = returnValue;

            if (CurrentUserSettings != null)
            {
                CurrentUserSettings.MobileWebsites ??= new ObservableCollection<WebsitesInfo>();
                CurrentUserSettings.MobileWebsites.Add(newWeb);
            }
        }

        private async void editMobileWebsite(object parameter)
        {
            if (parameter is not WebsitesInfo websiteInfo) return;
            var returnValue = await getNewWebsiteInfo(websiteInfo);
            if (returnValue == null) return;

            var newWeb = returnValue;
            websiteInfo.Update(newWeb);
        }

        private async void deleteMobileWebsite(object parameter)
        {
            deleteWebsite(parameter as WebsitesInfo, "Mobile");
        }

        /// <summary>
        /// Needs both settings and a current home device. A RemoteControl parameter becomes the
        /// popup's starting object. Otherwise a new remote gets a GUID, the device type, the
        /// selected output device, buttons for that device type and a name numbered by the current
        /// count, such as "Remote 2" when the device already has two remotes.
        /// </summary>
        private async void addRemoteController(object parameter)
        {
            try
            {
                if (CurrentUserSettings == null || CurrentUserSettings?.CurrentHomeDevice == null) return;

                RemoteControl newRemote = null;
                if (parameter is RemoteControl remoteControl)
                    newRemote = remoteControl;
                else
                {
                    newRemote = new RemoteControl
                    {
                        Id = Guid.NewGuid().ToString(),
                        DeviceType = CurrentUserSettings.CurrentHomeDevice.DeviceType,
                        Emitter = CurrentUserSettings.SelectedOutputDevice,
                        IsDefault = false,
                        Name = "Remote " + (CurrentUserSettings.CurrentHomeDevice.DeviceRemotesList?.Count ?? 0),
                        RemoteButtons =
                            CurrentUserSettings.GetRemoteButtonsList(CurrentUserSettings.CurrentHomeDevice.DeviceType
                                .ToString()),
                    };
                }

                if (await navigationService.ShowPopupAsync<GetRemoteControllerPopup>(
                    new GetRemoteControllerPopup(newRemote)) is not RemoteControl remote) return;
                // The device's remote list is created if it is null, then the confirmed remote is
                // appended.
                CurrentUserSettings.CurrentHomeDevice.DeviceRemotesList ??= new ObservableCollection<RemoteControl>();

                CurrentUserSettings.CurrentHomeDevice.DeviceRemotesList.Add(remote);
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.addRemoteController(...): " + ex.Message;
            }
        }

        /// <summary>
        /// Edits a clone, then Update copies the popup's result onto the listed controller; a
        /// cancelled popup leaves the controller as it was.
        /// </summary>
        private async void editRemoteController(object parameter)
        {
            try
            {
                if (parameter is not RemoteControl remoteController) return;

                var clonedController = new RemoteControl(remoteController, false);
                if (await navigationService.ShowPopupAsync<GetRemoteControllerPopup>(
                    new GetRemoteControllerPopup(clonedController)) is not RemoteControl newRemote) return;
                remoteController.Update(newRemote, false);
            }
            catch (Exception ex)
            {
                _ = "Exception catched on UserSettingsViewModel.addRemoteController(...): " + ex.Message;
            }
        }

        /// <summary>
        /// Uses the same current-item steps as the websites: the controller is made current,
        /// RemoveRemoteControl runs, and the selection is cleared.
        /// </summary>
        private async void deleteRemoteController(object parameter)
        {
            if (parameter is not RemoteControl remoteControllerToRemove) return;

            var deletePopup = await navigationService.ShowPopupAsync<DeleteEntityPopup>(new DeleteEntityPopup());
            if (deletePopup == null) return;
            if ((bool) deletePopup == false) return;

            if (CurrentUserSettings != null)
            {
                CurrentUserSettings.CurrentRemoteControl =
                    remoteControllerToRemove;
                CurrentUserSettings.RemoveRemoteControl();
                CurrentUserSettings.CurrentRemoteControl = null;
            }
        }

        private async void openResourcesToDownloadPopup(object parameter)
        {
            await this.navigationService.ShowRGPopupAsync<ResourcesToDownloadPopup>(new ResourcesToDownloadPopup(null));
        }

        /// <summary>
        /// Checks the locally stored pictogram license against the app license first; when it
        /// verifies, the popup only shows the translated "AlreadyActivated" text. Otherwise the
        /// popup shows the check's message and may return a license key. A blank key stops there, a
        /// missing or failed server response shows "ServerActivationError", and a success stores
        /// the response, sets CanUseMetacom and shows a completion alert.
        /// </summary>
        private async Task ActivateMetacomLicensePopup(object parameter)
        {
            // The same key names the stored token in both the verification and the storing step,
            // so the two must match.
            const string PICTOGRAMS_TOKEN_KEY = "metacom_license_token";

            var matrixLicenseKey = AppViewModel.App.LicenseHelper.GetClearLicense();
            var pictogramService = App.Container.Resolve<IPictogramLicenseService>();

            // Translated strings come from the app's TranslateConverter resource, called with only
            // a key and no target type, parameter or culture.
            var translateConv = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

            object returnValue = null;
            var check = await pictogramService.VerifyStoredLicenseAsync(
                matrixLicenseKey,
                PICTOGRAMS_TOKEN_KEY
            );

            // Item1 is the verification result; Item3 is the text handed to the activation popup
            // when verification fails.
            if (check.Item1 == false)
            {
                returnValue = await navigationService.ShowPopupAsync<ActivateMetacomPopup>(new ActivateMetacomPopup(check.Item3));
            }
            else
            {
                await navigationService.ShowPopupAsync<ActivateMetacomPopup>(new ActivateMetacomPopup(translateConv
                    .Convert("AlreadyActivated", null,null, null).ToString()));
                return;
            }

            if (returnValue is not string licenseKey || string.IsNullOrWhiteSpace(licenseKey))
                return;

            // The request combines the entered pictogram key with the app's own license key.
            LicenseActivationRequest request = pictogramService.CreateRequest(licenseKey, matrixLicenseKey);
            RestResponse response = await pictogramService.ActivateAsync(request);

            if (response == null || response.IsSuccessful == false)
            {
                await navigationService.ShowPopupAsync<ActivateMetacomPopup>(new ActivateMetacomPopup(translateConv
                    .Convert("ServerActivationError", null, null, null).ToString()));

                return;
            }

            // Store the license
            await pictogramService.StoreLicenseInLocalDrive(response, PICTOGRAMS_TOKEN_KEY);
            // Set after storing completes; if storing throws, the flag stays as it was.
            AppViewModel.App.CanUseMetacom = true;

            await MainPage.DisplayAlert(
                translateConv.Convert("ActivationCompletedTitle", null, null, null).ToString(),
                translateConv.Convert("ActivationCompletedMessage", null, null, null).ToString(),
                translateConv.Convert("OK", null, null, null).ToString()
            );
        }

        public async Task PickAndSaveImageAsync()
        {
            var file = await CrossFilePicker.Current.PickFile();
            if (file == null) return;

            var fileName = file.FileName;
            var fileData = file.DataArray;

            var fullPath = Path.Combine(AppViewModel.Folder, "Profiles", CurrentUser.ID, fileName);
            // WriteAllBytes overwrites a file with the same name and throws if the user's profile
            // folder does not exist yet.
            File.WriteAllBytes(fullPath, fileData);

            // Set only after the file is written, so the path never points at a file that failed
            // to save.
            CurrentUserSettings.OcularParameters.CustomCalibrationTargetPath = fullPath;
        }
    }
}
