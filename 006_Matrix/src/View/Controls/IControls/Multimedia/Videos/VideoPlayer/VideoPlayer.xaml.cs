/*
 * Hosts a video player area that shows a centered placeholder image until a platform renderer is
 * attached, then swaps in that renderer's view. Setting LastPlatformRendererInstance drives the
 * swap through OnLastPlatformRendererInstanceChanged. Dispose releases both the renderer and a
 * VideoPlayerViewModel found in BindingContext.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Multimedia.Videos.VideoPlayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(null, typeof(VideoPlayerConfiguration), typeof(VideoPlayerViewModel), 1)]
    [Description("us-US", "Shows a multimedia player for the video element playing.")]
    [Description("it-IT", "Visualizza un lettore multimediale per la riproduzione di elementi video.")]
    public partial class VideoPlayer : ContentView, IControl, IDisposable, IPlayerIControl, IRenderedControl, IBackgroundOperation
    {
        private IControlPlatformRenderer lastPlatformRendererInstance = default;
        /// <summary>
        /// The setter ignores an identical reference, so the change handler only sees real
        /// replacements, including the reset to null from Dispose.
        /// </summary>
        public IControlPlatformRenderer LastPlatformRendererInstance
        {
            get => lastPlatformRendererInstance;
            set
            {
                var oldValue = lastPlatformRendererInstance;
                if (oldValue == value)
                    return;

                lastPlatformRendererInstance = value;
                OnLastPlatformRendererInstanceChanged(oldValue, value);
            }
        }
        private EmbeddedImage _defaultPlaybackContent = default;
        public EmbeddedImage DefaultPlaybackContent
        {
            get => _defaultPlaybackContent;
            set
            {
                if (_defaultPlaybackContent == value)
                    return;

                _defaultPlaybackContent = value;
                OnPropertyChanged();
            }
        }

        public VideoPlayer()
        {
            InitializeComponent();
            // InitAsync contains no await, so the placeholder is already shown when the
            // constructor returns, even though the task is not awaited.
            InitAsync();
        }

        public void SetPlaybackContentView(Xamarin.Forms.View playbackContent)
        {
            PlaybackContentView.Content = playbackContent; 
        }

        /// <summary>
        /// Puts back the placeholder image that InitAsync built, replacing any renderer view.
        /// </summary>
        public void ResetPlaybackContentView()
        {
            SetPlaybackContentView(DefaultPlaybackContent);
        }

        private void OnLastPlatformRendererInstanceChanged(IControlPlatformRenderer oldValue, IControlPlatformRenderer newValue)
        {
            // Renderers with the same RendererId count as unchanged even when the instances
            // differ. Two nulls also compare equal here.
            if (oldValue?.RendererId == newValue?.RendererId)
                return;

            // Only the first attach, from no renderer to one, initializes and shows a renderer
            // view. Replacing one renderer with another, or clearing it, leaves the current
            // content untouched.
            if (newValue != default && oldValue == default)
            {
                newValue.Init();
                Xamarin.Forms.View playerRendererView = newValue.ToView();
                SetPlaybackContentView(playerRendererView);
            }
        }

        /// <summary>
        /// Forwards to the inherited BindingContext, so IPlayerIControl callers set the same
        /// context that Dispose reads the view model from.
        /// </summary>
        object IPlayerIControl.BindingContext
        {
            get => base.BindingContext;
            set => base.BindingContext = value;
        }
        public void Dispose()
        {
            if (LastPlatformRendererInstance != default)
            {
                LastPlatformRendererInstance.CustomDispose();
                // Assigning null runs the change handler, which does nothing because the new value
                // is null.
                LastPlatformRendererInstance = null;
            }

            if (BindingContext is VideoPlayerViewModel viewModel)
            {
                viewModel.Dispose();
                // This only clears the local pattern variable, so BindingContext still references
                // the disposed view model.
                viewModel = default;
            }
        }

        void IControl.Focus()
        {
        }

        public async Task InitAsync()
        {
            DefaultPlaybackContent = new EmbeddedImage()
            {
                EmbeddedImageSource = "IControlPreviews.Film_LightGray_100x100.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            ResetPlaybackContentView();
        }
    }
}
