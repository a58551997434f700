/*
 * Code-behind for a view whose XAML is compiled at build time and only loaded here.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Animations;
using Matrix.Helpers;
using Matrix.View.Controls;
using Matrix.Resources;

namespace Matrix.View.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class IntelligazeStatusPopup
	{
		public IntelligazeStatusPopup ()
		{
			// Builds the controls declared in the XAML, which stay unset until this call runs.
			InitializeComponent ();
		}
	}
}
