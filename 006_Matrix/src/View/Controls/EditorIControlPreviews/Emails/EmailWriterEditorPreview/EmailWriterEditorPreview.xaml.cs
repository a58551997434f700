/*
 * Compiled-XAML preview control for EmailWriterEditorPreviewViewModel. Its Dispose calls the base
 * teardown first, then disposes the bound view model.
 */
namespace Matrix.View.Controls.EditorIControlPreviews.Emails.EmailWriterEditorPreview
{
    using Matrix.Shared.ViewModels.EditorIControlPreviews.Emails;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailWriterEditorPreview : EditorIControlPreviewBase
    {
        // Public Constructors

        public EmailWriterEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // When the BindingContext is null or of another type, nothing beyond the base teardown
            // is disposed.
            if (this.BindingContext is EmailWriterEditorPreviewViewModel emailWriterEditorPreviewViewModel)
            {
                emailWriterEditorPreviewViewModel.Dispose();
                emailWriterEditorPreviewViewModel = null;
            }
        }
    }
}
