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
	public partial class SettingsPopup : PopupPage, IView
	{
		#region Fields

		public Label customTrackColorLabel;

		public Label customThumbColorLabel;

		#endregion
	}
}
