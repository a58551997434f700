/*
 * A view model that specializes VMPluginContent for PhotoConfiguration and adds only an empty
 * Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Photos.Photo;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Images
{
    public class ImagePreviewEditorPreviewViewModel : VMPluginContent<PhotoConfiguration>
    {
        public override void Dispose() { }

        public ImagePreviewEditorPreviewViewModel() : base() { }
    }
}
