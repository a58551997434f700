/*
 * Code-behind for a compiled XAML preview control whose Dispose runs base cleanup and then
 * disposes its view model.
 */
using Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.EditorIControlPreviews.DeviceSettings.BatteryViewerEditorPreview
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BatteryViewerEditorPreview : EditorIControlPreviewBase
    {
        public BatteryViewerEditorPreview()
        {
            this.InitializeComponent();
        }

        public override void Dispose()
        {
            // After base cleanup, the binding context is disposed only if it is a
            // BatteryViewerEditorPreviewViewModel; a null or other context is left alone.
            base.Dispose();

            (this.BindingContext as BatteryViewerEditorPreviewViewModel)?.Dispose();
        }
    }
}
