/*
 * Code-behind for a Rg.Plugins.Popup page whose layout lives entirely in compiled XAML.
 */
using Matrix.Shared.Enums;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetCaseEditorView : PopupPage
    {
        public SetCaseEditorView()
        {
            // Builds the XAML-declared controls, so named elements are null until this runs.
            InitializeComponent();
        }
    }
}
