/*
 * A view model that specializes VMPluginContent for SystemVolumeViewerConf, adding nothing but an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.DeviceSettings
{
    public class SystemVolumeViewerEditorPreviewViewModel : VMPluginContent<SystemVolumeViewerConf>
    {
        public override void Dispose() { }

        public SystemVolumeViewerEditorPreviewViewModel() : base() { }
    }
}
