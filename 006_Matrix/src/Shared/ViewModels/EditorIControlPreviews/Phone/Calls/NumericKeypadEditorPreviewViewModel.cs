/*
 * A view model that specializes VMPluginContent for NumericKeypadConfiguration, adding only an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Phone.Calls.NumericKeypad;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Phone.Calls
{
    public class NumericKeypadEditorPreviewViewModel : VMPluginContent<NumericKeypadConfiguration>
    {
        public override void Dispose() { }

        public NumericKeypadEditorPreviewViewModel() : base() { }
    }
}
