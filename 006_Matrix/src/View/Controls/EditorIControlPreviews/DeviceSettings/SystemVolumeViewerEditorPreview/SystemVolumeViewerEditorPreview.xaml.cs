/*
 * Code-behind for a XAML-compiled volume editor preview that disposes its bound view model when
 * the preview is disposed.
 */
using Matrix.Shared.ViewModels;
using Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.SystemVolumeViewerEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SystemVolumeViewerEditorPreview : EditorIControlPreviewBase
    {
        public SystemVolumeViewerEditorPreview()
        {
            InitializeComponent();
        }

        public override void Dispose()
        {
            // After base cleanup, only a binding context of the volume view model type is
            // disposed; any other value is skipped.
            base.Dispose();

            (BindingContext as SystemVolumeViewerEditorPreviewViewModel)?.Dispose();
        }
    }
}
