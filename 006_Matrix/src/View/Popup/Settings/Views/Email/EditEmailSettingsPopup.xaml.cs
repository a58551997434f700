/*
 * Popup page that reacts to the result of an email connection attempt on the shared user settings.
 * On success it pops itself through the app's popup navigation command and then saves the
 * settings. On failure it shows a hidden failure view. Handlers attach in OnAppearing and detach
 * in OnDisappearing, so events only reach the popup while it is shown.
 */
using Matrix.Shared.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Email
{
    /// <summary>
    /// Page which shows the content of our app for
    /// adding a new email account.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditEmailSettingsPopup : Rg.Plugins.Popup.Pages.PopupPage
    {

        #region Properies
        /// <summary>
        /// Reference to the database.
        /// </summary>
        public UserViewModel UserVM => AppViewModel.App.UserDB;
        /// <summary>
        /// May be null; the constructor and the appearing handlers check for that before use.
        /// </summary>
        public UserSettings UserSettings => UserVM.UserSettings;
        #endregion

        public EditEmailSettingsPopup()
        {
            InitializeComponent();
            if (UserSettings != null)
            {
                // Clears the result of any earlier attempt so it does not carry into this one.
                UserSettings.EmailAuthenticationResult = false;
            }
        }


        #region AppearingDisappearing

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var settings = UserSettings;
            if (settings != null)
            {
                settings.EmailConnectionCompleted += UserSettings_EmailConnectionCompleted;
                settings.EmailConnectionFailed += UserSettings_EmailConnectionFailed;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            var settings = UserSettings;
            if (settings != null)
            {
                // Must mirror the subscriptions in OnAppearing, or the settings object would keep
                // this closed page alive and still run its handlers.
                settings.EmailConnectionCompleted -= UserSettings_EmailConnectionCompleted;
                settings.EmailConnectionFailed -= UserSettings_EmailConnectionFailed;
            }
        }
        #endregion


        #region Events
        private void UserSettings_EmailConnectionCompleted(object sender, EventArgs e)
        {
            // Pops this popup before the settings are saved.
            AppViewModel.App.PopupNavigationCommand.Execute(new NavigationInfo()
            {
                Command = Commands.PopupNavigationPop
            });

            // Save the settings now
            UserVM.SaveUserSettingsCommand.Execute(null);
        }

        private void UserSettings_EmailConnectionFailed(object sender, EventArgs e)
        {
            // Nothing here hides this view again once it is shown.
            ConnectionFailedView.IsVisible = true;
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Opens a fixed external help page in the device browser.
            Device.OpenUri(new Uri("https://support.google.com/accounts/answer/185833"));
        }
        #endregion
    }
}
