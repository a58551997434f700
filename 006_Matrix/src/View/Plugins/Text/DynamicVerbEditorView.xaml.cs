/*
 * Code-behind for a popup page that loads its XAML-compiled layout when constructed.
 */
using Matrix.Shared.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DynamicVerbEditorView : Rg.Plugins.Popup.Pages.PopupPage {
        public DynamicVerbEditorView() {
            // Builds the controls declared in the XAML, so it must run before any of them are
            // used.
            InitializeComponent();
        }
    }
}
