/*
 * Plays audio through one MediaPlayer stored in App.AudioPlayer, which every instance of this
 * renderer shares. Init creates that player if it is missing, makes it CurrentMediaPlayer, and
 * then runs the base Init. The base Init hooks events, subscribes to messaging and syncs values,
 * in that order. OnElementChanged takes the AudioPlayerViewModel from the control's binding
 * context and loads its selected file only if the player has no source yet. Events from the view
 * model drive the player's source, play state, volume and mute through the base handlers, and the
 * playback position flows back to the view model. CustomDispose tears down the base state and
 * clears the shared player.
 */
using Windows.Foundation;
using Windows.Media.Playback;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Matrix.Shared.Utility;
using Matrix.UWP.Renderers.IControls.Multimedia;
using Matrix.View.Controls.IControls.Multimedia;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.UWP;
using AudioPlayerControl = Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayer;

[assembly: Xamarin.Forms.Platform.UWP.ExportRenderer(typeof(Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer.AudioPlayer), typeof(Matrix.UWP.Renderers.IControls.Multimedia.AudioPlayerRenderer))]
namespace Matrix.UWP.Renderers.IControls.Multimedia
{
    using View = Xamarin.Forms.View;

    public class AudioPlayerRenderer : MediaPlayerRenderer
    {
        #region -- Private Properties --

        /// <summary>
        /// Set in OnElementChanged from the control's binding context. It is null when that context
        /// is not an AudioPlayerViewModel, and then the view-model hooks and the volume sync are
        /// skipped.
        /// </summary>
        private AudioPlayerViewModel _currentAudioPlayerVM { get; set; }

        #endregion

        #region -- Constructors --

        public AudioPlayerRenderer()
        {
        }

        #endregion

        #region -- Public Methods --

        // The Init must be completed with appropriate call of base.Init()
        public override void Init()
        {
            // A second renderer reuses the existing player instead of creating another one.
            if (App.AudioPlayer == null)
            {
                App.AudioPlayer = new MediaPlayer();
            }

            if (CurrentMediaPlayer != App.AudioPlayer)
            {
                CurrentMediaPlayer = App.AudioPlayer;
            }

            // The base call comes last so that its HookEvents attaches the position and source
            // handlers to the player just assigned.
            base.Init();
        }

        #endregion

        #region -- Overrided Event Handling Helper Methods --

        protected override void OnElementChanged(ElementChangedEventArgs<View> e)
        {
            base.OnElementChanged(e);

            View oldElement = e.OldElement;
            if (e.NewElement is AudioPlayerControl _currentAudioPlayerRenderer)
            {
                _currentAudioPlayerVM = _currentAudioPlayerRenderer.BindingContext as AudioPlayerViewModel;

                // If the shared player already has a source, it keeps it, and playback is not
                // restarted from the view model's file. Anything other than a StorageFile is
                // passed as null, which clears the source.
                if (CurrentMediaPlayer?.Source == null)
                {
                    SetSource(_currentAudioPlayerVM?.SelectedMediaFile as StorageFile);
                }

                // Gives the control a reference back to the renderer that is currently driving it.
                _currentAudioPlayerRenderer.LastPlatformRendererInstance = this;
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
            // These handlers are attached only if OnElementChanged has already set the view model;
            // if Init runs first, only the player's own events get hooked.
            if (_currentAudioPlayerVM != null)
            {
                _currentAudioPlayerVM.SelectedMediaFileChanged += MediaPlayerVM_SelectedMediaFileChanged;
                _currentAudioPlayerVM.CurrentMediaPlaybackStateChanged += MediaPlayerVM_CurrentMediaPlaybackStateChanged;
                _currentAudioPlayerVM.VolumeChanged += MediaPlayerVM_VolumeChanged;
                _currentAudioPlayerVM.Muted += MediaPlayerVM_Muted;
                _currentAudioPlayerVM.Unmuted += MediaPlayerVM_Unmuted;
            }

            base.HookEvents();
        }

        protected override void UnhookEvents()
        {
            if (_currentAudioPlayerVM != null)
            {
                _currentAudioPlayerVM.SelectedMediaFileChanged -= MediaPlayerVM_SelectedMediaFileChanged;
                _currentAudioPlayerVM.CurrentMediaPlaybackStateChanged -= MediaPlayerVM_CurrentMediaPlaybackStateChanged;
                _currentAudioPlayerVM.VolumeChanged -= MediaPlayerVM_VolumeChanged;
                _currentAudioPlayerVM.Muted -= MediaPlayerVM_Muted;
                _currentAudioPlayerVM.Unmuted -= MediaPlayerVM_Unmuted;
            }

            base.UnhookEvents();
        }

        #endregion

        #region -- Overrided Helper Methods --

        protected override void SynchValues()
        {
            if (_currentAudioPlayerVM != null)
            {
                // Init assigns CurrentMediaPlayer before base.Init calls this, so the player's
                // volume starts at the view model's value.
                CurrentMediaPlayer.Volume = _currentAudioPlayerVM.Volume;
            }

            base.SynchValues();
        }

        #endregion

        #region -- Event Handling Methods --

        protected override void PlaybackSession_PositionChanged(MediaPlaybackSession sender, object args)
        {
            if (sender is MediaPlaybackSession audioPlaybackSession)
            {
                if (_currentAudioPlayerVM != null)
                {
                    // Stores the latest position in the base field and pushes it through
                    // SetProgressCommand, so progress shown by the view model follows playback.
                    _lastPlaybackProgress = audioPlaybackSession.Position;
                    _currentAudioPlayerVM.SetProgressCommand.Execute(audioPlaybackSession.Position);
                }
            }
        }

        #endregion

        #region -- Private Methods --

        public override void CustomDispose()
        {
            base.CustomDispose();

            // Clearing App.AudioPlayer makes the next Init of any audio renderer create a new
            // shared player.
            if (App.AudioPlayer != null)
            {
                App.AudioPlayer.Dispose();
                App.AudioPlayer = null;
            }
        }

        #endregion
    }
}
