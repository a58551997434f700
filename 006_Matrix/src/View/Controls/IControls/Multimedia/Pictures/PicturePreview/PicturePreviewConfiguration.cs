/*
 * Configuration type for picture preview list items; adds nothing to its base class.
 */
using Matrix.Shared.Models;

namespace Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview
{
    public class PicturePreviewConfiguration : ListItemIControlConfiguration
    {
        public PicturePreviewConfiguration() {

        }
    }
}
