/*
 * Declares a multi-instance plugin tied to ContactsConfiguration by a full type-name string.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.Plugins.Contacts
{
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.Contacts.ContactsConfiguration")]
    public class ContactsPlugin : PluginBase
    {
        public ContactsPlugin()
            : base()
        {

        }
    }
}
