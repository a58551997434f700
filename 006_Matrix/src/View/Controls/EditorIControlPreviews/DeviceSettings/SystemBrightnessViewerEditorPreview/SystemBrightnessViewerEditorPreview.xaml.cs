/*
 * Code-behind for a XAML-compiled brightness editor preview that disposes its own view model along
 * with itself.
 */
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.SystemBrightnessViewerEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemBrightnessViewerEditorPreview : EditorIControlPreviewBase
    {
        public SystemBrightnessViewerEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            // Base cleanup runs first; a missing or differently typed binding context makes the
            // cast null, so nothing more is disposed.
            base.Dispose();

            (BindingContext as SystemBrightnessViewerEditorPreviewViewModel)?.Dispose();
        }
    }
}
