/*
 * Plain data pair holding a color's display name and its Xamarin.Forms value.
 */
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class ColorItem
    {
        public string ItemColorName { get; set; }
        public Color ItemColorValue { get; set; }
    }
}
