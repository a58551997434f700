/*
 * Configuration for a single photo list item. All its settings come from
 * ListItemIControlConfiguration.
 */
namespace Matrix.View.Controls.IControls.Photos.Photo
{
    public class PhotoConfiguration : ListItemIControlConfiguration
    {
        public PhotoConfiguration()
        {
        }
    }
}
