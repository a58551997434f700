/*
 * A view model that specializes VMPluginContent for CurrentPhoneCallInfoConfiguration, adding
 * nothing but an empty Dispose override and a parameterless base constructor call.
 */
using Matrix.View.Controls.IControls.Phone.Calls.CurrentPhoneCallInfo;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls
{
    public class CurrentPhoneCallInfoEditorPreviewViewModel : VMPluginContent<CurrentPhoneCallInfoConfiguration>
    {
        public override void Dispose() { }

        public CurrentPhoneCallInfoEditorPreviewViewModel() : base() { }
    }
}
