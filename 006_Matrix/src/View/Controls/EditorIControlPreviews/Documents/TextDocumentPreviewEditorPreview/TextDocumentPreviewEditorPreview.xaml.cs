/*
 * Code-behind for a XAML text preview control whose disposal detaches its own bindings and its
 * label's bindings before disposing its view model.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Documents;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Documents.TextDocumentPreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextDocumentPreviewEditorPreview : EditorIControlPreviewBase
	{
		public TextDocumentPreviewEditorPreview ()
		{
			InitializeComponent ();
		}

		public override void Dispose()
		{
			base.Dispose();
			// Bindings are removed before the view model is disposed, so the background and label
			// properties no longer follow an object being torn down.
			RemoveBinding(BackgroundColorProperty);
			PreviewLabel.RemoveBinding(Label.TextColorProperty);
			PreviewLabel.RemoveBinding(Label.FontSizeProperty);
			PreviewLabel.RemoveBinding(Label.FontFamilyProperty);

			if (this.BindingContext is TextDocumentPreviewEditorPreviewViewModel vm)
			{
				vm.Dispose();
				vm = null;
			}
		}
    }
}
