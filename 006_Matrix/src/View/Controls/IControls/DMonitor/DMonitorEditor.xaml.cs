/*
 * Editor preview for the DMonitor control. The EditorIControl attribute registers it together with
 * its configuration and view-model types. Disposing it also disposes a DMonitorViewModel found as
 * its binding context.
 */
using Matrix.Shared.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Controls.IControls.DMonitor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [EditorIControl(typeof(DMonitorEditor),
        typeof(DMonitorConfiguration),
        typeof(DMonitorViewModel),
        1)]
    public partial class DMonitorEditor : EditorIControlPreviews.EditorIControlPreviewBase, IEditorIControlPreview
    {
        public DMonitorEditor()
        {
            InitializeComponent();
        }

        public void Dispose()
        {
            base.Dispose();

            // Only a DMonitorViewModel binding context is disposed; a null or other context is
            // left alone.
            var vm = BindingContext as DMonitorViewModel;
            if (vm != null)
            {
                vm.Dispose();
                vm = null;
            }
        }

        /// <summary>
        /// Focus does nothing for this preview.
        /// </summary>
        public void Focus()
        {
        }
    }
}
