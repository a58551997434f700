/*
 * Editor page that the control's EditorIControl attribute names; its constructor only loads the
 * compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteWebsitePreviewEditorView : ContentPage
	{

		public FavoriteWebsitePreviewEditorView()
		{
			InitializeComponent();
		}
	}
}
