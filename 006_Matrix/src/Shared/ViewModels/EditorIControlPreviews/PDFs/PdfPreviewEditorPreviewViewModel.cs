/*
 * A view model that specializes VMPluginContent for PdfPreviewConfiguration and adds only an empty
 * Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.DPdfReader.PdfPreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.PDFs
{
    public class PdfPreviewEditorPreviewViewModel : VMPluginContent<PdfPreviewConfiguration>
    {
        public override void Dispose() { }

        public PdfPreviewEditorPreviewViewModel() : base() { }
    }
}
