using Matrix.View.Controls.IControls.DPrediction.PhrasePreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Text
{
    /// <summary>
    /// Preview model for the phrase preview, with no editor commands of its own.
    /// </summary>
    public class PhrasePreviewEditorPreviewViewModel : VMPluginContent<PhrasePreviewConfiguration>
    {
        public override void Dispose() { }

        public PhrasePreviewEditorPreviewViewModel() : base() { }
    }
}
