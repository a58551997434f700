/*
 * Code-behind for a popup page whose layout is defined in XAML that is compiled at build time.
 */
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;

namespace Matrix.View.Plugins.MatrixSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetAutoclickSpeedPluginEditorView : PopupPage
    {
        public SetAutoclickSpeedPluginEditorView()
        {
            // Builds the XAML-defined controls, so named elements exist only after this call.
            InitializeComponent();
        }
    }
}
