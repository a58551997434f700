/*
 * Configuration type for the photo slideshow. It adds nothing to ConfigBase.
 */
using Matrix.Shared.Plugins;

namespace Matrix.View.Controls.IControls.PhotoSlide
{
    public class PhotoSlideConf : ConfigBase
    {
        public PhotoSlideConf()
        {
        }
    }
}
