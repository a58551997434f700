/*
 * A view model that specializes VMPluginContent for AudioPlayerConfiguration, adding only an empty
 * Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Multimedia.Audios
{
    public class AudioPlayerEditorPreviewViewModel : VMPluginContent<AudioPlayerConfiguration>
    {
        public override void Dispose() { }

        public AudioPlayerEditorPreviewViewModel() : base() { }
    }
}
