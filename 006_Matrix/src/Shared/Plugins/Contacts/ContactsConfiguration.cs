/*
 * Declares a configuration type with no settings beyond ConfigBase.
 */
using Matrix.Shared.Models;
namespace Matrix.Shared.Plugins.Contacts
{
    public class ContactsConfiguration : ConfigBase
    {
        public ContactsConfiguration()
        {
        }
    }
}
