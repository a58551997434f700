/*
 * A view model that specializes VMPluginContent for PictureViewerConfiguration, adding only an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Multimedia.Pictures.PictureViewer;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Pictures
{
    public class PictureViewerEditorPreviewViewModel : VMPluginContent<PictureViewerConfiguration>
    {
        public override void Dispose() { }

        public PictureViewerEditorPreviewViewModel() : base() { }
    }
}
