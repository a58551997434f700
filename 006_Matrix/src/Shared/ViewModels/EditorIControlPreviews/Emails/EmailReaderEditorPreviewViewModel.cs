/*
 * A view model that specializes VMPluginContent for EmailReaderConfiguration and adds only an
 * empty Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.DEmail.EmailReader;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Emails
{
    public class EmailReaderEditorPreviewViewModel : VMPluginContent<EmailReaderConfiguration>
    {
        public override void Dispose() { }

        public EmailReaderEditorPreviewViewModel() : base() { }
    }
}
