/*
 * Plain data holder that pairs an ImageSource with an ImageBrand string.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Matrix.View.Controls
{
    public class PrompterItem
    {
        public ImageSource ImageSource { get; set; }

        public string ImageBrand { get; set; }
    }
}
