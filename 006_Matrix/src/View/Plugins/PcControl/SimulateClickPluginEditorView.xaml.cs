/*
 * Code-behind for a popup page whose XAML layout is compiled at build time.
 */
namespace Matrix.View.Plugins.PcControl
{
	using Rg.Plugins.Popup.Pages;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SimulateClickPluginEditorView : PopupPage
	{
		#region Ctors

		public SimulateClickPluginEditorView()
		{
			// Loads the controls declared in XAML; named elements stay null until this runs.
			InitializeComponent();
		}
		#endregion
	}
}
