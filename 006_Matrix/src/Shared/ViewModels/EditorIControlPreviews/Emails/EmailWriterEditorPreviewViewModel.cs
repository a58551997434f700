/*
 * A view model that specializes VMPluginContent for EmailWriterConfiguration and adds only an
 * empty Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.DEmail.EmailWriter;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Emails
{
    public class EmailWriterEditorPreviewViewModel : VMPluginContent<EmailWriterConfiguration>
    {
        public override void Dispose() { }

        public EmailWriterEditorPreviewViewModel() : base() { }
    }
}
