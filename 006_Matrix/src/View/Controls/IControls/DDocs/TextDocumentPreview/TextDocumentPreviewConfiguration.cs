/*
 * Holds the configuration for the text document preview. It adds nothing to
 * ListItemIControlConfiguration and only chains its constructor to the base.
 */
using Xamarin.Forms;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.DDocs.TextDocumentPreview;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.DDocs.TextDocumentPreview
{
    public class TextDocumentPreviewConfiguration : ListItemIControlConfiguration
    {
        #region Costruttori
        public TextDocumentPreviewConfiguration() : base()
        {

        }

        #endregion
    }
}
