/*
 * Hosts an audio player view whose platform renderer and view model are tied to its lifetime.
 * Setting LastPlatformRendererInstance runs a change handler that calls Init on a renderer only
 * when none was set before and the renderer ids differ. Dispose releases the renderer through
 * CustomDispose, then disposes the binding context if it is an AudioPlayerViewModel. The
 * IPlayerIControl binding context maps straight onto the view's own BindingContext.
 */
using Matrix.Services;
using Matrix.Shared.Interfaces;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.Multimedia.Audios.AudioPlayer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Shared.Models.Description("it-IT", "Visualizza un lettore multimediale per la riproduzione di elementi audio.")]
    [Shared.Models.Description("us-US", "Shows a multimedia player for the audio element playing.")]
    [EditorIControl(null, typeof(AudioPlayerConfiguration), typeof(AudioPlayerViewModel), 2)]
    public partial class AudioPlayer : ContentView, IControl, IDisposable, IPlayerIControl, IRenderedControl, IBackgroundOperation
    {
        IControlPlatformRenderer lastPlatformRendererInstance;
        public IControlPlatformRenderer LastPlatformRendererInstance
        {
            get { return lastPlatformRendererInstance; }
            set
            {
                var oldValue = lastPlatformRendererInstance;
                // Reassigning the same instance is ignored, so the change handler sees only real
                // changes.
                if (oldValue == value)
                    return;
                lastPlatformRendererInstance = value;
                OnLastPlatformRendererInstanceChanged(oldValue, value);
            }
        }


        public string Binder { get; set; }

        public string Binder1 { get; set; }
        public string Binder2 { get; set; }
        public string Binder3 { get; set; }
        public string Binder4 { get; set; }

        public object Value { get; set; }
        public object ControlImage { get; set; }
        public object Context { get; set; }

        object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

        public AudioPlayer()
        {
            InitializeComponent();
            InitAsync();
        }

        void OnLastPlatformRendererInstanceChanged(IControlPlatformRenderer oldValue, IControlPlatformRenderer newValue)
        {
            // Ids are compared with null propagation, so two null renderers, or two renderers with
            // equal RendererId, count as no change.
            if (oldValue?.RendererId == newValue?.RendererId)
                return;

            // Only a first renderer after none is initialised; swapping one renderer for another,
            // or clearing it, calls no Init.
            if (newValue != null && oldValue == null)
            {
                newValue.Init();
            }
        }


        public void Dispose()
        {
            if (LastPlatformRendererInstance != null)
            {
                LastPlatformRendererInstance.CustomDispose();
                // Clearing through the property runs the change handler with a null new value,
                // which never calls Init.
                LastPlatformRendererInstance = null;
            }

            // Only an AudioPlayerViewModel context is disposed; any other binding context is left
            // untouched.
            if (BindingContext is AudioPlayerViewModel value)
            {
                value.Dispose();
                value = null;
            }
        }

        void IControl.Focus()
        {
        }

        public async Task InitAsync()
        {
        }
    }
}
