/*
 * A view model that specializes VMPluginContent for ContactPreviewConfiguration and adds only an
 * empty Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Contacts.ContactPreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts
{
    public class ContactPreviewEditorPreviewViewModel : VMPluginContent<ContactPreviewConfiguration>
    {
        public override void Dispose() { }

        public ContactPreviewEditorPreviewViewModel() : base() { }
    }
}
