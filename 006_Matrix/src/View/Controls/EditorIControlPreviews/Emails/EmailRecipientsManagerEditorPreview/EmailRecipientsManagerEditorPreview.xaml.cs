/*
 * Code-behind for a preview control whose XAML is compiled at build time. The constructor loads
 * that markup, and Dispose runs the base preview's teardown before disposing the
 * EmailRecipientsManagerEditorPreviewViewModel bound to it.
 */
namespace Matrix.View.Controls.EditorIControlPreviews.Emails.EmailRecipientsManagerEditorPreview
{
    using Matrix.Shared.ViewModels.EditorIControlPreviews.Emails;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailRecipientsManagerEditorPreview : EditorIControlPreviewBase
    {
        // Public Constructors

        public EmailRecipientsManagerEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // The pattern match skips a null BindingContext or one of any other type, so only this
            // view model is disposed here.
            if (this.BindingContext is EmailRecipientsManagerEditorPreviewViewModel emailRecipientsManagerEditorPreviewViewModel)
            {
                emailRecipientsManagerEditorPreviewViewModel.Dispose();
                emailRecipientsManagerEditorPreviewViewModel = null;
            }
        }
    }
}
