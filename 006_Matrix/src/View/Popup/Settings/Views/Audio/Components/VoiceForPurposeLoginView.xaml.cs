/*
 * Shows a login form for a voice account: it fills the username and password entries from the
 * hosting popup's current voice info, and on a login tap writes the typed values back into that
 * info. Both paths act only when the binding context is a TtsVoicesPopup, and both set the account
 * type to Personal.
 */
using Matrix.Shared.Utility.VoiceForPurpose;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup.Settings.Views.Audio.Components
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VoiceForPurposeLoginView : ContentView
	{
		public VoiceForPurposeLoginView()
		{
			InitializeComponent();

			// This check runs straight after the XAML loads, so nothing is filled in unless the
			// binding context is already set by then.
			if (BindingContext is TtsVoicesPopup popup)
			{
				if (popup.CurrentVoiceForPurposeVoiceInfo != null)
					popup.CurrentVoiceForPurposeVoiceInfo.VoiceAccountType = VoiceForPurposeVoiceAccountTypes.Personal;

				if (popup.CurrentVoiceForPurposeVoiceInfo?.VoiceAccountLoginData != null)
				{
					VoiceForPurposeUsernameEntry.Text = popup.CurrentVoiceForPurposeVoiceInfo.VoiceAccountLoginData.Username;
					VoiceForPurposePasswordEntry.Text = popup.CurrentVoiceForPurposeVoiceInfo.VoiceAccountLoginData.Password;
				}
			}
		}

		private void VoiceForPurposeAccountRecoveryLabel_Tapped(object sender, System.EventArgs e)
		{
			// Opens the password-reset page through the platform's URI handler.
			Device.OpenUri(new System.Uri("https://library.voiceforpurpose.com/reset-password"));
		}

		private void LoginButton_Tapped(object sender, System.EventArgs e)
		{
			if (!(BindingContext is TtsVoicesPopup popup))
				return;

			popup.CurrentVoiceForPurposeVoiceInfo.VoiceAccountType = VoiceForPurposeVoiceAccountTypes.Personal;

			// Each tap replaces the stored login data with a new object built from the entries'
			// text at that moment.
			popup.CurrentVoiceForPurposeVoiceInfo.VoiceAccountLoginData = new Shared.Utility.AccountLoginData()
			{
				Username = VoiceForPurposeUsernameEntry.Text,
				Password = VoiceForPurposePasswordEntry.Text
			};
		}
	}
}
