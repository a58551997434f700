/*
 * Preview control whose layout comes from compiled XAML; when disposed, it runs the base cleanup
 * first and then disposes its bound view model.
 */
using Matrix.Shared.Interfaces;
using Matrix.View.Controls.IControls.DSymbolArea;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.Text.DSymbolAreaEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(DSymbolAreaEditor), typeof(DSymbolAreaConfiguration), typeof(Shared.ViewModels.EditorIControlPreviews.Text.DSymbolAreaEditorPreviewViewModel), 2)]
    public partial class DSymbolAreaEditorPreview : EditorIControlPreviewBase
    {
        public DSymbolAreaEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            base.Dispose();

            // The type pattern fails on null or any other context type, so only a
            // DSymbolAreaEditorPreviewViewModel is disposed here.
            if (this.BindingContext is Shared.ViewModels.EditorIControlPreviews.Text.DSymbolAreaEditorPreviewViewModel previewViewModel)
            {
                previewViewModel.Dispose();
                previewViewModel = null;
            }
        }
    }
}
