/*
 * Plain data holder for one drawer menu entry: its title, description, normal and selected image,
 * and navigation target.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls
{
    public class DrawerMenuItem
    {
        public object Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public string SelectedItemImage { get; set; }
        public string NavigationTarget { get; set; }
    }
}
