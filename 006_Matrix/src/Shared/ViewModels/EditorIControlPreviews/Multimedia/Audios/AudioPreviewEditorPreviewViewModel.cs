/*
 * A view model that specializes VMPluginContent for VideoPreviewConfiguration, adding only an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Audios
{
    public class AudioPreviewEditorPreviewViewModel : VMPluginContent<VideoPreviewConfiguration>
    {
        public override void Dispose() { }
        public AudioPreviewEditorPreviewViewModel() : base() { }
    }
}
