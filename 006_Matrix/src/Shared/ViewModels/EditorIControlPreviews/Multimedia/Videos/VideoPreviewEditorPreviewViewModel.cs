/*
 * A view model that specializes VMPluginContent for VideoPreviewConfiguration, adding only an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Videos
{
    public class VideoPreviewEditorPreviewViewModel : VMPluginContent<VideoPreviewConfiguration>
    {
        public override void Dispose() { }

        public VideoPreviewEditorPreviewViewModel() : base() { }
    }
}
