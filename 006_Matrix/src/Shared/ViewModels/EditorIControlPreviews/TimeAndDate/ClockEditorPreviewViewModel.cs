/*
 * A view model that specializes VMPluginContent for DClockConf, with only an empty Dispose.
 */
using Matrix.View.Controls.IControls.DClock;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.TimeAndDate
{
    public class ClockEditorPreviewViewModel : VMPluginContent<DClockConf>
    {
        public override void Dispose() { }

        public ClockEditorPreviewViewModel() : base() { }
    }
}
