/*
 * Configuration type of the phone plugin; it adds nothing to ConfigBase.
 */
using Matrix.Shared.Models;

namespace Matrix.Shared.Plugins.Phone
{
    public class PhoneConfiguration : ConfigBase
    {
    }
}
