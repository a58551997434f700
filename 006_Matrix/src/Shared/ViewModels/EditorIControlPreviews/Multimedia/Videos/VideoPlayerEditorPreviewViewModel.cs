/*
 * A view model that specializes VMPluginContent for VideoPlayerConfiguration, adding only an empty
 * Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Videos
{
    public class VideoPlayerEditorPreviewViewModel : VMPluginContent<VideoPlayerConfiguration>
    {
        public override void Dispose() { }

        public VideoPlayerEditorPreviewViewModel() : base() { }
    }
}
