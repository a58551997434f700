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

		}
	}
}
