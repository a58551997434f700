/*
 * View model for the photo slideshow, typed on PhotoSlideConf through VMPluginContent.
 */
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;

namespace Matrix.View.Controls.IControls.PhotoSlide
{
    public class PhotoSlideViewModel : VMPluginContent<PhotoSlideConf>
    {
        public PhotoSlideViewModel()
        {
        }
    }
}
