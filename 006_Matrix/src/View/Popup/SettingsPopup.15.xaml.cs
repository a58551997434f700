using Matrix.Model.Node;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utilities;
using Matrix.ViewModel;
using Matrix.ViewModel.Interface;
using Matrix.ViewModel.ViewModelInterfaces;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPopup : PopupPage, IView
	{
		#region Fields

		public Label customTrackColorLabel;

		public Label customThumbColorLabel;

		#endregion

		#region Constructor

		/// <summary>
		/// Builds the markup first.
		/// </summary>
		public SettingsPopup()
		{
			InitializeComponent();
			// The view model receives this page as its view, so it must be created after
			// InitializeComponent has built the controls it may use.
			BindingContext = new SettingsPopupViewModel(this);
		}

		#endregion
	}
}
