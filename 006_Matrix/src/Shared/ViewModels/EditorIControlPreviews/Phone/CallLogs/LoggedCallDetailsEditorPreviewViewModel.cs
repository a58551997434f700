/*
 * A view model that specializes VMPluginContent for LoggedCallDetailsConfiguration, adding nothing
 * but an empty Dispose override and a parameterless base constructor call.
 */
using Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallDetails;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.CallLogs
{
    public class LoggedCallDetailsEditorPreviewViewModel : VMPluginContent<LoggedCallDetailsConfiguration>
    {
        public override void Dispose() { }

        public LoggedCallDetailsEditorPreviewViewModel() : base() { }
    }
}
