/*
 * A view model that specializes VMPluginContent for BatteryViewerConf and adds only an empty
 * Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings
{
    public class BatteryViewerEditorPreviewViewModel : VMPluginContent<BatteryViewerConf>
    {
        public override void Dispose() { }

        public BatteryViewerEditorPreviewViewModel() : base() { }
    }
}
