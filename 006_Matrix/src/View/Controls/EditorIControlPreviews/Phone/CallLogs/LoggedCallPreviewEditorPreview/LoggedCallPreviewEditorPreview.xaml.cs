/*
 * Code-behind for a compiled XAML preview control. Its Dispose runs the base teardown, detaches
 * the bindings on the control and its date, contact and call-time labels, and then disposes the
 * binding context if it is the matching view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.CallLogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Phone.CallLogs.LoggedCallPreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoggedCallPreviewEditorPreview : EditorIControlPreviewBase
    {
        public LoggedCallPreviewEditorPreview()
        {
            // Creates the XAML-declared labels that Dispose later unbinds.
            InitializeComponent();

        }
        public override void Dispose()
        {
            base.Dispose();

            RemoveBinding(VisualElement.BackgroundColorProperty);

            DateLabel.RemoveBinding(Label.TextProperty);
            DateLabel.RemoveBinding(Label.TextColorProperty);
            DateLabel.RemoveBinding(Label.FontFamilyProperty);
            DateLabel.RemoveBinding(Label.FontSizeProperty);

            ContactInfoLabel.RemoveBinding(Label.TextColorProperty);
            ContactInfoLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactInfoLabel.RemoveBinding(Label.FontSizeProperty);

            CallTimeLabel.RemoveBinding(Label.TextProperty);
            CallTimeLabel.RemoveBinding(Label.TextColorProperty);
            CallTimeLabel.RemoveBinding(Label.FontFamilyProperty);
            CallTimeLabel.RemoveBinding(Label.FontSizeProperty);

            // Only a context of this view model type, or a subtype, is disposed; a null or any
            // other context is left untouched.
            if (this.BindingContext is LoggedCallPreviewEditorPreviewViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }
    }
}
