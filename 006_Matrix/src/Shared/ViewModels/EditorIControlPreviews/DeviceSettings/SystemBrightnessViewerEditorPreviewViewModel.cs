/*
 * A view model that specializes VMPluginContent for SystemBrightnessViewerConf, adding nothing but
 * an empty Dispose override and a parameterless base constructor call.
 */
using Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings
{
    public class SystemBrightnessViewerEditorPreviewViewModel : VMPluginContent<SystemBrightnessViewerConf>
    {
        public override void Dispose() { }

        public SystemBrightnessViewerEditorPreviewViewModel() : base() { }
    }
}
