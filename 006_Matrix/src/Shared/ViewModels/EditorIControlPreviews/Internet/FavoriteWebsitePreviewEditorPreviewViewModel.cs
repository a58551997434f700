/*
 * A view model that specializes VMPluginContent for FavoriteWebsitePreviewConfiguration, adding
 * nothing but an empty Dispose override and a parameterless base constructor call.
 */
using Matrix.View.Controls.IControls.Internet.FavoriteWebsitePreview;
using Matrix.Shared.Plugins;

namespace Matrix.Shared.ViewModels.EditorIControlPreviews.Internet
{
    public class FavoriteWebsitePreviewEditorPreviewViewModel : VMPluginContent<FavoriteWebsitePreviewConfiguration>
    {
        public override void Dispose() { }

        public FavoriteWebsitePreviewEditorPreviewViewModel() : base() { }
    }
}
