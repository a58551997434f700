/*
 * Sets up the pictures list and routes plugin messages to it. Init registers the first instance as
 * the app-wide pictures helper and sets the list item content type before the base initialization.
 * After that it sets the root folder and the accepted file extensions. The messaging handlers turn
 * plugin messages into refresh, paging, selection and delete operations on the base helper, and
 * UnsubscribeFromMessaging removes the same six subscriptions.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;

using System;
using System.Linq.Expressions;

using Xamarin.Forms;
using AppViewModel = Matrix.Shared.ViewModels.AppViewModel;

using Windows.Storage.Search;
using Windows.Storage;

using Windows.Storage.FileProperties;

using Matrix.Shared.Utility;


namespace Matrix.View.Controls.IControls.Multimedia.Pictures
{
    public class PicturesHelper : MultimediaHelperBase
    {
        public PicturesHelper()
        {
        }

        internal override void Init()
        {
            // Only the first instance registers itself, so any later instance leaves the existing
            // PlayerService reference in place.
            if (AppViewModel.App.PlayerService.CurrentPicturesHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentPicturesHelper = this;
            }

            ListItemContentType = "Matrix.View.Controls.IControls.Multimedia.Pictures.PicturePreview.PicturePreview";

            base.Init();

            // Some things to do directly after initializing the base values in base.Init
            MediaFilesRootFolder = FolderManager?.GetPicturesMatrixProfilesFolderPath();
            
            // Extensions are lowercase and include the leading dot.
            MediaFileTypes = new string[] { ".jpg", ".jpeg", ".png", ".svg" };
        }

        #region Messaging

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            // The refresh handler ignores the message payload, while the two paging handlers below
            // pass it on to NextItems and PreviousItems.
            MessagingCenter.Subscribe<PluginBase, string>(this, "RefreshPictures", (s, m) =>
            {
                base.RefreshMediaFiles();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextPictures", (s, m) =>
            {
                base.NextItems(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousPictures", (s, m) =>
            {
                base.PreviousItems(m);
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "PictureViewer_Next", (s, m) =>
            {
                SelectNextMedia();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "PictureViewer_Previous", (s, m) =>
            {
                SelectPreviousMedia();
            });

            // Deletes whichever file is selected when the message arrives, and ignores the
            // payload.
            MessagingCenter.Subscribe<PluginBase, string>(this, "PictureViewer_DeletePicture", (s, m) =>
            {
                DeleteMediaFile(SelectedMediaFile);
            });
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();

            // The names here must match the ones passed to Subscribe, or the lambdas stay
            // registered for this instance.
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "RefreshPictures");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextPictures");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousPictures");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PictureViewer_Next");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PictureViewer_Previous");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "PictureViewer_DeletePicture");
        }
        #endregion

        /// <summary>
        /// Forwards straight to the base and adds nothing.
        /// </summary>
        internal override void OnMediaFilesLoadEnd(bool loaded)
        {
            base.OnMediaFilesLoadEnd(loaded);
        }
    }
}
