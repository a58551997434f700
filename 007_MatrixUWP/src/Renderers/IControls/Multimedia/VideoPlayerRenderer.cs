/*
 * Plays video through one MediaPlayer stored in App.VideoPlayer, shared by every instance of this
 * renderer, and shows it in a MediaPlayerElement. Init makes sure the shared player and the
 * element exist, binds the element to the player, and then runs the base Init to hook events and
 * sync volume. OnElementChanged takes the VideoPlayerViewModel from the control's binding context,
 * loads its selected file only when the player has no source, and registers itself on the control.
 * ToView wraps the element so the shared view tree can show it. CustomDispose runs the base
 * teardown, then clears the shared player and the element so the next Init starts fresh.
 */
using System;
using System.Diagnostics;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Matrix.Shared.Enums;
using Matrix.Shared.Utility.Events;
using Matrix.UWP.Renderers.IControls.Multimedia;
using Matrix.View.Controls.IControls.Multimedia;
using Matrix.View.Controls.IControls.Multimedia.Videos;
using Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using VideoPlayerControl = Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer.VideoPlayer;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer.VideoPlayer), typeof(Matrix.UWP.Renderers.IControls.Multimedia.VideoPlayerRenderer))]
namespace Matrix.UWP.Renderers.IControls.Multimedia
{
    using View = Xamarin.Forms.View;

    public class VideoPlayerRenderer : MediaPlayerRenderer
    {
        #region -- Public Properties --

        /// <summary>
        /// Created in Init and exposed to the shared layer through ToView; it is cleared in
        /// CustomDispose.
        /// </summary>
        public MediaPlayerElement CurrentVideoPlayerElement { get; private set; }

        #endregion

        #region -- Private Properties --

        /// <summary>
        /// Set in OnElementChanged from the binding context. While it is null, the view-model hooks
        /// and the volume sync are skipped.
        /// </summary>
        private VideoPlayerViewModel _currentVideoPlayerVM { get; set; }

        #endregion

        #region -- Constructors --

        public VideoPlayerRenderer()
        {
        }

        #endregion

        #region -- Public Methods --

        // The Init must be completed with appropriate call of base.Init()
        public override void Init()
        {
            // A second video renderer reuses the existing shared player instead of creating
            // another one.
            if (App.VideoPlayer == null)
            {
                App.VideoPlayer = new MediaPlayer();
            }

            if (CurrentMediaPlayer != App.VideoPlayer)
            {
                CurrentMediaPlayer = App.VideoPlayer;
            }

            // The element is created once per renderer and bound again whenever the shared player
            // has changed; it is cleared in CustomDispose so a later Init binds a fresh one.
            if (CurrentVideoPlayerElement == null)
            {
                CurrentVideoPlayerElement = new MediaPlayerElement();
            }

            // Elements are compared by reference, so a repeated Init with the same shared player
            // skips rebinding.
            if (CurrentVideoPlayerElement.MediaPlayer != CurrentMediaPlayer)
            {
                CurrentVideoPlayerElement.SetMediaPlayer(CurrentMediaPlayer);
            }

            // The base call runs last so that its hooks attach to the player and element prepared
            // above.
            base.Init();
        }

        #endregion

        #region -- Overrided Event Handling Helper Methods --

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            View oldElement = e.OldElement;
            if (e.NewElement is VideoPlayerControl _currentMediaPlayerRenderer)
            {
                _currentVideoPlayerVM = _currentMediaPlayerRenderer.BindingContext as VideoPlayerViewModel;

                // If the shared player already has a source, it is kept; otherwise the view
                // model's file is loaded, and a value that is not a StorageFile clears the source.
                if (CurrentMediaPlayer?.Source == null)
                {
                    SetSource(_currentVideoPlayerVM?.SelectedMediaFile as StorageFile);
                }

                // Gives the control a reference back to the renderer that is currently driving it.
                _currentMediaPlayerRenderer.LastPlatformRendererInstance = this;
            }
        }

        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
        }

        #endregion

        #region -- Overrided Event Helper Methods --

        protected override void HookEvents()
        {
            // These handlers are attached only if OnElementChanged set the view model before Init
            // ran.
            if (_currentVideoPlayerVM != null)
            {
                _currentVideoPlayerVM.SelectedMediaFileChanged += MediaPlayerVM_SelectedMediaFileChanged;
                _currentVideoPlayerVM.CurrentMediaPlaybackStateChanged += MediaPlayerVM_CurrentMediaPlaybackStateChanged;
                _currentVideoPlayerVM.VolumeChanged += MediaPlayerVM_VolumeChanged;
                _currentVideoPlayerVM.Muted += MediaPlayerVM_Muted;
                _currentVideoPlayerVM.Unmuted += MediaPlayerVM_Unmuted;
            }

            base.HookEvents();
        }

        protected override void UnhookEvents()
        {
            if (_currentVideoPlayerVM != null)
            {
                _currentVideoPlayerVM.SelectedMediaFileChanged -= MediaPlayerVM_SelectedMediaFileChanged;
                _currentVideoPlayerVM.CurrentMediaPlaybackStateChanged -= MediaPlayerVM_CurrentMediaPlaybackStateChanged;
                _currentVideoPlayerVM.VolumeChanged -= MediaPlayerVM_VolumeChanged;
                _currentVideoPlayerVM.Muted -= MediaPlayerVM_Muted;
                _currentVideoPlayerVM.Unmuted -= MediaPlayerVM_Unmuted;
            }

            base.UnhookEvents();
        }

        #endregion

        #region -- Overrided Helper Methods --

        protected override void SynchValues()
        {
            if (_currentVideoPlayerVM != null)
            {
                // Init assigns CurrentMediaPlayer before base.Init calls this, so the player's
                // volume starts at the view model's value.
                CurrentMediaPlayer.Volume = _currentVideoPlayerVM.Volume;
            }

            base.SynchValues();
        }

        #endregion

        #region -- Event Handling Methods --

        protected override void PlaybackSession_PositionChanged(MediaPlaybackSession sender, object args)
        {
            if (sender is MediaPlaybackSession videoPlaybackSession)
            {
                if (_currentVideoPlayerVM != null)
                {
                    // Keeps the latest position in the base field and sends it through
                    // SetProgressCommand so the view model's progress follows playback.
                    _lastPlaybackProgress = videoPlaybackSession.Position;
                    _currentVideoPlayerVM.SetProgressCommand.Execute(videoPlaybackSession.Position);
                }
            }
        }

        #endregion

        #region -- Overrided Helper Methods --

        public override View ToView()
        {
            View element = null;
            try
            {
                // If Init has not run yet, or CustomDispose has cleared the element, this throws.
                // The exception is caught and logged, and the method returns null instead of a
                // view.
                element = CurrentVideoPlayerElement.ToView();
            }
            catch (Exception e)
            {
                element = null;
                Debug.WriteLine("Exception catched in VideoPlayerRenderer.ToView() : " + e);                
            }
            return element;
        }

        #endregion

        #region -- Private Methods --

        public override void CustomDispose()
        {
            // The base teardown unhooks events and disposes CurrentMediaPlayer before the shared
            // reference is cleared here.
            base.CustomDispose();

            if (App.VideoPlayer != null)
            {
                App.VideoPlayer.Dispose();
                App.VideoPlayer = null;
            }

            // By this point App.VideoPlayer is null on every path, so the element is always
            // dropped, and the next Init creates a new one.
            if (App.VideoPlayer == null)
            {
                CurrentVideoPlayerElement = null;
            }
        }

        #endregion
    }
}
