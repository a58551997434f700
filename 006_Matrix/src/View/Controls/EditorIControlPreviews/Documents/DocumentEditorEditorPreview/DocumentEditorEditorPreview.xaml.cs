/*
 * Code-behind for a XAML preview control whose disposal also disposes its view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Documents;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Documents.DocumentEditorEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentEditorEditorPreview : EditorIControlPreviewBase
	{
		public DocumentEditorEditorPreview ()
		{
			InitializeComponent ();
		}

        public override void Dispose()
        {
            base.Dispose();
            // The pattern check skips disposal when the binding context is null or of another
            // type; setting vm to null afterward only clears the local variable.
            if (this.BindingContext is DocumentEditorEditorPreviewViewModel vm)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
