/*
 * A Xamarin.Forms player control that displays the system brightness percentage. The editor
 * attribute links it to its configuration type and view model, which does the fetching and
 * listening. The constructor loads the XAML and calls an empty init method. Dispose forwards to
 * the view model so that its ConsoleLinker subscription is removed.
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

namespace Matrix.View.Controls.IControls.DeviceSettings.SystemBrightnessViewer
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza la luminosità di sistema")]
    [Description("us-US", "Shows system brightness")]
    [EditorIControl(typeof(SystemBrightnessViewerConf), typeof(SystemBrightnessViewerViewModel))]
    public partial class SystemBrightnessViewer : IControlBase, IPlayerIControl
    {
        object IPlayerIControl.BindingContext { get => base.BindingContext; set => base.BindingContext = value; }

        public SystemBrightnessViewer()
        {
            InitializeComponent();
            InitAsync();
        }


        public async Task InitAsync()
        {


        }

        public override void Dispose()
        {
            SystemBrightnessViewerViewModel vm = BindingContext as SystemBrightnessViewerViewModel;
            if(vm != null)
            {
                vm.Dispose();
                vm = null;

            }
        }


    }
}
