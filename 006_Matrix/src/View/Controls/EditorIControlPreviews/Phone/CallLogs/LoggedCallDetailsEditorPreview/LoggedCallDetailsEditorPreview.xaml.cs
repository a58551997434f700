/*
 * Shows an editor preview of one logged call's details, with its layout and bindings defined in
 * the compiled XAML that InitializeComponent loads. Dispose undoes that wiring. After the base
 * class cleans up, it detaches the bindings on the root and on each named label and frame, then
 * disposes the view model if the binding context is one.
 */
using Matrix.Helpers;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.CallLogs;
using Matrix.View.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Phone.CallLogs.LoggedCallDetailsEditorPreview
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LoggedCallDetailsEditorPreview : EditorIControlPreviewBase
    {
        /// <summary>
        /// InitializeComponent creates the named controls, so they exist before Dispose reaches
        /// them.
        /// </summary>
        public LoggedCallDetailsEditorPreview()
		{
			InitializeComponent();
		}

        public override void Dispose()
        {
            base.Dispose();

            // Removing each property binding stops it from updating the controls once the preview
            // is torn down.
            this.RemoveBinding(BackgroundColorProperty);

            DateLabel.RemoveBinding(Label.TextProperty);
            DateLabel.RemoveBinding(Label.TextColorProperty);
            DateLabel.RemoveBinding(Label.FontFamilyProperty);
            DateLabel.RemoveBinding(Label.FontSizeProperty);

            // Both image frames lose their size bindings, and the contact frame also loses its
            // corner radius binding.
            ContactImageFrame.RemoveBinding(HeightRequestProperty);
            ContactImageFrame.RemoveBinding(WidthRequestProperty);
            ContactImageFrame.RemoveBinding(Frame.CornerRadiusProperty);

            ContactNameLabel.RemoveBinding(Label.TextColorProperty);
            ContactNameLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNameLabel.RemoveBinding(Label.FontSizeProperty);

            ContactNumberLabel.RemoveBinding(Label.TextColorProperty);
            ContactNumberLabel.RemoveBinding(Label.FontFamilyProperty);
            ContactNumberLabel.RemoveBinding(Label.FontSizeProperty);

            TimeLabel.RemoveBinding(Label.TextProperty);
            TimeLabel.RemoveBinding(Label.TextColorProperty);
            TimeLabel.RemoveBinding(Label.FontFamilyProperty);
            TimeLabel.RemoveBinding(Label.FontSizeProperty);

            CallTypeImageFrame.RemoveBinding(HeightRequestProperty);
            CallTypeImageFrame.RemoveBinding(WidthRequestProperty);

            CallTypeAndDurationLabel.RemoveBinding(Label.TextColorProperty);
            CallTypeAndDurationLabel.RemoveBinding(Label.FontFamilyProperty);
            CallTypeAndDurationLabel.RemoveBinding(Label.FontSizeProperty);

            // The pattern match skips disposal when the binding context is null or of any other
            // type.
            if (BindingContext is LoggedCallDetailsEditorPreviewViewModel viewModel)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }
    }
}
