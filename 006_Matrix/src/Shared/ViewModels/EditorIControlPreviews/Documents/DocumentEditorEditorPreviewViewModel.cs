/*
 * A view model that specializes VMPluginContent for DDocsConfiguration and adds only an empty
 * Dispose and a constructor.
 */
using Matrix.View.Controls.IControls.DDocs;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Documents
{
    public class DocumentEditorEditorPreviewViewModel : VMPluginContent<DDocsConfiguration>
    {
        public override void Dispose() { }

        public DocumentEditorEditorPreviewViewModel() : base() { }
    }
}
