/*
 * A view model that specializes VMPluginContent for CallContactHintConfiguration, adding only an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Phone.Calls.CallContactHint;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls
{
    public class CallContactHintEditorPreviewViewModel : VMPluginContent<CallContactHintConfiguration>
    {
        public override void Dispose() { }

        public CallContactHintEditorPreviewViewModel() : base() { }
    }
}
