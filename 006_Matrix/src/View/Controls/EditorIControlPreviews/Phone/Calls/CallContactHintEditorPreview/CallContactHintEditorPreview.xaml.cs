/*
 * Displays an editor preview for a call contact hint: the constructor loads the compiled XAML, and
 * Dispose detaches the background, image frame and label style bindings, then disposes the contact
 * preview view model if it is the binding context.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Phone.Calls.CallContactHintEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallContactHintEditorPreview : EditorIControlPreviewBase
    {
        public CallContactHintEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // Each binding is removed before the view model is disposed, so the control and its
            // named children are detached from it first.
            this.RemoveBinding(VisualElement.BackgroundColorProperty);
            this.ContactImageFrame.RemoveBinding(VisualElement.HeightRequestProperty);
			this.ContactImageFrame.RemoveBinding(VisualElement.WidthRequestProperty);
			this.ContactImageFrame.RemoveBinding(Frame.CornerRadiusProperty);
			this.ContactNameLabel.RemoveBinding(Label.TextColorProperty);
			this.ContactNameLabel.RemoveBinding(Label.FontFamilyProperty);
			this.ContactNameLabel.RemoveBinding(Label.FontSizeProperty);
			this.ContactNumberLabel.RemoveBinding(Label.TextColorProperty);
			this.ContactNumberLabel.RemoveBinding(Label.FontFamilyProperty);
            this.ContactNumberLabel.RemoveBinding(Label.FontSizeProperty);

            // The as cast gives null when the binding context is unset or of another type, and
            // disposal is then skipped.
            ContactPreviewEditorPreviewViewModel viewModel = this.BindingContext as ContactPreviewEditorPreviewViewModel;
            if (viewModel != null)
            {
                viewModel.Dispose();
                // This clears only the local reference; BindingContext itself is left unchanged.
                viewModel = null;
            }
        }
    }
}
