/*
 * List helper for photo controls. It sets the item content type to the Photo control's full type
 * name. It handles "MorePhotos" messages from any PluginBase by passing the message string to the
 * inherited NextItems.
 */
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility.IControls;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Photos
{
    public class PhotosHelper : IControlHelperBase
    {
        public List<object> pictures { get; set; }

        object _currentPhoto;
        public object CurrentPhoto
        {
            get => _currentPhoto;
            set => _currentPhoto = value;
        }

        public PhotosHelper()
        {
            // The full type name of the Photo control, as a string.
            ListItemContentType = "Matrix.View.Controls.IControls.Photos.Photo.Photo";
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            // The key and type arguments must match the Unsubscribe call below, or the
            // subscription stays active.
            MessagingCenter.Subscribe<PluginBase, string>(this, "MorePhotos", (s, m) =>
            {
                NextItems(m);
            });
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MorePhotos");
        }
    }
}
