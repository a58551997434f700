/*
 * Contact fields that can be edited; None is 0, the default.
 */
namespace Matrix.View.Controls.IControls.Contacts.ContactEditor
{
    public enum ContactEditorAreaToEdit
    {
        None, 
        Name,
        Email,
        PhoneNumber
    }
}
