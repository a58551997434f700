/*
 * Empty plugin configuration for the logged call details view, adding nothing to ConfigBase.
 */
namespace Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails
{
    using Matrix.Shared.Plugins;

    public class LoggedCallDetailsConfiguration : ConfigBase
    {
    }
}
