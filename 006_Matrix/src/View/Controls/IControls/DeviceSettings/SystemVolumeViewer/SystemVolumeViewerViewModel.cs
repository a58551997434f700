/*
 * Keeps a volume label and a speaker icon resource name in step with the system volume reported by
 * ConsoleLinker.Instance. Init subscribes to the volume-changed event and then queries the current
 * volume once, so the display is filled before any change arrives; Dispose unsubscribes. Both
 * paths run on the main thread. A value of -1 maps to the mute icon with an empty label, and any
 * other value maps to the medium speaker icon and a percentage label. Setters notify only when the
 * value actually changes.
 */
using Matrix.Helpers;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Linq.Expressions;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer
{
    class SystemVolumeViewerViewModel : VMPluginContent<SystemVolumeViewerConf>
    {
        string _systemVolumePercentage;

        public string SystemVolumePercentage
        {
            get { return _systemVolumePercentage; }
            set
            {
                var oldVal = _systemVolumePercentage;
                // Equal values return early, so no notification is raised.
                if (oldVal == value) return;
                _systemVolumePercentage = value;
                OnPropertyChanged(oldVal);
            }
        }

        string _volumeEmbeddedImage;

        public string VolumeEmbeddedImage
        {
            get { return _volumeEmbeddedImage; }
            set
            {
                var oldVal = _volumeEmbeddedImage;
                if (oldVal == value) return;
                _volumeEmbeddedImage = value;
                OnPropertyChanged(oldVal);
            }
        }

        /// <summary>
        /// Resolved from Application.Current.Resources on every read, yielding null if the entry is
        /// not a TranslateConverter.
        /// </summary>
        TranslateConverter _converter => Application.Current.Resources["TranslateConverter"] as TranslateConverter;

        public SystemVolumeViewerViewModel() : base(x => false, null, true)
        {
            
        }

        public SystemVolumeViewerViewModel(Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {

        }

        public SystemVolumeViewerViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {

        }

        public override void Init()
        {
            base.Init();

            // The subscription is removed in Dispose, so the shared ConsoleLinker instance stops
            // calling into this view model.
            ConsoleLinker.Instance.SystemSoundVolumePercentageChanged += Instance_SystemSoundVolumePercentageChanged;

            SetSystemVolumePercentageInMainThread();
        }

        private void SetSystemVolumePercentageInMainThread()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The result is an int percentage, where -1 selects the mute image and an empty
                // label.
                var volumePercentage = await ConsoleLinker.Instance.GetCurrentVolumePercentage();
                if (volumePercentage == -1)
                {
                    VolumeEmbeddedImage = "IControlPreviews.Speaker_mute.png";
                    SystemVolumePercentage = "";
                }
                else
                {
                    VolumeEmbeddedImage = "IControlPreviews.Speaker_medium.png";
                    // For example, 75 sets the Speaker_medium image and the label "75%".
                    SystemVolumePercentage = (volumePercentage).ToString() + "%";
                }
            });
        }

        private void Instance_SystemSoundVolumePercentageChanged(object sender, object e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The event argument is cast directly to int, so the event must deliver a boxed
                // int or the cast throws.
                var volumePercentage = (int)e;
                if (volumePercentage == -1)
                {
                    VolumeEmbeddedImage = "IControlPreviews.Speaker_mute.png";
                    SystemVolumePercentage = "";
                }
                else
                {
                    VolumeEmbeddedImage = "IControlPreviews.Speaker_medium.png";
                    SystemVolumePercentage = (volumePercentage).ToString() + "%";
                }
            });
        }
        public override void Dispose()
        {
            // Unsubscribing before base.Dispose keeps the long-lived ConsoleLinker instance from
            // raising events into a disposed view model.
            ConsoleLinker.Instance.SystemSoundVolumePercentageChanged -= Instance_SystemSoundVolumePercentageChanged;

            base.Dispose();
        }

    }

}
