/*
 * Code-behind for a popup page that builds its content from compiled XAML markup.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Matrix.View.Plugins.Text
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetPersonEditorView : PopupPage
    {
        public SetPersonEditorView()
        {
            // Without this call the XAML-declared controls are never created.
            this.InitializeComponent();
        }
    }
}
