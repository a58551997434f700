/*
 * Code-behind for a popup page whose layout is defined in compiled XAML and loaded when the page
 * is built.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModifyTenseEditorView : PopupPage
    {
        public ModifyTenseEditorView()
        {
            // Builds the controls declared in the XAML; without this call the popup shows no
            // content.
            InitializeComponent();
        }
    }
}
