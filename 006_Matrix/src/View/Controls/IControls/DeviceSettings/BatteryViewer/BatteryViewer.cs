/*
 * A Xamarin.Forms player control that displays the device's battery charge and state. Its editor
 * attribute pairs it with a configuration type and a view model, and all battery reading happens
 * in that view model. The constructor builds the XAML content and then calls an init method whose
 * body is empty. Dispose passes cleanup on to the view model.
 */
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Plugins;
using Matrix.Shared.Utility;
using Matrix.Shared.Utility.IControls;
using Matrix.Shared.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DeviceSettings.BatteryViewer
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza lo stato della batteria del dispositivo")]
    [Description("us-US", "Shows the device's battery status")]
    [EditorIControl(typeof(BatteryViewerConf), typeof(BatteryViewerViewModel))]
    public partial class BatteryViewer : IControlBase, IPlayerIControl
    {
        object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

        public BatteryViewer()

        {

            InitializeComponent();
            InitAsync();
        }

      

        /// <summary>
        /// This only acts when BindingContext holds the battery view model, because that view
        /// model's Dispose is what detaches the battery event handler.
        /// </summary>
        public override void Dispose()
        {
            BatteryViewerViewModel vm = BindingContext as BatteryViewerViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;

            }
        }

        public async Task InitAsync()
        {


        }


    }
}
