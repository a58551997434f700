/*
 * Gates app start on the stored license and handles the license code and registration forms. The
 * constructor makes sure a shared LicenseHelper exists on AppViewModel.App and, when the app is
 * already licensed, starts a device license check without awaiting it. InitializeAsync either puts
 * an unlicensed app into the maximized view or, when licensed, routes the favorite user to a
 * starting grid, the structure sets list or the user chooser. RegisterLicense takes a trial path
 * when no code was typed and a login path otherwise; both report through
 * LicenseRegistrationCompleted, whose success branch calls InitializeAsync again to do that
 * routing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Matrix.DataAccess;
using Matrix.Helpers;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.Shared.Models;
using Matrix.View.Editor;
using Matrix.View.Player;
using Matrix.ViewModels;
using Xamarin.Forms;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Interfaces;
using Matrix.View.Popup.WaitingPopups;
using Matrix.View.Popup.Authentication;
using Autofac;
using Matrix.Shared.Utility.PictogramLicense;
using Grid = Matrix.Shared.Models.Grid;

namespace Matrix.Shared.ViewModels.Views
{
    internal class AuthenticationViewModel : EditorBaseViewModel
    {
        /// <summary>
        /// Bound license code. CheckLicenseCodeValidity falls back to it when the command parameter
        /// is blank, and RegisterLicense uses its blankness to choose the trial path over the code
        /// login.
        /// </summary>
        private string _licenseCode;
        private bool _isLicenseAvailable;

        #region License validation

        /// <summary>
        /// Raised before and after the background validity check; the completed event carries the
        /// result in BoolEventArgs.
        /// </summary>
        public event EventHandler LicenseValidationStart;
        public event EventHandler<BoolEventArgs> LicenseValidationCompleted;

        /// <summary>
        /// Expects the license code as the command parameter, cast to string, so a parameter of any
        /// other type throws InvalidCastException.
        /// </summary>
        public Command CheckLicenseCodeValidityCommand { get; internal set; }

        public string LicenseCode
        {
            get { return _licenseCode; }
            set { SetProperty(ref _licenseCode, value); }
        }

        public bool IsLicenseAvailable
        {
            get { return _isLicenseAvailable; }
            set { SetProperty(ref _isLicenseAvailable, value); }
        }

        #endregion

        #region License register

        /// <summary>
        /// The start event is raised only on the typed-code path of RegisterLicense. The completed
        /// event is raised on both paths, except when the trial call throws.
        /// </summary>
        public event EventHandler LicenseRegistrationStart;
        public event EventHandler<BoolEventArgs> LicenseRegistrationCompleted;

        public Command RegisterLicenseCommand { get; internal set; }

        /// <summary>
        /// These registration fields are either copied into the trial License object or passed to
        /// LicenseHelper.LoginLicense, depending on the path RegisterLicense takes.
        /// </summary>
        private string _authEmail;
        public string AuthEmail
        {
            get { return _authEmail; }
            set { SetProperty(ref _authEmail, value); }
        }
        private string _authName;
        public string AuthName
        {
            get { return _authName; }
            set { SetProperty(ref _authName, value); }
        }

        private string _authCity;
        public string AuthCity
        {
            get { return _authCity; }
            set { SetProperty(ref _authCity, value); }
        }

        private string _authPhone;
        public string AuthPhone
        {
            get { return _authPhone; }
            set { SetProperty(ref _authPhone, value); }
        }
        private string _authAddress;
        public string AuthAddress
        {
            get { return _authAddress; }
            set { SetProperty(ref _authAddress, value); }
        }
        private string _authZipCode;
        public string AuthZipCode
        {
            get { return _authZipCode; }
            set { SetProperty(ref _authZipCode, value); }
        }
        private string _authNation;
        public string AuthNation
        {
            get { return _authNation; }
            set { SetProperty(ref _authNation, value); }
        }

        #endregion


        TranslateConverter translateConv = Application.Current.Resources["TranslateConverter"] as TranslateConverter;

        private readonly IGenericRepository<StructureSet> structureSetRepository;
        private readonly IGenericRepository<Structure> structureRepository;
        private readonly IGenericRepository<Grid> gridRepository;
        private readonly IUserService userService;
        public AuthenticationViewModel(IGenericRepository<User> userRepository, IGenericRepository<StructureSet> structureSetRepository, IGenericRepository<Structure> structureRepository, IGenericRepository<Grid> gridRepository, ICurrentStateService currentStateService, INavigationService navigationService) : base(navigationService, currentStateService, userRepository)
        {
            this.structureSetRepository = structureSetRepository;
            this.structureRepository = structureRepository;
            this.gridRepository = gridRepository;


            // Must run before isLicensed is read, because it creates the shared helper when none
            // exists yet.
            InitLicenseHelper();
            if (AppViewModel.App.LicenseHelper.isLicensed)
            {
                // Not awaited, so the constructor goes on and creates the commands while the check
                // is still running.
                LicenseCheck();
            }

            CheckLicenseCodeValidityCommand = new Command(async (object licenseCode) => await CheckLicenseCodeValidity((string)licenseCode));
            RegisterLicenseCommand = new Command(async a => await RegisterLicense());
        }
        public override async Task InitializeAsync(object parameter)
        {
            // Unlicensed: leave player mode, wait one second, maximize the window and return
            // without running base.InitializeAsync.
            if (!AppViewModel.App.LicenseHelper.isLicensed)
            {
                AppViewModel.App.IsPlayer = false;
                await Task.Delay(1000);
                DependencyService.Get<IPageManager>().SetMaximizedView(true, "maximized");
                return;
            }

            var users = await userRepository.GetAllAsync();
            // If several users are flagged as favorite, the first one the repository returns is
            // used.
            var preferredUser = users.FirstOrDefault(u => u.IsFavoriteUser);
            if (preferredUser != null)
            {
                await currentStateService.SetCurrentUser(preferredUser);

                // A favorite user without a starting set goes to the structure sets view for that
                // user.
                if (preferredUser.StartingSetID == null)
                {
                    await navigationService.NavigateTo<StructureSetsView>(() => StructureSetsView.CreateInstance(preferredUser.ID), null);
                }
                else
                {
                    var structureSet = await structureSetRepository.GetByIdAsync(preferredUser.StartingSetID);
                    var structures = await structureRepository.SearchAsync(s => s.ParentStructureSetId == preferredUser.StartingSetID);
                    // Only the first structure of the starting set is used; a set with no
                    // structures also falls back to the structure sets view.
                    var structure = structures.FirstOrDefault();
                    if (structure != null)
                    {
                        await currentStateService.SetCurrentStructureSetAndStructure(structureSet, structure);
                        var grids = await gridRepository.SearchAsync(x => x.Structure_ID.Equals(structure.ID));
                        // A grid flagged as the starting grid wins; otherwise the first grid of
                        // the structure is played.
                        var startingGrid = grids.FirstOrDefault(g => g.IsStartingGrid);

                        if (startingGrid != null)
                        {
                            await navigationService.NavigateTo<PlayerPlayStructure>(() => PlayerPlayStructure.CreateInstance(startingGrid.ID), startingGrid.ID);
                        }
                        else
                        {
                            var SelectedGrid = grids.FirstOrDefault();
                            // If the structure has no grids, the user's structure sets are shown
                            // instead.
                            if (SelectedGrid != null)
                            {
                                await navigationService.NavigateTo<PlayerPlayStructure>(() => PlayerPlayStructure.CreateInstance(SelectedGrid.ID), SelectedGrid.ID);
                            }
                            else
                            {
                                await navigationService.NavigateTo<StructureSetsView>(() => StructureSetsView.CreateInstance(preferredUser.ID), preferredUser.ID);
                            }
                        }
                    }
                    else
                    {
                        await navigationService.NavigateTo<StructureSetsView>(() => StructureSetsView.CreateInstance(preferredUser.ID), preferredUser.ID);
                    }
                }

            }
            else
            {
                // With no favorite user, the user has to pick one.
                await navigationService.NavigateTo<ChooseUserView>(() => new ChooseUserView(), null);
            }

            // Reached only on the licensed path.
            await base.InitializeAsync(parameter);
        }

        /// <summary>
        /// When the device login fails, the app goes maximized to the main flow. When it succeeds,
        /// the stored key is verified with the pictogram license service under a fixed token name,
        /// and the first item of the result is stored in CanUseMetacom.
        /// </summary>
        private async Task LicenseCheck()
        {
            if (!await CheckLicenseOnDevice())
            {
                DependencyService.Get<IPageManager>().SetMaximizedView(true, "maximized");
                navigationService.GoToMainFlow();
            }
            else
            {
                var pictogramLicenseService = App.Container.Resolve<IPictogramLicenseService>();
                var licenseKey = AppViewModel.App.LicenseHelper.GetClearLicense();
                var result = await pictogramLicenseService.VerifyStoredLicenseAsync(licenseKey, "metacom_license_token");
                AppViewModel.App.CanUseMetacom = result.Item1;
            }


        }
        internal LicenseHelper InitLicenseHelper()
        {
            AppViewModel.App.LicenseHelper = AppViewModel.App.LicenseHelper ?? new LicenseHelper();
            return AppViewModel.App.LicenseHelper;
        }

        /// <summary>
        /// Returns false when no clear license is stored, without calling the helper. Otherwise it
        /// logs in on the thread pool with the key alone, every registration field null, and
        /// returns the helper's result.
        /// </summary>
        public async Task<bool> CheckLicenseOnDevice()
        {
            var licenseKey = AppViewModel.App.LicenseHelper.GetClearLicense();

            if (licenseKey == null)
            {
                return false;
            }

            var availableOfflineUsage = await Task.Run(async () => await AppViewModel.App.LicenseHelper.LoginLicense(licenseKey, null, null, null, null, null, null, null));
            return availableOfflineUsage;
        }

        /// <summary>
        /// A code counts as valid only if LicenseExists returns a license whose Key equals the code
        /// and whose ActivatedAt is empty. An unknown code and an already activated one therefore
        /// both give false. A blank parameter falls back to LicenseCode, and when both are blank no
        /// call is made and the result is false. In every case the completed event fires, and a
        /// false result opens the error popup.
        /// </summary>
        internal async Task<bool> CheckLicenseCodeValidity(string licenseCode)
        {
            OnLicenseValidationStart();
            bool isLicenseValid = await Task.Run(async () =>
            {
                bool result = false;
                if (string.IsNullOrWhiteSpace(licenseCode))
                {
                    licenseCode = LicenseCode;
                }
                if (!string.IsNullOrWhiteSpace(licenseCode))
                {
                    var api = new APICaller();
                    var isActivated = await api.LicenseExists(licenseCode);
                    if (isActivated.Item1?.Key != null)
                    {
                        if (isActivated.Item1?.Key == licenseCode)
                        {
                            if (!isActivated.Item1.ActivatedAt.HasValue)
                            {
                                result = true;
                            }
                        }
                    }
                }
                return result;
            });

            OnLicenseValidationCompleted(isLicenseValid);
            return isLicenseValid;
        }

        void OnLicenseValidationStart()
        {
            LicenseValidationStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The popup call is not awaited, so this returns right after the event handlers run.
        /// </summary>
        void OnLicenseValidationCompleted(bool licenseValidationResult)
        {
            LicenseValidationCompleted?.Invoke(this, new BoolEventArgs(licenseValidationResult));
            if (!licenseValidationResult)
            {
                navigationService.ShowRGPopupAsync("Matrix.View.Popup.Authentication.LicenseErrorsPopup", "LicenseValidity");
            }
        }

        /// <summary>
        /// Makes sure the helper exists, then hands every field to LoginLicense and returns its
        /// boolean unchanged.
        /// </summary>
        internal async Task<bool> IsLicenseValid(string code, string name, string email, string city, string phone, string address, string zip, string nation)
        {
            InitLicenseHelper();
            var loginResult = await AppViewModel.App.LicenseHelper.LoginLicense(code, name, email, city, phone, address, zip, nation);
            return loginResult;
        }

        internal async Task<bool> RegisterLicense()
        {
            // Runs before both paths, so an existing licensing folder is removed even when
            // registration then fails.
            AppViewModel.App.LicenseHelper.DeleteLicensingFolderIfPresent();

            if (string.IsNullOrWhiteSpace(LicenseCode))
            {
                var popup = new LoadingPopup("", "", "");
                await navigationService.ShowRGPopupAsync(popup);
                // The trial key is "trialKey_" followed by this hash, and the same hash is sent as
                // HardwareInfo.
                var hardwareInfo = await AppViewModel.App.LicenseHelper.GetCodeHash("");

                Matrix.Shared.Models.License license = new Matrix.Shared.Models.License()
                {
                    Key = "trialKey_" + hardwareInfo,
                    Name = AuthName,
                    Email = AuthEmail,
                    City = AuthCity,
                    Phone = AuthPhone,
                    Address = AuthAddress,
                    ZipCode = AuthZipCode,
                    Nation = AuthNation,
                    LicenseType = LicenseType.Full,
                    HardwareInfo = hardwareInfo
                };
                var api = new APICaller();
                try
                {
                    var response = await api.ActivateTrial(license);
                    // A true second item shows the trial expired message but does not return; the
                    // returned license is still checked below.
                    if (response.Item2)
                    {
                        await LicenseHelper.ShowLicenseError("License", "TrialExpiredMessage");
                    }

                    var licenseResult = response.Item1;
                    if (licenseResult != null)
                    {
                        // On success the order is: save the key, run first-time setup, go to the
                        // user chooser, raise completion (which also calls InitializeAsync), then
                        // close the loading popup.
                        if (!string.IsNullOrEmpty(licenseResult.Key))
                        {
                            AppViewModel.App.LicenseHelper.SaveClearLicense(licenseResult.Key);
                            await AppViewModel.App.LicenseHelper.HandleFirstTime(licenseResult, hardwareInfo);
                            await navigationService.NavigateTo<ChooseUserView>(() => new ChooseUserView(), null);
                            OnLicenseRegistrationCompleted(true);
                            await navigationService.PopRGPopupAsync();
                            return true;
                        }
                    }

                    // A null license or an empty key gives the generic error, closes the popup and
                    // reports failure, which also opens the registration error popup.
                    await LicenseHelper.ShowLicenseError("License", "GenericLicenseError");

                    await navigationService.PopRGPopupAsync();

                    OnLicenseRegistrationCompleted(false);
                    return false;
                }
                catch (Exception)
                {
                    // On any exception the loading popup is closed and the expired message is
                    // shown before rethrowing; no completion event is raised.
                    await navigationService.PopRGPopupAsync();
                    await LicenseHelper.ShowLicenseError("License", "TrialExpiredMessage");
                    throw;
                }
            }
            else
            {
                OnLicenseRegistrationStart();
                // The login runs on the thread pool with every typed field.
                bool isLicenseRegistered = await Task.Run(async () => await IsLicenseValid(LicenseCode, AuthName, AuthEmail, AuthCity, AuthPhone, AuthAddress, AuthZipCode, AuthNation));
                OnLicenseRegistrationCompleted(isLicenseRegistered);
                return isLicenseRegistered;
            }
        }

        void OnLicenseRegistrationStart()
        {
            LicenseRegistrationStart?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Handlers run first. On success InitializeAsync is then called without being awaited; on
        /// failure the registration error popup is opened without being awaited.
        /// </summary>
        void OnLicenseRegistrationCompleted(bool licenseRegistrationResult)
        {
            LicenseRegistrationCompleted?.Invoke(this, new BoolEventArgs(licenseRegistrationResult));
            if (licenseRegistrationResult)
            {
                InitializeAsync(null);
            }
            else
            {
                navigationService.ShowRGPopupAsync("Matrix.View.Popup.Authentication.LicenseErrorsPopup", "LicenseRegistration");
            }
        }
    }
}
