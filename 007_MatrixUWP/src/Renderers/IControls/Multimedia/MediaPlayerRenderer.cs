/*
 * Base renderer that links a Windows MediaPlayer to a view model through virtual hooks that
 * subclasses fill in. Subclasses assign CurrentMediaPlayer and then call Init, which runs
 * HookEvents, SubscribeToMessaging and SynchValues in that order. The handlers turn view-model
 * changes into player calls. A new file becomes a MediaSource, playback states map to Play, Pause
 * or Stop, and volume and mute are copied across. Stop goes through CustomDispose, which unhooks
 * everything, disposes and clears the player, and disposes the renderer. After a Stop, Play does
 * nothing until Init has assigned a player again.
 */
using System;
using Windows.Foundation;
using Windows.Media.Core;
using Windows.Media.Effects;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Matrix.Shared.Enums;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.Events;
using Matrix.UWP.Renderers.IControls.Multimedia;
using Matrix.View.Controls.IControls.Multimedia;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer;
using System.Runtime.InteropServices.WindowsRuntime;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using AudioPlayerControl = Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayer;

namespace Matrix.UWP.Renderers.IControls.Multimedia
{
    using View = Xamarin.Forms.View;

    public partial class MediaPlayerRenderer : VisualElementRenderer<View, Panel>, IControlPlatformRenderer
    {         
        #region -- Public Properties --

        /// <summary>
        /// Set to a new GUID string for each instance in the constructor.
        /// </summary>
        public string RendererId { get; set; }
        /// <summary>
        /// The internal setter lets subclasses in this assembly assign the shared player in Init;
        /// CustomDispose sets it back to null.
        /// </summary>
        public MediaPlayer CurrentMediaPlayer { get; internal set; }
        /// <summary>
        /// Reflects only the calls made through Play, Pause and Stop, not changes made directly on
        /// the player.
        /// </summary>
        public bool IsPlaying { get; private set; }

        #endregion

        #region -- Protected Properties --

        /// <summary>
        /// Updated by the SourceChanged handler with the player's current source.
        /// </summary>
        protected object _lastMediaFileSource { get; set; }
        /// <summary>
        /// Written by the subclasses' PositionChanged handlers with the latest playback position.
        /// </summary>
        protected TimeSpan _lastPlaybackProgress { get; set; }

        #endregion

        #region -- Constructors --

        public MediaPlayerRenderer()
        {
            RendererId = Guid.NewGuid().ToString();
        }

        #endregion

        #region -- Public Methods --

        public virtual void Init()
        {

            // Handlers are attached before values are synced, and each step reads the player that
            // the subclass has just assigned.
            HookEvents();
            SubscribeToMessaging();
            SynchValues();

        }

        #endregion

        #region -- Overrided Event Handling Helper Methods --

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            var oldElement = e.OldElement;
            var newElement = e.NewElement;
        }

        public virtual void SubscribeToMessaging()
        {

        }

        public virtual void UnsubscribeFromMessaging()
        {

        }

        #endregion

        #region -- Overrided Event Helper Methods --

        protected virtual void HookEvents()
        {
            // PositionChanged comes from the playback session and SourceChanged from the player
            // itself; if there is no player, nothing is hooked.
            if (CurrentMediaPlayer?.PlaybackSession != null)
            {
                CurrentMediaPlayer.PlaybackSession.PositionChanged += PlaybackSession_PositionChanged;
            }
            if (CurrentMediaPlayer != null)
                CurrentMediaPlayer.SourceChanged += CurrentMediaPlayer_SourceChanged;
        }

        protected virtual void UnhookEvents()
        {
            if (CurrentMediaPlayer?.PlaybackSession != null)
            {
                CurrentMediaPlayer.PlaybackSession.PositionChanged -= PlaybackSession_PositionChanged;
            }
            if (CurrentMediaPlayer != null)
                CurrentMediaPlayer.SourceChanged -= CurrentMediaPlayer_SourceChanged;
        }

        /// <summary>
        /// Returns null by default; the video renderer overrides this to wrap its
        /// MediaPlayerElement.
        /// </summary>
        public virtual View ToView()
        {
            return null;
        }

        #endregion

        #region -- Overrided Helper Methods --

        protected virtual void SynchValues()
        {

        }

        #endregion

        #region -- Event Handling Methods --

        protected void MediaPlayerVM_VolumeChanged(object sender, PropertyValueChangedEventArgs<double> e)
        {
            CurrentMediaPlayer.Volume = e.NewValue;
        }

        protected void MediaPlayerVM_Muted(object sender, VolumeEventArgs e)
        {
            CurrentMediaPlayer.IsMuted = true;
        }

        protected void MediaPlayerVM_Unmuted(object sender, VolumeEventArgs e)
        {
            CurrentMediaPlayer.IsMuted = false;
        }

        protected void MediaPlayerVM_SelectedMediaFileChanged(object sender, PropertyValueChangedEventArgs e)
        {
            // A value that is not a StorageFile becomes null, which SetSource treats as clearing
            // the source.
            var newFile = e.NewValue as StorageFile;

            SetSource(newFile);
        }

        public virtual void SetSource(StorageFile mediaFile)
        {
            if(CurrentMediaPlayer == null)
            {
                return;
            }

            if (mediaFile != null)
            {
                // Each call builds a new MediaSource object from the file, so selecting the same
                // file again assigns a fresh source.
                var mediaSource = MediaSource.CreateFromStorageFile(mediaFile);

                if (CurrentMediaPlayer.Source != mediaSource)
                {
                    CurrentMediaPlayer.Source = mediaSource;
                }
            }
            else
            {
                // A null file removes the player's current source.
                CurrentMediaPlayer.Source = null;
            }
        }

        private void CurrentMediaPlayer_SourceChanged(MediaPlayer sender, object args)
        {
            if (sender != null)
            {
                // Mirrors whatever source the player now holds, including null when the source was
                // cleared.
                _lastMediaFileSource = sender?.Source;
            }
            else
            {
                _lastMediaFileSource = null;
            }
        }

        protected void MediaPlayerVM_CurrentMediaPlaybackStateChanged(object sender, MediaPlaybackStatesEventArgs e)
        {
            // Any state other than these three is ignored.
            switch (e.MediaPlaybackState)
            {
                case MediaPlaybackStates.Play:
                    Play();
                    break;
                case MediaPlaybackStates.Pause:
                    Pause();
                    break;
                case MediaPlaybackStates.Stop:
                    Stop();
                    break;
            }
        }

        public virtual void Play()
        {
            if(CurrentMediaPlayer == null)
            {
                return;
            }

            CurrentMediaPlayer.Play();

            IsPlaying = true;
        }

        public virtual void Pause()
        {
            if(CurrentMediaPlayer == null)
            {
                return;
            }

            CurrentMediaPlayer.Pause();

            IsPlaying = false;
        }

        public virtual void Stop()
        {
            if (CurrentMediaPlayer == null)
            {
                return;
            }

            // Stop does not call a stop method on the player; it runs the full CustomDispose.
            // Because that call is virtual, the audio and video overrides also release their
            // shared App player.
            CustomDispose();

            IsPlaying = false;
        }
        #endregion

        #region -- Event Handling Methods --

        /// <summary>
        /// Does nothing by default; subclasses override it to forward the position to their view
        /// model.
        /// </summary>
        protected virtual void PlaybackSession_PositionChanged(MediaPlaybackSession sender, object args)
        {

        }

        #endregion

        #region -- Private Methods --

        public virtual void CustomDispose()
        {
            // Unhooking happens before the player is disposed because UnhookEvents needs
            // CurrentMediaPlayer to remove its handlers.
            UnsubscribeFromMessaging();
            UnhookEvents();

            if (CurrentMediaPlayer != null)
            {
                CurrentMediaPlayer.Dispose();
                CurrentMediaPlayer = null;
            }

            // After this, the renderer itself has been disposed, not just the player.
            this.Dispose(true);
        }

        public virtual void DisposeOnPlayerClosed()
        {

        }

        #endregion
    }
}
