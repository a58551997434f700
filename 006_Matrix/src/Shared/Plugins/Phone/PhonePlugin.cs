/*
 * Phone plugin with no behaviour of its own; its attribute allows multiple instances, each
 * configured by PhoneConfiguration.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins.Phone;
using Matrix.Shared.Services;
using Matrix.Shared.Utility;

namespace Matrix.Shared.Plugins.Phone
{
    [IstanceType(PluginIstanceType.Multiple, "Matrix.Shared.Plugins.Phone.PhoneConfiguration")]
    public class PhonePlugin : PluginBase
    {
        
    }
}
