/*
 * A view model that specializes VMPluginContent for LoggedCallPreviewConfiguration, adding nothing
 * but an empty Dispose override and a parameterless base constructor call.
 */
using Matrix.View.Controls.IControls.Phone.CallLogs.LoggedCallPreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.CallLogs
{
    public class LoggedCallPreviewEditorPreviewViewModel : VMPluginContent<LoggedCallPreviewConfiguration>
    {
        public override void Dispose() { }

        public LoggedCallPreviewEditorPreviewViewModel() : base() { }
    }
}
