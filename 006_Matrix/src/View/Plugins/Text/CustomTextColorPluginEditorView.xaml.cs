/*
 * A popup page whose constructor only builds the layout declared in its compiled XAML.
 */
using Matrix.View.Plugins.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomTextColorPluginEditorView : Rg.Plugins.Popup.Pages.PopupPage
    {
        public CustomTextColorPluginEditorView()
        {
            // Without this call the popup shows no content.
            InitializeComponent();
        }
    }
}
