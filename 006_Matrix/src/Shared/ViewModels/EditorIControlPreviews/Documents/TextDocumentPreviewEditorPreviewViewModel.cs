/*
 * A view model that specializes VMPluginContent for TextDocumentPreviewConfiguration, adding only
 * an empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.DDocs.TextDocumentPreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Documents
{
    public class TextDocumentPreviewEditorPreviewViewModel : VMPluginContent<TextDocumentPreviewConfiguration>
    {
        public override void Dispose() { }

        public TextDocumentPreviewEditorPreviewViewModel() : base() { }
    }
}
