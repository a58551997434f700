/*
 * Holds the configuration for the current phone call info control; it adds nothing beyond the
 * ConfigBase defaults.
 */
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo
{
    public class CurrentPhoneCallInfoConfiguration : ConfigBase
    {
        public CurrentPhoneCallInfoConfiguration() : base()
        {
        }
    }
}
