/*
 * A view model that specializes VMPluginContent for DBrowserConf and adds only an empty Dispose
 * and a constructor.
 */
using Matrix.View.Controls.IControls.Internet.DBrowser;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Internet
{
    public class DBrowserEditorPreviewViewModel : VMPluginContent<DBrowserConf>
    {
        public override void Dispose() { }

        public DBrowserEditorPreviewViewModel() : base() { }
    }
}
