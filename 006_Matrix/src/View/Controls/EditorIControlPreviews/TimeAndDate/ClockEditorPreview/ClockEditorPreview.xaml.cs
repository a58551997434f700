/*
 * Preview control for a clock editor, loaded from compiled XAML; disposal runs the base cleanup,
 * detaches the background binding and the label's text color, font size and font family bindings,
 * then disposes the view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.TimeAndDate;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.TimeAndDate.ClockEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClockEditorPreview : EditorIControlPreviewBase
    {
        public ClockEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // These bindings are removed before the view model's Dispose call, so the control and
            // label are detached from it first.
            RemoveBinding(VisualElement.BackgroundColorProperty);

            PreviewLabel.RemoveBinding(Label.TextColorProperty);
            PreviewLabel.RemoveBinding(Label.FontSizeProperty);
            PreviewLabel.RemoveBinding(Label.FontFamilyProperty);

            var bindingContext = BindingContext as ClockEditorPreviewViewModel;

            if (bindingContext != null)
            {
                bindingContext.Dispose();
                bindingContext = null;
            }
        }
    }
}
