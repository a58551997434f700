/*
 * Player control that shows the system sound volume, with Italian and English descriptions,
 * registered via EditorIControl with its configuration and view-model types. It exposes its
 * BindingContext through IPlayerIControl. On disposal it disposes a SystemVolumeViewerViewModel
 * set as binding context.
 */
using Matrix.Helpers;
using Matrix.Shared.Interfaces;
using Matrix.Shared.Models;
using Matrix.Shared.Utility;
using Matrix.Shared.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DeviceSettings.SystemVolumeViewer
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Description("it-IT", "Visualizza il volume di sistema")]
    [Description("us-US", "Shows system sound volume")]
    [EditorIControl(typeof(SystemVolumeViewerConf), typeof(SystemVolumeViewerViewModel), null, 1)]
    public partial class SystemVolumeViewer : IControlBase, IPlayerIControl
    {
        public SystemVolumeViewer()
        {
            InitializeComponent();
            // The returned task is not awaited; InitAsync has an empty body, so it completes at
            // once.
            InitAsync();
        }

        /// <summary>
        /// Explicit implementation routes the interface property to the control's own
        /// BindingContext.
        /// </summary>
        object IPlayerIControl.BindingContext { get => BindingContext; set => BindingContext = value; }

        public async Task InitAsync()
        {

        }

        public override void Dispose()
        {
            // Only a SystemVolumeViewerViewModel binding context is disposed.
            var vm = BindingContext as SystemVolumeViewerViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }
    }
}
