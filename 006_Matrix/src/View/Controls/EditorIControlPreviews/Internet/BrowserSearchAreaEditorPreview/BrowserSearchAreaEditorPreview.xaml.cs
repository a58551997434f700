/*
 * Xamarin.Forms preview of a browser search area for the editor, with its layout built from
 * compiled XAML in the constructor. Dispose first runs the base class cleanup, then detaches this
 * view's bindings and disposes the view model held in BindingContext.
 */
using Matrix.Resources;
using Matrix.Shared.Interfaces;
using Matrix.Shared.ViewModels.EditorIControlPreviews.Internet;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Internet.BrowserSearchAreaEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BrowserSearchAreaEditorPreview : EditorIControlPreviewBase
    {
        public BrowserSearchAreaEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // Detaches the background and the label's text, colour, font family and size bindings,
            // so the preview no longer follows the view model being disposed below.
            RemoveBinding(BackgroundColorProperty);
            TextPreviewLabel.RemoveBinding(Label.TextProperty);
            TextPreviewLabel.RemoveBinding(Label.TextColorProperty);
            TextPreviewLabel.RemoveBinding(Label.FontFamilyProperty);
            TextPreviewLabel.RemoveBinding(Label.FontSizeProperty);

            // The as-cast gives null when BindingContext is unset or of another type, and then no
            // view model is disposed.
            BrowserSearchAreaEditorPreviewViewModel viewModel = BindingContext as BrowserSearchAreaEditorPreviewViewModel;
            if (viewModel != null)
            {
                viewModel.Dispose();
                viewModel = null;
            }
        }
    }
}
