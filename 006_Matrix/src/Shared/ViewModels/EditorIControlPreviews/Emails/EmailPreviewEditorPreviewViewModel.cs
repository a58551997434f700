/*
 * A view model that specializes VMPluginContent for EmailPreviewConfiguration and adds only an
 * empty Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.DEmail.EmailPreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Emails
{
    public class EmailPreviewEditorPreviewViewModel : VMPluginContent<EmailPreviewConfiguration>
    {
        public override void Dispose() { }

        public EmailPreviewEditorPreviewViewModel() : base() { }
    }
}
