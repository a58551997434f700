/*
 * Lets the user check the email account settings bound to this popup and hands them back to the
 * caller only if the server accepts them. Tapping connect picks a protocol from the IMAP flag and
 * shows a loading popup while AuthenticateEmailAccount tries to sign in. On success the popup is
 * dismissed with the settings. On failure the connection-failed view is shown. Back and cancel
 * dismiss with different values.
 */
using Autofac;
using Matrix.Helpers;
using Matrix.Shared.Interfaces.Services;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.EmailHelper;
using Matrix.Shared.ViewModels;
using Matrix.View.Popup.WaitingPopups;
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Email
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailAccountConfigurationPopup : Controls.MatrixPopup
    {

        private EMailSettings emailSettings { get; }

        public EmailAccountConfigurationPopup(EMailSettings emailSettings)
        {
            this.emailSettings = emailSettings;
            InitializeComponent();
            // The form edits this same instance, so whatever is typed is what gets authenticated
            // and returned through Dismiss.
            BindingContext = emailSettings;
        }

        /// <summary>
        /// Only "Imap" reaches the server, with the settings' server, email, password and port.
        /// "Pop3", empty and unknown values yield false, as does any exception.
        /// </summary>
        public async Task<bool> AuthenticateEmailAccount(string protocol)
        {
            bool success = false;

            try
            {
                if (!string.IsNullOrWhiteSpace(protocol))
                {
                    switch (protocol)
                    {
                        case "Imap":
                            success = await ImapCalls.AuthenticateAsync(emailSettings.Server, emailSettings.UserEmail, emailSettings.UserPassword, emailSettings.Port);
                            break;
                        case "Pop3":
                            success = false;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;
                // The message is kept in a local only, and the method still returns false.
                var error = "Exception catched on EmailAccountConfigurationPopup.AuthenticateEmailAccount(...): " + ex.Message;
            }

            return success;

        }



        private void manageConnectionFailedViewVisibility(bool connectionFailedViewVisibility)
        {
            ConnectionFailedView.IsVisible = connectionFailedViewVisibility;
        }

        private void BackReactiveLayout_Tapped(object sender, EventArgs e)
        {
            // A string result lets the caller tell going back apart from cancelling, which
            // dismisses with null.
            Dismiss("GoBackRequest");
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            await Browser.OpenAsync("https://support.google.com/accounts/answer/185833", BrowserLaunchMode.SystemPreferred);
        }

        private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
        {
            Dismiss(null);
        }

        private async void ConnectAccountReactive_Tapped(object sender, EventArgs e)
        {

            manageConnectionFailedViewVisibility(false);

            // If the IMAP flag is off this stays empty, so authentication returns false and the
            // failure view appears.
            string selectedProtocol = "";

            if (emailSettings.IMAP)
            {
                selectedProtocol = "Imap";
            }


            INavigationService NavigationService = App.Container.Resolve<INavigationService>();

            LoadingPopup popup = new LoadingPopup((Application.Current.Resources["TranslateConverter"] as TranslateConverter).Convert("Await", null, null, null).ToString(), "", "");

            await NavigationService.ShowRGPopupAsync(popup);

            bool isEmailAccountAuthenticated = await AuthenticateEmailAccount(selectedProtocol);

            // AuthenticateEmailAccount catches its own exceptions, so the loading popup is also
            // removed after a failed attempt.
            await NavigationService.PopRGPopupAsync();

            if (isEmailAccountAuthenticated)
            {

                Dismiss(emailSettings);

            }
            else
            {
                manageConnectionFailedViewVisibility(true);
            }


        }
    }
}
