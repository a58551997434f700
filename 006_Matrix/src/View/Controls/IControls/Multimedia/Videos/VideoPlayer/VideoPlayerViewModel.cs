/// <summary>
/// VideoPlayerViewModel.cs
/// This class inherits from MediaPlayerViewModelBase to add the various properties
/// required so we can use MVVM instead of directly calling view methods.
///
/// </summary>

using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;

using System;
using System.Linq;
using System.Linq.Expressions;

using Xamarin.Forms;
using Matrix.Shared.Models;

using Content = Matrix.Shared.Models.Content;
using AppViewModel = Matrix.Shared.ViewModels.AppViewModel;

using Windows.Storage;
using Windows.Storage.FileProperties;

namespace Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer
{
    /// <summary>
    /// The video view model reads a duration and a progress fraction from the selected file and
    /// lets plugins drive playback through messages.
    /// </summary>
    public class VideoPlayerViewModel : MediaPlayerViewModelBase<VideoPlayerConfiguration>
    {
        /// <summary>
        /// The setter returns early on an equal value, so a change notification is raised only on a
        /// real change, and the visibility starts as true.
        /// </summary>
        public bool MediaControlsVisibility
        {
            get => _mediaControlsVisibility;
            set
            {
                var oldValue = _mediaControlsVisibility;
                if (oldValue == value)
                {
                    return;
                }
                _mediaControlsVisibility = value;
                OnPropertyChanged(oldValue);
            }
        }
        private bool _mediaControlsVisibility = true;

        /// <summary>
        /// The query x =&gt; false matches no Content, and NoSetCurrent is true.
        /// </summary>
        public VideoPlayerViewModel() : base(x => false, null, true)
        {
        }

        public VideoPlayerViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {
        }

        /// <summary>
        /// Copies the query, includes and NoSetCurrent flag from an existing view model.
        /// </summary>
        public VideoPlayerViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query,
                                                                             ViewModel.Includes,
                                                                             ViewModel.NoSetCurrent)
        {
        }

        public override void Init()
        {
            // The VideosHelper is created once and kept in PlayerService, so every video player
            // view model shares the same helper instance.
            if (AppViewModel.App.PlayerService.CurrentVideosHelper == null)
            {
                AppViewModel.App.PlayerService.CurrentVideosHelper = new VideosHelper();
            }

            // The helper is assigned before base.Init runs, so it is already in place during base
            // initialization.
            MultimediaHelper = AppViewModel.App.PlayerService.CurrentVideosHelper;

            base.Init();
        }

        internal override void SubscribeToMessaging()
        {
            base.SubscribeToMessaging();

            // Each handler ignores the sender and the payload, and simply calls the matching
            // playback method.
            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_Play", (s, m) =>
            {
                Play();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_Pause", (s, m) =>
            {
                Pause();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_Stop", (s, m) =>
            {
                Stop();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_VolumeUp", (s, m) =>
            {
                IncreaseVolume();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_VolumeDown", (s, m) =>
            {
                DecreaseVolume();
            });

            MessagingCenter.Subscribe<PluginBase, string>(this, "VideoPlayer_Mute", (s, m) =>
            {
                ManageMute();
            });
        }

        internal override void UnsubscribeFromMessaging()
        {
            base.UnsubscribeFromMessaging();

            // Removes the same six message names that SubscribeToMessaging registered.
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_Play");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_Pause");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_Stop");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_VolumeUp");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_VolumeDown");
            MessagingCenter.Unsubscribe<PluginBase, string>(this, "VideoPlayer_Mute");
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
        /// This is async void, so the base call at the end runs only after the awaited property
        /// read finishes and the caller does not wait for it. A StorageFile whose content type does
        /// not contain "video" returns early, and in that case the base method is not called at
        /// all.
        /// </summary>
        protected override async void SetSelectedMediaFileProperties(object selectedFile)
        {
            try
            {
                if (selectedFile is StorageFile)
                {
                    var sf1 = (selectedFile as StorageFile);
                    if (sf1 != null)
                    {
                        // This is a substring test, so a content type such as "video/mp4" passes.
                        if (!sf1.ContentType.Contains("video"))
                        {
                            return;
                        }
                        var VidProp = await sf1.Properties.GetVideoPropertiesAsync();
                        if (VidProp != null)
                        {
                            var duration = VidProp.Duration;

                            var durationString = GetDurationString(duration);
                            MediaDurationDisplay = durationString;
                        }
                    }
                }
                else
                {
                    // For a CrossFileInfo whose Properties are not CrossVideoFileProperties,
                    // MediaDurationDisplay keeps its previous value. The display is cleared to
                    // null only when the object is neither a StorageFile nor a CrossFileInfo.
                    var crossFile = selectedFile as Matrix.Shared.Utility.CrossFileInfo;
                    if (crossFile != null)
                    {
                        var cpr = crossFile?.Properties as CrossVideoFileProperties;
                        if (cpr != null)
                        {
                            var durationString = GetDurationString(cpr.Duration);
                            MediaDurationDisplay = durationString;
                        }
                    }
                    else
                    {
                        MediaDurationDisplay = null;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // Any exception from the branches above is swallowed, and this call still runs
            // afterward.
            base.SetSelectedMediaFileProperties(selectedFile);
        }

        /// <summary>
        /// The percentage is a fraction, not a 0–100 value. For example, a position of 30 s in a
        /// 120 s video gives 30000 / 120000 = 0.25.
        /// </summary>
        protected override async void OnMediaProgressChanged(TimeSpan oldValue, TimeSpan newValue)
        {
            try
            {
                var currentString = GetDurationString(newValue);
                MediaProgressDisplay = currentString;

                // Calculate Percentage
                VideoProperties VidProp = null;
                double totalMilliseconds = 0;

                // For a StorageFile, the video properties are read again on every progress change.
                var currentFile = this.SelectedMediaFile as StorageFile;
                if (currentFile != null)
                {
                    // Duration() takes the absolute value, so a negative position is treated as
                    // positive.
                    totalMilliseconds = newValue.Duration().TotalMilliseconds;
                    if (currentFile.ContentType.Contains("video"))
                    {
                        VidProp = await currentFile.Properties.GetVideoPropertiesAsync();
                        if (VidProp != null)
                        {
                            var duration = VidProp.Duration;
                            // This is double division, so a zero total duration gives infinity, or
                            // NaN when the position is also zero.
                            var currentPercentage = (double)totalMilliseconds / (double)duration.Duration().TotalMilliseconds;
                            MediaProgressPercentage = currentPercentage;
                        }
                    }
                }
                else
                {
                    var currentFile1 = this.SelectedMediaFile as CrossFileInfo;
                    if (currentFile1 != null)
                    {
                        var cpr = currentFile1.Properties as CrossVideoFileProperties;
                        if (cpr != null)
                        {
                            totalMilliseconds = newValue.Duration().TotalMilliseconds;

                            var durarion = cpr.Duration;

                            var currentPercentage = (double)totalMilliseconds / (double)durarion.Duration().TotalMilliseconds;
                            MediaProgressPercentage = currentPercentage;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // Runs after the awaits above, even when an exception was swallowed.
            base.OnMediaProgressChanged(oldValue, newValue);
        }

        public override void Dispose()
        {
            base.Dispose();

            // The shared VideosHelper stays in PlayerService, and only its reference to the video
            // player is cleared.
            AppViewModel.App.PlayerService.CurrentVideosHelper.SetVideoPlayerToNull();
        }
    }
}
