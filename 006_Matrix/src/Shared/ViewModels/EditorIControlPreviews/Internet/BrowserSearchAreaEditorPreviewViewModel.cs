/*
 * A view model that specializes VMPluginContent for BrowserSearchAreaConfiguration, adding only an
 * empty Dispose override and a parameterless constructor.
 */
using Matrix.View.Controls.IControls.Internet.BrowserSearchArea;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Internet
{
    public class BrowserSearchAreaEditorPreviewViewModel : VMPluginContent<BrowserSearchAreaConfiguration>
    {
        public override void Dispose() { }

        public BrowserSearchAreaEditorPreviewViewModel() : base() { }
    }
}
