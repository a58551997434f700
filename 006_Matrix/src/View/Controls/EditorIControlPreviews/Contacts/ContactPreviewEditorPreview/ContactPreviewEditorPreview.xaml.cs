/*
 * Code-behind for a compiled XAML preview control. The constructor builds its visual tree, and
 * Dispose runs base cleanup, unhooks the control's and the label's bindings, then disposes the
 * view model found in the binding context.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Contacts.ContactPreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPreviewEditorPreview : EditorIControlPreviewBase
    {
        public ContactPreviewEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // These bindings are removed before the binding context is disposed below, so the
            // background and label stop tracking its properties first.
            this.RemoveBinding(VisualElement.BackgroundColorProperty);
            this.PreviewLabel.RemoveBinding(Label.TextColorProperty);
            this.PreviewLabel.RemoveBinding(Label.FontSizeProperty);
            this.PreviewLabel.RemoveBinding(Label.FontFamilyProperty);

            (this.BindingContext as ContactPreviewEditorPreviewViewModel)?.Dispose();
        }
    }
}
