/*
 * Code-behind for a compiled-XAML editor preview. On disposal it runs the base cleanup, detaches
 * the bindings for its own background and for PreviewLabel's text colour, font size and font
 * family, then disposes its view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.Internet;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Internet.FavoriteWebsitePreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoriteWebsitePreviewEditorPreview : EditorIControlPreviewBase
    {
        public FavoriteWebsitePreviewEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            RemoveBinding(Label.BackgroundColorProperty);

            PreviewLabel.RemoveBinding(Label.TextColorProperty);
            PreviewLabel.RemoveBinding(Label.FontSizeProperty);
            PreviewLabel.RemoveBinding(Label.FontFamilyProperty);

            // The as cast yields null when the binding context is unset or of another type, so
            // disposal only happens for a FavoriteWebsitePreviewEditorPreviewViewModel.
            FavoriteWebsitePreviewEditorPreviewViewModel FavoriteWebsitePreviewEditorPreviewViewModel = BindingContext as FavoriteWebsitePreviewEditorPreviewViewModel;
            if (FavoriteWebsitePreviewEditorPreviewViewModel != null) { FavoriteWebsitePreviewEditorPreviewViewModel.Dispose(); FavoriteWebsitePreviewEditorPreviewViewModel = null; }
        }
    }
}
