/*
 * Specializes the multimedia helper for videos. It registers itself with the player service as the
 * current videos helper when none is set, and keeps one video player bound to its view model. It
 * sets the preview item type, the videos root folder and the accepted extensions. It maps plugin
 * messages to refresh, paging, next/previous and delete. While a player is held, it is listed in
 * the player service's background controls.
 */
using Matrix.Shared.Plugins;
using Matrix.Shared.ViewModels;
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.Multimedia.Videos
{
    public class VideosHelper : MultimediaHelperBase
    {
        private VideoPlayer.VideoPlayer currentVideoPlayer;
        public VideoPlayer.VideoPlayer CurrentVideoPlayer
        {
            get => currentVideoPlayer;
            private set
            {
                // Reassigning the same player does nothing, so the player is never added to the
                // background list twice.
                if (currentVideoPlayer == value)
                    return;
                if (currentVideoPlayer != null)
                    AppViewModel.App.PlayerService.LoadedBackgroundOperationIControls.Remove(currentVideoPlayer);
                currentVideoPlayer = value;
                // Each new player is added to the service's background list; the previous one is
                // removed from it.
                if (value != null)
                    AppViewModel.App.PlayerService.LoadedBackgroundOperationIControls.Add(value);
            }
        }
        public VideoPlayerViewModel CurrentVideoPlayerVM { get; private set; }

        public VideosHelper()
        {
        }
        /// <summary>
        /// EnsureVideoPlayer runs before base.Init, and the root folder is read after base.Init
        /// because that is where FolderManager is assigned. Without a folder manager the root stays
        /// null and later loads fail.
        /// </summary>
        internal override void Init()
        {
            if (AppViewModel.App.PlayerService.CurrentVideosHelper == null)
                AppViewModel.App.PlayerService.CurrentVideosHelper = this;
            EnsureVideoPlayer();

            this.ListItemContentType = "Matrix.View.Controls.IControls.Multimedia.Videos.VideoPreview.VideoPreview";
            base.Init();
            this.MediaFilesRootFolder = FolderManager?.GetVideosMatrixProfilesFolderPath();
            // Only files with these four extensions are listed.
            this.MediaFileTypes = new string[] { ".mp4", ".avi", ".mkv", ".mov" };
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            // Only the paging handlers use the message string, which they pass to
            // NextItems/PreviousItems; the other handlers ignore it.
            MessagingCenter.Subscribe<PluginBase, string>(this, "VideosManagement_RefreshVideos",
              (s, m) => { RefreshMediaFiles(); });

            //next,previous
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextVideos",
                (s, m) => { NextItems(m); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousVideos",
               (s, m) => { PreviousItems(m); });

            // player
            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_Next",
             (s, m) => { SelectNextMedia(); });
            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_Previous",
             (s, m) => { SelectPreviousMedia(); });
            // The delete targets whatever is selected when the message arrives.
            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_DeleteVideo",
           (s, m) => { DeleteMediaFile(this.SelectedMediaFile); });
        }

        /// <summary>
        /// Removes the six video subscriptions added above, plus the base subscription.
        /// </summary>
        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideosManagement_RefreshVideos");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextVideos");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousVideos");

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_Next");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_Previous");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_DeleteVideo");
        }

        /// <summary>
        /// Can be called repeatedly: it creates only the missing player or view model and rebinds
        /// the player when its binding context differs.
        /// </summary>
        public void EnsureVideoPlayer()
        {
            if (CurrentVideoPlayer == null)
                CurrentVideoPlayer = new VideoPlayer.VideoPlayer();
            if (CurrentVideoPlayerVM == null)
                CurrentVideoPlayerVM = new VideoPlayerViewModel();
            if (CurrentVideoPlayer?.BindingContext != CurrentVideoPlayerVM)
                CurrentVideoPlayer.BindingContext = CurrentVideoPlayerVM;
        }

        /// <summary>
        /// Requires a current player, or the first line throws; the player is removed from the
        /// background list through the setter but is not disposed.
        /// </summary>
        public void SetVideoPlayerToNull()
        {
            CurrentVideoPlayer.BindingContext = null;
            CurrentVideoPlayer = null;
            CurrentVideoPlayerVM = null;
        }

        /// <summary>
        /// The player is disposed before it is cleared, and clearing it through the setter also
        /// removes it from the background list.
        /// </summary>
        public override void Dispose()
        {
            CurrentVideoPlayer?.Dispose();
            CurrentVideoPlayer = null;
            base.Dispose();
        }
    }
}
