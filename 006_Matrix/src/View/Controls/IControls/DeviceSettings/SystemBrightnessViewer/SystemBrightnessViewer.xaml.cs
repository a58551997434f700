/*
 * Exposes the system brightness as text for the brightness control. Init subscribes to the
 * ConsoleLinker singleton's change event. It then posts an asynchronous read of the current
 * percentage to the main thread. Both the read and later change events set the property on the
 * main thread, where bindings are updated. Any exception is caught and discarded, so the last
 * shown value stays. Dispose unsubscribes before base cleanup.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer
{
    internal class SystemBrightnessViewerViewModel : VMPluginContent<SystemBrightnessViewerConf>
    {
        /// <summary>
        /// "100" is shown until the first read completes, and it stays if that read throws.
        /// </summary>
        private string _systemBrightnessPercentage = "100";

        public string SystemBrightnessPercentage { get => _systemBrightnessPercentage; set
            {
                var oldVal = _systemBrightnessPercentage;
                if (oldVal == value)
                    return;
                _systemBrightnessPercentage = value;
                OnPropertyChanged(oldVal, "SystemBrightnessPercentage");
            }
        }



        public SystemBrightnessViewerViewModel() : base(x => false, null, true)
        {

        }

        public SystemBrightnessViewerViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {

        }

        public SystemBrightnessViewerViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {

        }


        public override void Init()
        {
            base.Init();

          

            ConsoleLinker.Instance.SystemBrightnessPercentageChanged += Instance_SystemBrightnessPercentageChanged;
           
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                   var level = await ConsoleLinker.Instance.GetCurrentBrightnessPercentage();
                    this.SystemBrightnessPercentage = level.ToString();
                }
                catch (Exception ex)
                {

                }

            });
            


        }

        private void Instance_SystemBrightnessPercentageChanged(object sender, object e)
        {

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {

                    // The payload arrives as object and is shown through ToString, so 42 becomes
                    // "42". A null payload throws inside the try, and the old text remains.
                    this.SystemBrightnessPercentage = e.ToString();
                }
                catch (Exception ex)
                {

                }


            });

        }

        public override void Dispose()
        {
            ConsoleLinker.Instance.SystemBrightnessPercentageChanged -= Instance_SystemBrightnessPercentageChanged;
            base.Dispose();
        }
    }
}
