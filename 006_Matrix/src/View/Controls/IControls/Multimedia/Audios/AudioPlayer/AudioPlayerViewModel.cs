/*
 * Audio player view model built on the shared media player base. Init takes the player service's
 * single AudiosHelper, creating it on first use, and Dispose calls base.Dispose before clearing
 * the helper's audio player. Plugin messages map onto play, pause, stop, volume and mute commands.
 * When a file is selected or progress moves, the duration text and a progress fraction come from
 * Windows StorageFile music properties or from CrossFileInfo music properties, whichever kind the
 * selected file is.
 */
using System;
using Matrix.Shared.ViewModels;
using System.Linq.Expressions;
using Matrix.Shared.Models;
using Xamarin.Essentials;
using Windows.Storage.FileProperties;
using Windows.Storage;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Plugins;
using Xamarin.Forms;
using Windows.Media.Playback;
using Matrix.Shared.Utility;

namespace Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer
{
    public class AudioPlayerViewModel : MediaPlayerViewModelBase<AudioPlayerConfiguration>
    {
        /// <summary>
        /// The query x =&gt; false matches no Content, and NoSetCurrent is true.
        /// </summary>
        public AudioPlayerViewModel() : base(x => false, null, true) { }

        public AudioPlayerViewModel(Expression<Func<Content, bool>> query = null,
        Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent) { }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag of another view model.
        /// </summary>
        public AudioPlayerViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent) { }

        public override void Init()
        {
            // Created only when missing, so every audio player view model shares one helper. It is
            // assigned before base.Init is called.
            if (AppViewModel.App.PlayerService.CurrentAudiosHelper == null)
                AppViewModel.App.PlayerService.CurrentAudiosHelper = new AudiosHelper();
            MultimediaHelper = AppViewModel.App.PlayerService.CurrentAudiosHelper;
            base.Init();
        }

        internal override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();
            // Each plugin message triggers one command, and the message string is ignored.
            MessagingCenter.Subscribe<PluginBase, string>(this, "MusicPlayer_Play", (s, m) => { Play(); }, null);
            MessagingCenter.Subscribe<PluginBase, string>(this, "MusicPlayer_Pause", (s, m) => { Pause(); }, null);
            MessagingCenter.Subscribe<PluginBase, string>(this, "MusicPlayer_Stop", (s, m) => { Stop(); }, null);
            MessagingCenter.Subscribe<PluginBase, string>(this, "MusicPlayer_VolUp", (s, m) => { IncreaseVolume(); }, null);
            MessagingCenter.Subscribe<PluginBase, string>(this, "MusicPlayer_VolDown", (s, m) => { DecreaseVolume(); }, null);
            MessagingCenter.Subscribe<PluginBase, string>(this, "MusicPlayer_Mute", (s, m) => { ManageMute(); }, null);
        }

        internal override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MusicPlayer_Play");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MusicPlayer_Pause");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MusicPlayer_Stop");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MusicPlayer_VolUp");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MusicPlayer_VolDown");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "MusicPlayer_Mute");
        }

        internal override void HookEvents()
        {
            base.HookEvents();
        }

        internal override void UnhookEvents()
        {
            base.UnhookEvents();
        }

        /// <summary>
        /// Because this is async void, the caller continues at the first await, and
        /// base.SetSelectedMediaFileProperties runs only after the music properties arrive. Any
        /// object that is neither file type, null included, clears the display. Exceptions are
        /// swallowed, and the base call still runs.
        /// </summary>
        protected override async void SetSelectedMediaFileProperties(object selectedFile)
        {
            try
            {
                if (selectedFile is StorageFile file)
                {
                    // Matched as a substring of the MIME type, for example "audio/mpeg". A
                    // StorageFile that is not audio leaves MediaDurationDisplay as it was.
                    if (file.ContentType.Contains("audio"))
                    {
                        MusicProperties properties = await file.Properties.GetMusicPropertiesAsync();
                        if (properties != null)
                        {
                            var duration = properties.Duration;
                            var durationString = GetDurationString(duration);
                            MediaDurationDisplay = durationString;
                        }
                    }
                }
                else if (selectedFile is CrossFileInfo fileInfo)
                {
                    if (fileInfo?.Properties is CrossMusicFileProperties audioProperties)
                    {
                        var durationString = GetDurationString(audioProperties.Duration);
                        MediaDurationDisplay = durationString;
                    }
                }
                else
                    MediaDurationDisplay = null;
            }
            catch (Exception)
            {

            }
            base.SetSelectedMediaFileProperties(selectedFile);
        }

        /// <summary>
        /// The progress text updates at once. The percentage needs the track length, which for a
        /// StorageFile is read again from its music properties on every change.
        /// </summary>
        protected override async void OnMediaProgressChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            try
            {
                string progressString = GetDurationString(newValue);
                MediaProgressDisplay = progressString;

                if (SelectedMediaFile is StorageFile file)
                {
                    var totalMilliseconds = newValue.Duration().TotalMilliseconds;
                    if (file.ContentType.Contains("audio"))
                    {
                        MusicProperties properties = await file.Properties.GetMusicPropertiesAsync();
                        if (properties != null)
                        {
                            // Duration() makes both spans non-negative, and the result is a
                            // fraction, not a percentage: 30 s into a 120 s track gives 30000 /
                            // 120000 = 0.25. Because the division is on doubles, a zero length
                            // yields NaN or infinity, not an exception.
                            double progressPercentage =
                            totalMilliseconds / properties.Duration.Duration().TotalMilliseconds;
                            MediaProgressPercentage = progressPercentage;
                        }
                    }
                }
                else if (SelectedMediaFile is CrossFileInfo fileInfo)
                {
                    var totalMilliseconds = newValue.Duration().TotalMilliseconds;
                    if (fileInfo?.Properties is CrossMusicFileProperties properties)
                    {
                        double progressPercentage =
                        totalMilliseconds / properties.Duration.Duration().TotalMilliseconds;
                        MediaProgressPercentage = progressPercentage;
                    }
                }
            }
            catch (Exception)
            {

            }
            // Runs after the awaited lookup, and also when the lookup throws.
            base.OnMediaProgressChanged(oldValue, newValue);
        }

        public override void Dispose()
        {
            base.Dispose();
            // Runs after base.Dispose, through the shared helper that Init stored.
            AppViewModel.App.PlayerService.CurrentAudiosHelper.SetAudioPlayerToNull();
        }
    }
}
