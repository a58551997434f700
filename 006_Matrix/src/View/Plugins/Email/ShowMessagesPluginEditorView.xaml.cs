/*
 * Code-behind for a view whose XAML is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Email
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ShowMessagesPluginEditorView
	{
		public ShowMessagesPluginEditorView()
		{
			// Builds the XAML-declared controls; they are unusable before this runs.
			InitializeComponent();
		}
	}
}
