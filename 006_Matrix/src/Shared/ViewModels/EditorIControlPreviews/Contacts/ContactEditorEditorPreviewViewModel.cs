/*
 * A view model that specializes VMPluginContent for ContactEditorConfiguration and adds only an
 * empty Dispose and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Contacts.ContactEditor;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Contacts
{
    public class ContactEditorEditorPreviewViewModel : VMPluginContent<ContactEditorConfiguration>
    {
        public override void Dispose() { }

        public ContactEditorEditorPreviewViewModel() : base() { }
    }
}
