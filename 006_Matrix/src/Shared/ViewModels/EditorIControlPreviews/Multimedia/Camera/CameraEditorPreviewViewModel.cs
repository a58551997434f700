/*
 * A view model that specializes VMPluginContent for DCameraConfiguration and adds only an empty
 * Dispose and a constructor.
 */
using Matrix.View.Controls.IControls.DCamera;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Camera
{
    public class CameraEditorPreviewViewModel : VMPluginContent<DCameraConfiguration>
    {
        public override void Dispose() { }

        public CameraEditorPreviewViewModel() : base() { }
    }
}
