/*
 * Base view model for editor screens. It exposes the current user's name and picture, a flag for
 * the window control bar, and a set of shared commands. The constructor stores the injected
 * services, gets the page manager from the Xamarin DependencyService and wires six commands to
 * private async handlers. InitializeAsync copies the current user's details from the state service
 * and checks full-screen mode before the base initialization runs. Editing the user saves the
 * change through the repository and then updates the bound user properties, while resizing
 * re-reads full-screen mode so the control bar flag follows the window state.
 */
using Matrix.DataAccess;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.ViewModels;
using Matrix.View.Editor;
using Matrix.View.Popup;
using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Matrix.ViewModels
{
    public class EditorBaseViewModel : BaseViewModel
    {
        #region Fields
        private string currentUserName;
        private string currentUserProfileImagePath;
        private bool isWindowControlBarVisible;

        /// <summary>
        /// These four services are set once in the constructor and can be read from outside the
        /// class and by derived view models.
        /// </summary>
        public readonly INavigationService navigationService;
        public readonly ICurrentStateService currentStateService;
        public readonly IGenericRepository<User> userRepository;
        public readonly IPageManager pageManager;

        /// <summary>
        /// The help page is picked by the exact name of the current culture. Any culture not
        /// listed, such as "fr-FR" or even "en-GB", falls through to the English page.
        /// </summary>
        private static string InfoAndHelpWebPage
        {
            get
            {
                var culture = CultureInfo.CurrentCulture.Name;
                return culture switch
                {
                    "it-IT" => "https://www.assistive-vendor.example/it/contattaci/",
                    "en-US" => "https://www.assistive-vendor.example/en/contact-us/",
                    "zh-CN" => "https://www.assistive-vendor.example/zh/contact-us/",
                    "de-DE" => "https://www.assistive-vendor.example/de/kontakte/",
                    _ => "https://www.assistive-vendor.example/en/contact-us/"
                };
            }
        }
        #endregion Fields

        #region Public-Properties
        /// <summary>
        /// This class creates only the last six commands. The others have protected setters and
        /// stay null unless a derived view model assigns them.
        /// </summary>
        public Command AddCommand { get; protected set; }
        public Command DeleteCommand { get; protected set; }
        public Command EditCommand { get; protected set; }
        public Command SelectCommand { get; protected set; }
        public Command SelectAllCommand { get; protected set; }
        public Command DeleteAllCommand { get; protected set; }
        public Command EditAllCommand { get; protected set; }
        public Command OpenSettingsCommand { get; protected set; }
        public Command OpenInfoAndHelp { get; protected set; }
        public Command ChangeUserCommand { get; protected set; }
        public Command EditUserCommand { get; protected set; }
        public Command ResizeWindowCommand { get; protected set; }
        public Command CloseMatrixCommand { get; protected set; }

        public string CurrentUserName
        {
            get { return currentUserName; }
            set { SetProperty(ref currentUserName, value); }
        }
        public string CurrentUserProfileImagePath
        {
            get { return currentUserProfileImagePath; }
            set { SetProperty(ref currentUserProfileImagePath, value); }
        }

        public bool IsWindowControlBarVisible { get => isWindowControlBarVisible; set => SetProperty(ref isWindowControlBarVisible, value); }
        #endregion Public-Properties
        #region Constructors
        public EditorBaseViewModel(INavigationService navigationService,
                                   ICurrentStateService currentStateService,
                                   IGenericRepository<User> userRepository)
        {
            this.navigationService = navigationService;
            this.currentStateService = currentStateService;
            this.userRepository = userRepository;
            // The page manager comes from the Xamarin DependencyService, not from the constructor
            // parameters, so it is whatever implementation is registered there for IPageManager.
            pageManager = DependencyService.Get<IPageManager>();

            OpenSettingsCommand =
                new Command(async () => { await openSettingsPopup(); });
            OpenInfoAndHelp =
                new Command(async () => { await openInfoAndHelp(); });
            ChangeUserCommand =
                new Command(async () => { await changeUserCommand(); });
            EditUserCommand =
                new Command(async () => { await editUserCommand(); });

            ResizeWindowCommand =
                new Command(async () => { await resizeWindow(); });

            CloseMatrixCommand =
                 new Command(async () => { await closeMatrix(); });
        }
        #endregion Constructors
        #region Public-Methods
        public override async Task InitializeAsync(object parameter)
        {
            // Null-conditional access leaves the name and image null when no user is set, instead
            // of throwing.
            CurrentUserName = currentStateService.CurrentUser?.Name;
            CurrentUserProfileImagePath = currentStateService.CurrentUser?.PreviewImage;
            // The flag is refreshed before the base initialization, so it already holds the
            // full-screen result when the base class runs.
            await refreshIsWindowControlBarVisible();
            await base.InitializeAsync(parameter);
        }
        #endregion Public-Methods
        #region Private-Methods

        async Task openSettingsPopup()
        {
            await navigationService.ShowRGPopupAsync<SettingsPopup>(new SettingsPopup());
        }
        async Task openInfoAndHelp()
        {
            // Building the Uri and launching the browser are both inside the try. Any failure is
            // only written to the console, and the command returns normally.
            try
            {
                await Xamarin.Essentials.Browser.OpenAsync(new Uri(InfoAndHelpWebPage), BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error opening URL: " + ex.Message);
            }
        }
        async Task editUserCommand()
        {
            var restult = await navigationService.ShowPopupAsync<AddEditUserPopup>(new AddEditUserPopup(currentStateService.CurrentUser));
            // A null result means the popup returned no user. Otherwise the result is cast to
            // User, saved under its ID, and the name and image properties are updated to match.
            if (restult != null)
            {
                User editedUser = restult as User;
                await userRepository.UpdateAsync(editedUser.ID,editedUser);
                CurrentUserName = editedUser.Name;
                CurrentUserProfileImagePath = editedUser.PreviewImage;


            }
        }
        async Task changeUserCommand()
        {
            await navigationService.NavigateTo<ChooseUserView>(() => new ChooseUserView());
        }

        private async Task refreshIsWindowControlBarVisible()
        {
            // The control bar is shown exactly when the page manager reports full-screen mode.
            IsWindowControlBarVisible = await pageManager.CheckFullScreenMode();
        }

        private async Task resizeWindow()
        {
            await pageManager.SetMaximizedView(true, "normal");
            // The window state has just changed, so the flag is read again from the page manager.
            await refreshIsWindowControlBarVisible();
            await Task.CompletedTask;

        }
        private async Task closeMatrix()
        {
            // The handler makes a single call and awaits nothing, so the command finishes as soon
            // as CloseCurrentApp returns.
            pageManager.CloseCurrentApp(false);
        }
        #endregion Private-Methods
    }
}
