/*
 * A view model that specializes VMPluginContent for PicturePreviewConfiguration, adding only an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Pictures
{
    public class PicturePreviewEditorPreviewViewModel : VMPluginContent<PicturePreviewConfiguration>
    {
        public override void Dispose() { }

        public PicturePreviewEditorPreviewViewModel() : base() { }
    }
}
