/*
 * A view model that specializes VMPluginContent for EmailRecipientsManagerConfiguration, adding
 * nothing but an empty Dispose override and a parameterless base constructor call.
 */
using Matrix.View.Controls.IControls.DEmail.EmailRecipientsManager;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Emails
{
    public class EmailRecipientsManagerEditorPreviewViewModel : VMPluginContent<EmailRecipientsManagerConfiguration>
    {
        public override void Dispose() { }

        public EmailRecipientsManagerEditorPreviewViewModel() : base() { }
    }
}
