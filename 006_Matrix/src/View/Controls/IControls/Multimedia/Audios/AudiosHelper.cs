/*
 * Holds a single audio player control and its view model for the audio list, and keeps the app's
 * player service aware of which player is live. Init registers this helper as the service's
 * current audios helper if none is set yet, creates and binds the player, then after base
 * initialisation sets the music folder and the accepted file extensions. Plugin messages drive
 * refreshing, paging, next/previous selection and deletion of the selected file, and
 * UnsubscribeFromMessaging removes exactly the same six handlers. Every change of player goes
 * through the CurrentAudioPlayer setter, so the service's background-operation list gains the new
 * player and loses the old one.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;

using Newtonsoft.Json;

using System;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Multimedia.Audios
{
    public class AudiosHelper : MultimediaHelperBase
    { 
        /// <summary>
        /// Assign only through CurrentAudioPlayer so that the service's background-operation list
        /// stays in step with this field.
        /// </summary>
        private AudioPlayer.AudioPlayer currentAudioPlayer;

        public AudioPlayer.AudioPlayer CurrentAudioPlayer
        {
            get => currentAudioPlayer;
            private set
            {
                // Reassigning the same instance returns early, which avoids removing and then
                // re-adding the same player.
                if (currentAudioPlayer == value)
                    return;

                // The old player is removed before the field changes, so the list never keeps a
                // player this helper has dropped.
                if (currentAudioPlayer != null)
                    AppViewModel.App.PlayerService.LoadedBackgroundOperationIControls.Remove(currentAudioPlayer);
                currentAudioPlayer = value;

                // Each new non-null player is added to the player service's background operation
                // list; the previous one is removed from it.
                if (value != null)
                    AppViewModel.App.PlayerService.LoadedBackgroundOperationIControls.Add(value);
            }
        }

        /// <summary>
        /// Bound to CurrentAudioPlayer by EnsureAudioPlayer, and cleared together with the player
        /// in SetAudioPlayerToNull.
        /// </summary>
        public AudioPlayerViewModel CurrentAudioPlayerVM { get; private set; }

        public AudiosHelper() {

        }

        internal override void Init() {
            // Only the first helper to initialise registers itself; later instances leave the
            // existing registration in place.
            if (AppViewModel.App.PlayerService.CurrentAudiosHelper == null)
                AppViewModel.App.PlayerService.CurrentAudiosHelper = this;

            EnsureAudioPlayer();
            ListItemContentType = "Matrix.View.Controls.IControls.Multimedia.Audios.AudioPreview.AudioPreview";
            base.Init();
            // With no FolderManager, the null-conditional call leaves MediaFilesRootFolder null.
            MediaFilesRootFolder = FolderManager?.GetMusicMatrixProfilesFolderPath();
            MediaFileTypes = new string[] { ".mp3", ".wav", ".m4a", ".aac", ".flac" };
        }


        public override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            // Each handler ignores the sender; only the paging handlers pass the string payload
            // on.
            MessagingCenter.Subscribe<PluginBase, string>(this, "AudioTracksManagement_RefreshAudioTracks",
                (s, m) => RefreshMediaFiles()
            );

            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowNextTracks",
                (s, m) => NextItems(m)
            );

            MessagingCenter.Subscribe<PluginBase, string>(this, "ShowPreviousTracks",
                    (s, m) => PreviousItems(m)
            );

            MessagingCenter.Subscribe<PluginBase, string>(this, "MediaPlayer_Next", (s, m) => {
                SelectNextMedia();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "MediaPlayer_Previous", (s, m) => {
                SelectPreviousMedia();
            });

            // The message payload is ignored; whatever file is selected at that moment is deleted.
            MessagingCenter.Subscribe<PluginBase, string>(this, "MusicPlayer_DeleteAudioTrack", (s, m) => {
                DeleteMediaFile(SelectedMediaFile);
            });
        }

        public override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();

            MessagingCenter.Unsubscribe<PluginBase, string>(this, "AudioTracksManagement_RefreshAudioTracks");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowNextTracks");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "ShowPreviousTracks");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MediaPlayer_Next");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MediaPlayer_Previous");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MusicPlayer_DeleteAudioTrack");
        }

        /// <summary>
        /// Safe to call repeatedly: it creates at most one player and one view model, and it
        /// rebinds the player only when its binding context has been changed.
        /// </summary>
        public void EnsureAudioPlayer() {
            if (CurrentAudioPlayer == null)
            {
                CurrentAudioPlayer = new AudioPlayer.AudioPlayer();
            }

            if (CurrentAudioPlayerVM == null)
            {
                CurrentAudioPlayerVM = new AudioPlayerViewModel();
            }

            if (CurrentAudioPlayer?.BindingContext != CurrentAudioPlayerVM)
            {
                CurrentAudioPlayer.BindingContext = CurrentAudioPlayerVM;
            }
        }

        /// <summary>
        /// Expects CurrentAudioPlayer to be non-null, because the first statement dereferences it;
        /// clearing the binding first means the dropped player no longer refers to the view model.
        /// </summary>
        public void SetAudioPlayerToNull() {
            CurrentAudioPlayer.BindingContext = null;
            CurrentAudioPlayer = null;
            CurrentAudioPlayerVM = null;
        }


        public override void Dispose() {
            // The player is disposed and then cleared through the setter, which also removes it
            // from the service's background-operation list.
            CurrentAudioPlayer?.Dispose();
            CurrentAudioPlayer = null;

            base.Dispose();
        }
    }
}
