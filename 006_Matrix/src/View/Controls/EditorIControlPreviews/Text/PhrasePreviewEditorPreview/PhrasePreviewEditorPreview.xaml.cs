/*
 * Preview control that shows a phrase in a label from compiled XAML; on Dispose it runs the base
 * cleanup, detaches its bindings and then disposes its view model when the context matches.
 */
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Text.PhrasePreviewEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhrasePreviewEditorPreview : EditorIControlPreviewBase
    {
        public PhrasePreviewEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // The bindings are removed before the view model is disposed, so the background and
            // label no longer follow it.
            this.RemoveBinding(BackgroundColorProperty);

            this.PreviewLabel.RemoveBinding(Label.TextColorProperty);
            this.PreviewLabel.RemoveBinding(Label.FontSizeProperty);
            this.PreviewLabel.RemoveBinding(Label.FontFamilyProperty);

            if (this.BindingContext is Shared.ViewModels.EditorIControlPreviews.Text.PhrasePreviewEditorPreviewViewModel previewViewModel)
            {
                previewViewModel.Dispose();
                previewViewModel = null;
            }
        }
    }
}
