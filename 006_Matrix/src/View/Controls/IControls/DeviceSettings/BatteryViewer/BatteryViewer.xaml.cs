/*
 * Keeps one display string of battery charge and state up to date for the battery control. Init
 * computes the first value and subscribes to the static Xamarin.Essentials battery event. The
 * handler repeats the same formatting on every change. Dispose unsubscribes first, so the static
 * event no longer holds a reference to this instance.
 */
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System;
using System.Text;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer
{
    internal class BatteryViewerViewModel : VMPluginContent<BatteryViewerConf>
    {

        private string _batteryPercentage;

        public string BatteryPercentageAndStatus
        {
            get => _batteryPercentage;

            // Equal values return early, so bindings are not notified when a battery event leaves
            // the text unchanged.
            set
            {
                var oldVal = _batteryPercentage;
                if (oldVal == value)
                    return;
                _batteryPercentage = value;
                OnPropertyChanged(oldVal, "BatteryPercentageAndStatus");
            }
        }


        /// <summary>
        /// The converter is looked up in the application resources on every access. A missing key
        /// or a different resource type yields null.
        /// </summary>
        private Helpers.TranslateConverter _converter => Application.Current.Resources["TranslateConverter"] as Helpers.TranslateConverter;




        /// <summary>
        /// The query `x =&gt; false` matches no content, and NoSetCurrent is true.
        /// </summary>
        public BatteryViewerViewModel() : base(x => false, null, true)
        {

        }

        public BatteryViewerViewModel(System.Linq.Expressions.Expression<Func<Content, bool>> query = null, Includes<Content> Includes = null, bool NoSetCurrent = false) : base(query, Includes, NoSetCurrent)
        {

        }

        public BatteryViewerViewModel(ViewModelBase<Content> ViewModel) : this(ViewModel.Query, ViewModel.Includes, ViewModel.NoSetCurrent)
        {

        }


        public override void Init()
        {
            base.Init();

            Battery.BatteryInfoChanged += Battery_BatteryInfoChanged;


            // ChargeLevel is a fraction from 0 to 1. For example, 0.756 × 100 = 75.6, which
            // Convert.ToInt32 rounds to 76, giving "76%".
            var charge = Convert.ToInt32(Battery.ChargeLevel*100).ToString() + "%";

            // The state's enum name, such as "Charging", is used as the key that the converter
            // translates.
            var status = Enum.GetName(Battery.State.GetType(), Battery.State);

            var translatedStatus = _converter.Convert(status, null, null, null).ToString();

            this.BatteryPercentageAndStatus = charge +  " " + translatedStatus;


        }

        private void Battery_BatteryInfoChanged(object sender, BatteryInfoChangedEventArgs e)
        {

            // This reads the static Battery properties again rather than the event arguments, and
            // uses the same formula as Init.
            var charge = Convert.ToInt32(Battery.ChargeLevel * 100).ToString() + "%";

            var status = Enum.GetName(Battery.State.GetType(), Battery.State);

            var translatedStatus = _converter.Convert(status, null, null, null).ToString();


            this.BatteryPercentageAndStatus = charge + " " + translatedStatus;

        }

        public override void Dispose()
        {
            Battery.BatteryInfoChanged -= Battery_BatteryInfoChanged;

            base.Dispose();
        }
    }
}
