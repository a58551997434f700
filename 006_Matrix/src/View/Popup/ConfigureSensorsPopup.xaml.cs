using Matrix.Shared.ViewModels;
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;
using Matrix.Shared.Interfaces;

namespace Matrix.View.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ConfigureSensorsPopup : PopupPage, IView
    {
        public Action OnCloseAction { get; set; }
        /// <summary>
        /// Context maps straight onto BindingContext.
        /// </summary>
        public object Context { get { return BindingContext; } set { BindingContext = value; } }

        protected override void OnAppearing()
		{
			base.OnAppearing();
            // Key releases are listened for only while this popup is showing.
            AppViewModel.App.StartListeningForKeyUp();
            // While it shows, a released key goes to the sensor being configured.
            AppViewModel.App.UserDB.IsSensorPopupOpen = true;
		}

        protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Clears the open flag whenever the popup leaves the screen, however it was closed, so
			// the flag reflects only whether the popup is showing.
			AppViewModel.App.UserDB.IsSensorPopupOpen = false;
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();
		}

		void SensorUpButton_Tapped(object sender, System.EventArgs e)
		{
			// The sensor tapped is the one configured: shown beside the sensors, it takes the next key.
			AppViewModel.App.UserDB.UpdateCurrentSensorButton(((Xamarin.Forms.BindableObject)sender).BindingContext);
		}
	}
}
