/*
 * Popup that lets the user pick a mail provider: each tappable layout's handler closes the popup
 * through Dismiss, passing Google, Outlook or Other as the chosen value.
 */
namespace Matrix.View.Popup.Settings.Views.Email
{
	using System;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Matrix.Shared.Enums;
	
	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EmailProvidersPopup : Matrix.View.Controls.MatrixPopup
	{
		
		public EmailProvidersPopup()
		{
			this.InitializeComponent();
		}
		
		private void GoogleReactiveLayout_Tapped(object sender, EventArgs e)
		{
			this.Dismiss(MailProviderEnum.Google);
		}
		
		private void OutlookReactiveLayout_Tapped(object sender, EventArgs e)
		{
			this.Dismiss(MailProviderEnum.Outlook);
		}
		
		private void OtherReactiveLayout_Tapped(object sender, EventArgs e)
		{
			this.Dismiss(MailProviderEnum.Other);
		}
		
		/// <summary>
		/// Cancel passes null instead of a provider, so null is the only value that marks no
		/// choice.
		/// </summary>
		private void CancelReactiveLayout_Tapped(object sender, EventArgs e)
		{
			this.Dismiss(null);
		}
	}
}
