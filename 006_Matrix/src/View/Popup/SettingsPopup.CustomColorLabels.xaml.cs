/*
 * Adds two public Label fields, null until assigned, to the partial SettingsPopup class.
 */
using Matrix.Shared.Interfaces;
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
