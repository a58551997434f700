/*
 * A view model that specializes VMPluginContent for PhotoSlideConf and adds only an empty Dispose
 * and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.PhotoSlide;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Images
{
    public class ImageSlideshowEditorPreviewViewModel : VMPluginContent<PhotoSlideConf>
    {
        public override void Dispose() { }

        public ImageSlideshowEditorPreviewViewModel() : base() { }
    }
}
