/*
 * A view model that specializes VMPluginContent for PdfReaderConfiguration and adds only an empty
 * Dispose and a constructor.
 */
using Matrix.View.Controls.IControls.DPdfReader.PdfReader;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.PDFs
{
    public class PdfReaderEditorPreviewViewModel : VMPluginContent<PdfReaderConfiguration>
    {
        public override void Dispose() { }

        public PdfReaderEditorPreviewViewModel() : base() { }
    }
}
